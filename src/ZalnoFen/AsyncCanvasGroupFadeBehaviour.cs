/*
 * Fades a CanvasGroup's alpha over time with LeanTween. It exposes the current alpha as Alpha and
 * Opacity, and the last requested value as TargetOpacity. On first initialization, a serialized
 * cached opacity replaces the alpha when its useValue flag is set. The stash holds the current
 * opacity as a float; loading it sets the alpha directly after the base class has stopped any
 * running fade. Fades go through Register, so starting a new fade terminates the previous one.
 */
using UnityEngine;

namespace ZalnoFen
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(CanvasGroup))]
    public class AsyncCanvasGroupFadeBehaviour : AsyncBehaviour
    {
        public override void SaveStash()
        { InitializeIfNeeded(); stash = Opacity; }

        protected override void DoLoadStash() { Opacity = (float)stash; }

        public override string GetStashDescription() { if (stash == null) return ""; return ((float)stash).ToString("0.00"); }

        protected override void Initialize()
        {
            base.Initialize();
            if (cachedOpacity.useValue)
                TargetOpacity = Opacity = cachedOpacity.value;
            else
                TargetOpacity = Opacity;
        }

        public TerminableYieldInstruction Fade(float targetOpacity) { return Fade(targetOpacity, 0); }
        public TerminableYieldInstruction Fade(float targetOpacity, float duration) { return Fade(targetOpacity, duration, LeanTweenType.linear); }

        public virtual TerminableYieldInstruction Fade(float opacity, float duration, LeanTweenType ease)
        {
            InitializeIfNeeded();
            // Instant path. For example, Fade(0.5f) has duration 0, so it sets alpha to 0.5 at
            // once, stops any running fade, and returns an already complete instruction.
            if (Mathf.Approximately(Opacity, opacity) || duration <= 0)
            {
                TerminateRunningCommand();
                TargetOpacity = Opacity = opacity;
                return TerminableYieldInstruction.Complete;
            }

            TargetOpacity = opacity;
            // The tween writes the cached canvasGroup field directly. Reading Opacity here has
            // already filled that field through the CanvasGroup property. The completion callback
            // sets the exact target alpha.
            return Register(new LeanTweenYieldInstruction(LeanTween.value(gameObject, (float f) => canvasGroup.alpha = f, Opacity, opacity, duration)
                .setOnComplete(() => canvasGroup.alpha = opacity)
                .setEase(ease), true));
        }
        
        public float TargetOpacity { get { InitializeIfNeeded(); return targetOpacity; } protected set { InitializeIfNeeded(); targetOpacity = value; } }


        /// <summary>
        /// Writing Alpha also sets TargetOpacity, so a direct assignment counts as the new target.
        /// </summary>
        public float Alpha { get { InitializeIfNeeded(); return CanvasGroup.alpha; } set { InitializeIfNeeded(); TargetOpacity = CanvasGroup.alpha = value; } }
        public float Opacity { get { return Alpha; } set { Alpha = value; } }

        [SerializeField]
        private MaybeFloat cachedOpacity;
        private CanvasGroup canvasGroup;
        private float targetOpacity;

        private CanvasGroup CanvasGroup
        {
            get
            {
                // Looks the component up on first use and caches it. Unity's null check also
                // triggers a new lookup if the cached component was destroyed.
                if (!canvasGroup)
                    return canvasGroup = GetComponent<CanvasGroup>();

                return canvasGroup;
            }
        }
    }
}
