/*
 * Shows one child sprite renderer of a character at a time and fades between them with LeanTween.
 * TransitionTo and Hide first cancel whatever transition is stored in runningTransition. They then
 * either apply the end state at once, when the duration is zero or less, or start value tweens.
 * The completion callbacks of those tweens snap colors, restore sorting order, clear
 * runningTransition and call the caller's onComplete. A crossfade pairs an incoming primary tween
 * with an outgoing secondary tween, and the stored description is dropped only after both
 * callbacks have run.
 */
using System;
using UnityEngine;

using ComponentType = UnityEngine.SpriteRenderer;
namespace ZalnoFen
{
    public class CharacterActor : ComponentCollection<ComponentType>
    {
        /// <summary>
        /// The single in-flight transition, or null. Each TransitionTo or Hide cancels it before
        /// starting, so at most one runs per actor at a time.
        /// </summary>
        private LeanTweenTransitionDescription runningTransition;
        /// <summary>
        /// Set by TransitionTo to the requested renderer's name and set to null by Hide, so the
        /// getter can return null as well as the initial empty string.
        /// </summary>
        private string targetComponentName = string.Empty;
        /// <summary>
        /// Separators used by IsBackground; only the text before the first '-' is compared.
        /// </summary>
        public static char[] SPLIT_THESE = new char[] { '-' };

        public string TargetComponentName
        {
            get { return targetComponentName; }
        }

        #region Management
        /// <summary>
        /// Puts the named renderer up instantly. Duration 0 takes the no-tween path, so the ease
        /// arguments have no effect. A null or empty target is ignored, but an unknown name still
        /// throws from TransitionTo.
        /// </summary>
        public void Thaw(string target)
        {
            if (!string.IsNullOrEmpty(target))
            {
                TransitionTo(target, 0f, LeanTweenType.easeInQuad, LeanTweenType.easeOutQuad, 0f);
            }
        }

        /// <summary>
        /// Does nothing when no transition is stored. Otherwise CancelTransition ends it and runs
        /// its completion callbacks.
        /// </summary>
        public void CancelRunningTransition()
        {
            if (runningTransition != null)
                CancelTransition(runningTransition);
        }
        #endregion

        #region Transition FX stuff
        /// <summary>
        /// Fades the live renderer's alpha to 0 and then deactivates it. Its RGB is kept, so a
        /// later fade in starts from the same tint.
        /// </summary>
        public virtual ITransitionDescription Hide(float duration = 0f, LeanTweenType fadeOutEase = LeanTweenType.easeInQuad, Action onComplete = null)
        {
            if (runningTransition != null)
                CancelTransition(runningTransition);

            // Cleared before anything else, so the actor reports no target even when nothing was
            // live.
            targetComponentName = null;
            ComponentType liveImage = LiveComponent;
            // With no live component there is nothing to fade. The callback runs synchronously and
            // the shared completed description is returned.
            if (!liveImage)
            {
                if (onComplete != null)
                    onComplete();
                return LeanTweenTransitionDescription.COMPLETE;
            }

            // hide current dialog sprites
            Color currentColor = liveImage.color;
            Color currentColorZeroAlpha = currentColor;
            currentColorZeroAlpha.a = 0;

            // Instant path: the renderer is deactivated and zeroed at once, and onComplete runs
            // before Hide returns.
            if (duration <= 0)
            {
                liveImage.gameObject.SetActive(false);
                liveImage.color = currentColorZeroAlpha;
                if (onComplete != null)
                    onComplete();

                return LeanTweenTransitionDescription.COMPLETE;
            }

            // Tweens the whole Color from its current value to zero alpha, e.g. (1,1,1,0.8) eases
            // down to (1,1,1,0) over duration seconds.
            LTDescr lt = LeanTween.value(this.gameObject,
                        new Action<Color>((c) =>
                        {
                            liveImage.color = c;
                        }),
                        currentColor,
                        currentColorZeroAlpha,
                        duration).setEase(fadeOutEase).setOnComplete(
                        () =>
                        {
                            // The field is cleared before onComplete runs, so a transition started
                            // from that callback does not find and cancel this finished one.
                            runningTransition.primaryTween = null;
                            runningTransition = null;
                            liveImage.color = currentColorZeroAlpha;
                            liveImage.gameObject.SetActive(false);
                            if (onComplete != null)
                                onComplete();
                        });
            runningTransition = new LeanTweenTransitionDescription(lt);
            return runningTransition;
        }

        /// <summary>
        /// Looks the renderer up by child name and hands it to the renderer overload. A null name,
        /// or a name with no matching child, throws instead of doing nothing. The default eases
        /// here are the reverse of that overload's defaults.
        /// </summary>
        public virtual ITransitionDescription TransitionTo(string name, float duration = 0f, 
            LeanTweenType fadeInEase = LeanTweenType.easeInQuad, LeanTweenType fadeOutEase = LeanTweenType.easeOutQuad, 
            float outgoingSpriteTargetOpacity = 0, Action onComplete = null)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            ComponentType renderer = this.GetChildByName(name);
            if (renderer == null) throw new ArgumentException("No component with name " + name, "name");
            return TransitionTo(renderer, duration, fadeInEase, fadeOutEase, outgoingSpriteTargetOpacity, onComplete);
        }

        /// <summary>
        /// A transition of 0s or less will not cause any tweening.
        /// </summary>
        public virtual ITransitionDescription TransitionTo(ComponentType renderer, float duration = 0f,
            LeanTweenType fadeInEase = LeanTweenType.easeOutQuad, LeanTweenType fadeOutEase = LeanTweenType.easeInQuad,
            float outgoingSpriteTargetOpacity = 0, Action onComplete = null)
        {
            // Validation comes before any state change, so a null or foreign renderer throws while
            // the current transition keeps running.
            if (renderer == null)
                throw new ArgumentNullException("renderer");
            // debounce things
            int lastSortingOrder = renderer.sortingOrder;
            if (!OwnsChild(renderer))
                throw new ArgumentException(
                    string.Format("{0} doesn't own provided sprite renderer {1}", this.name, renderer.name),
                    "renderer");

            // if there is a transition running, return it to initial and start a new one

            // cancel any ongoing transition, return images to initial stage
            if (runningTransition != null) CancelTransition(runningTransition);
            // Recorded after the cancel, so TargetComponentName names the requested renderer even
            // when this call returns a completed description at once.
            targetComponentName = renderer.name;

            // Becomes the secondaryTween of the stored description. It stays null when no sprite
            // is live or the switch is instant.
            LTDescr outgoingTween = null;

            // Becomes the primaryTween of the stored description.
            LTDescr incomingTween = null;
            ComponentType liveImage = LiveComponent;
            Color targetColor = renderer.color;
            // The incoming target is the renderer's own RGB at full alpha, and
            // rendererColorZeroAlpha is where its fade starts. For example, color (1,0.9,0.9,0)
            // gives a target of (1,0.9,0.9,1).
            Color rendererTarget = targetColor;
            rendererTarget.a = 1;

            Color rendererColorZeroAlpha = targetColor;
            rendererColorZeroAlpha.a = 0;

            // For names like "BG-..." or "CG-...", the outgoing sprite is held at full opacity
            // while the new one fades in over it, so nothing behind shows through mid-fade.
            if (IsBackground(renderer.name))
            {
                Debug.LogWarning("Overriding target opacity for BG or CG!");
                outgoingSpriteTargetOpacity = 1;

            }

            // OPTIMIZATION: if we're backtracking a.k.a. the transition came around full-circle, just go back
            // to full opacity
            if (liveImage == renderer)
            {
                // Re-selecting the live renderer: there is nothing to do if it is already active
                // at full alpha.
                if (renderer.gameObject.activeSelf && targetColor.a >= 1)
                {
                    // already shown at full
                    if (onComplete != null)
                        onComplete();
                    return LeanTweenTransitionDescription.COMPLETE;
                }


                // Otherwise the renderer is reactivated and raised from its current alpha to 1,
                // e.g. 0.3 to 1. No other renderer and no sorting order is touched.
                renderer.gameObject.SetActive(true);

                if (duration <= 0)
                {
                    renderer.color = rendererTarget;

                    if (onComplete != null)
                        onComplete();
                    return LeanTweenTransitionDescription.COMPLETE;

                }
                else
                {
                    // This single tween is stored as primary with no secondary, so its callback
                    // can drop runningTransition without checking the other slot.
                    incomingTween = LeanTween.value(this.gameObject,
                            new Action<Color>((c) =>
                            {
                                renderer.color = c;
                            }),
                            targetColor,
                            rendererTarget,
                            duration).setEase(fadeInEase).setOnComplete(
                            () =>
                            {
                                runningTransition.primaryTween = null;
                                runningTransition = null;
                                renderer.color = rendererTarget;
                                if (onComplete != null)
                                {
                                    onComplete();
                                }
                            });
                    runningTransition = new LeanTweenTransitionDescription(incomingTween);
                    return runningTransition;
                }
            }

            // Both fades use the same duration, and the outgoing one has zero delay, so the two
            // run in parallel.
            float primaryDuration = duration;
            float secondaryDuration = duration;
            float outgoingDelay = 0;

            // hide current sprite unless it needs to stay
            if (liveImage)
            {
                // ForceHoldPrevious returns false for every pair. In this code, only the caller's
                // value or the background override sets the outgoing target.
                if (ForceHoldPrevious(liveImage.name, renderer.name))
                    outgoingSpriteTargetOpacity = 1;

                Color liveColor = liveImage.color;
                // The outgoing fade aims at outgoingSpriteTargetOpacity, but its callback still
                // snaps alpha to 0 and deactivates the sprite, so the target only shapes the fade
                // itself. For example, a target of 1 keeps the old sprite fully visible under the
                // new one until the end.
                Color liveColorTargetOpacity = new Color(liveColor.r, liveColor.g, liveColor.b, outgoingSpriteTargetOpacity);
                Color liveColorZeroOpacity = new Color(liveColor.r, liveColor.g, liveColor.b, 0);

                if (duration <= 0)
                {
                    liveImage.color = liveColorZeroOpacity;

                    liveImage.gameObject.SetActive(false);
                }
                else
                {
                    // Tweening a 0..1 factor and lerping between two colors keeps RGB fixed while
                    // alpha moves from its current value to the target.
                    outgoingTween = LeanTween.value(this.gameObject,
                            new Action<float>((float f) =>
                            {
                                Color c = Color.Lerp(liveColor, liveColorTargetOpacity, f);
                                liveImage.color = c;
                            }),
                            0,
                            1,
                            secondaryDuration)
                            .setDelay(outgoingDelay)
                            .setEase(fadeOutEase).setOnComplete(
                            () =>
                            {
                                // Each callback clears only its own slot and drops the stored
                                // description once the other slot is empty too, so whichever fade
                                // ends last releases it.
                                runningTransition.secondaryTween = null;
                                if (runningTransition.primaryTween == null)
                                    runningTransition = null;
                                liveImage.color = liveColorZeroOpacity;
                                liveImage.gameObject.SetActive(false);
                            });
                }
            }

            // Instant switch: the outgoing sprite was already hidden above, the new one is shown
            // at full alpha, and the sorting order is left untouched.
            if (duration <= 0)
            {
                renderer.color = rendererTarget;
                renderer.gameObject.SetActive(true);
                if (onComplete != null)
                    onComplete();
                return LeanTweenTransitionDescription.COMPLETE;

            }

            // bring backup sprite up
            renderer.sortingOrder = lastSortingOrder + 1;
            // The incoming sprite has just been raised one sorting step above its own order (e.g.
            // 5 to 6), so it draws over siblings that share that order. It starts transparent but
            // active, so the fade is visible from the first frame.
            renderer.color = rendererColorZeroAlpha;
            renderer.gameObject.SetActive(true);

            incomingTween = LeanTween.value(this.gameObject,
                        new Action<Color>((c) =>
                        {
                            renderer.color = c;
                        }),
                        rendererColorZeroAlpha,
                        rendererTarget,
                        primaryDuration).setEase(fadeInEase).setOnComplete(
                        () =>
                        {
                            // The saved order is restored once the sprite is opaque, e.g. 6 back
                            // to 5.
                            runningTransition.primaryTween = null;
                            if (runningTransition.secondaryTween == null)
                                runningTransition = null;
                            renderer.color = rendererTarget;
                            renderer.sortingOrder = lastSortingOrder;
                            if (onComplete != null)
                                onComplete();
                        });
            // Incoming is the primary tween. Outgoing is the secondary tween, and it is null when
            // nothing was live.
            runningTransition = new LeanTweenTransitionDescription(incomingTween, outgoingTween);

            return runningTransition;
        }

        #region Transition helpers

        /// <summary>
        /// Cancels a transition. DOES NOT close the transition.
        /// </summary>
        public virtual void CancelTransition(ITransitionDescription desc)
        {
            // References are compared through object casts. Any description that is not the
            // current one, such as one a finished or superseded command still holds, is ignored.
            if ((object)desc != (object)runningTransition)
                return;

            LeanTweenTransitionDescription ltd = (LeanTweenTransitionDescription)desc;
            if (!ltd.IsComplete)
            {
                // Cancelling with true runs each tween's completion callback, so sprites snap to
                // their end colors, sorting order is restored and the caller's onComplete fires.
                // The isTweening check skips tweens LeanTween has already finished.
                if (ltd.primaryTween != null && LeanTween.isTweening(ltd.primaryTween.id))
                    LeanTween.cancel(ltd.primaryTween.id,
                                    true
                                    );

                if (ltd.secondaryTween != null && LeanTween.isTweening(ltd.secondaryTween.id))
                    LeanTween.cancel(ltd.secondaryTween.id,
                                    true);

                // Leftover state is cleared whether or not the callbacks already did so.
                ltd.primaryTween = null;
            }

            runningTransition = null;
        }

        /// <summary>
        /// Example: "BG-Forest" splits to ["BG","Forest"] and returns true. "BGM-X" and "bg-x"
        /// return false, because the first part must be exactly "BG" or "CG". Null or empty returns
        /// false.
        /// </summary>
        public static bool IsBackground(string incomingName)
        {
            if ( string.IsNullOrEmpty(incomingName) ) return false;

            string[] parts = incomingName.Split(SPLIT_THESE);

            return (parts[0] == "BG" || parts[0] == "CG");
        }

        /// <summary>
        /// Returns false for every pair of names.
        /// </summary>
        public static bool ForceHoldPrevious(string liveName, string incomingName)
        {
            return false;
        }

        private static string TransformName(string name) { return name; }
        #endregion
        #endregion
    }
}
