/*
 * A Fungus command that switches a CharacterActor to a chosen child sprite through TransitionTo.
 * The actor is taken from the sprite's direct parent, and the command is skipped when there is
 * none. Unless longRun is set, the command is registered with CommandExtensions while the fade
 * runs and unregistered in TransitionTo's callback. The block continues either immediately or from
 * that callback, depending on waitUntilFinished.
 */
using UnityEngine;

using Fungus;

namespace ZalnoFen
{
    /// <summary>
    /// Changes the image displayed by a character actor.
    /// </summary>
    [CommandInfo("_ZalnoFen",
                 "Character Actor: Change Image",
                 "Changes the image displayed by a CharacterActor. \n" +
                 "This will be something like JUP-NEU or LUCI-NEU, and NOT _Luci")]
    [AddComponentMenu("")]
    [ExecuteInEditMode]
    public class CharacterActorImage : DiscreteCommand
    {
        [Tooltip("Sprite object to be brought up")]
        public SpriteRenderer spriteRenderer;

        [Tooltip("Wait until the fade has finished before executing the next command")]
        public bool waitUntilFinished;

        [Tooltip("In seconds; if > 0, fade between two images")]
        public FloatData _crossfadeDuration = new FloatData(0f);

        /// <summary>
        /// Passed to TransitionTo, which replaces it with 1 for background and CG names.
        /// </summary>
        [Tooltip("Target opacity for outgoing sprite; set to 1 to prevent blush and BG pops")]
        public FloatData _outgoingSpriteTargetOpacity = new FloatData(0f);

        /// <summary>
        /// Shorthand for disabling animations via top-level settings.
        /// </summary>
        private float Duration
        {
            // PreventAnimations forces 0, so TransitionTo swaps sprites instantly.
            get { return (CommandExtensions.PreventAnimations ? 0 : _crossfadeDuration.Value); }
        }

        [Tooltip("Ease type of the crossfade for the image coming in, if eligible for crossfade")]
        public LeanTweenType _fadeInEase = LeanTweenType.easeOutQuad;

        [Tooltip("Ease type of the crossfade for the image going out, if eligible for crossfade")]
        public LeanTweenType _fadeOutEase = LeanTweenType.easeInQuad;

        /// <summary>
        /// When set, the command never calls SignalCommandStarted or SignalCommandComplete. It is
        /// therefore absent from the running-command list that CommandsAreRunning and
        /// TerminateCommands use.
        /// </summary>
        [Tooltip("Don't wait for completion on Say or Wait commands")]
        public bool longRun;

        public string rendererName;

        private ITransitionDescription transitionDescription;

        public CharacterActor CharacterActorForRenderer
		{
            get
			{
                if (spriteRenderer == null || spriteRenderer.transform.parent == null) return null;
                // Assumes the sprite is a direct child of its CharacterActor. Deeper nesting, or
                // none, yields null, and the command is then skipped.
                return spriteRenderer.transform.parent.GetComponent<CharacterActor>();
			}
		}

        public override void OnEnter()
        {
            CharacterActor ca = CharacterActorForRenderer;
            // Without a sprite, or without a CharacterActor on its parent, the block simply
            // continues.
            if (spriteRenderer == null || ca == null)
            {
                Continue();
                return;
            }
            
            // HACK
            if (spriteRenderer.name.Contains("CURTAIN_"))
			{
                // Curtain sprites always wait for their fade and refuse early termination. These
                // serialized fields are overwritten on the command instance, not just for this
                // run.
                waitUntilFinished = true;
                allowEarlyTerminate = false;
            }

            if (!longRun)
                this.SignalCommandStarted();
            transitionDescription = ca.TransitionTo(spriteRenderer, 
                                                    Duration, _fadeInEase, 
                                                    _fadeOutEase, _outgoingSpriteTargetOpacity.Value, 
                () => { 
                    // After the black fullscreen curtain finishes, the active say dialog is
                    // emptied of text and speaker.
                    if ( spriteRenderer.name == "FULLSCREENCURTAIN_BLACK" && SayDialog.ActiveSayDialog )
                    {
                        SayDialog.ActiveSayDialog.Clear();
                        SayDialog.ActiveSayDialog.SetCharacter(null);
                    }

                    if (!longRun)
                        this.SignalCommandComplete();
                    transitionDescription = null;
                    // For a zero duration this callback runs inside TransitionTo, before
                    // transitionDescription is assigned, so the field then holds the returned
                    // completed description.
                    if ( waitUntilFinished) Continue(); 
                });

            if (!waitUntilFinished)
                Continue();
        }

        public override void OnStopExecuting()
        {
            base.OnStopExecuting();
        }

        public override string GetSummary()
        {
            if (spriteRenderer == null)
                return "Error: No sprite renderer selected";
            if (CharacterActorForRenderer == null)
                return "Error: sprite is not part of a Character Actor!";

            return CharacterActorForRenderer.name + " will show " + spriteRenderer.name + " over " + Duration + "s" +
                (longRun ? " (long)" : "");
        }

        public override Color GetButtonColor()
        {
            return new Color32(221, 184, 169, 255);
        }

        #region Terminatable
        public override void Terminate()
        {
            // The actor is looked up again from the sprite's parent when termination happens.
            if (transitionDescription != null && !transitionDescription.IsComplete)
                CharacterActorForRenderer.CancelTransition(transitionDescription);
        }
        #endregion
    }
}
