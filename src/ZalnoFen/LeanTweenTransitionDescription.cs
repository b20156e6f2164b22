/*
 * Describes a transition driven by up to two LeanTween tweens. It reports the transition complete
 * once neither tween is still running. COMPLETE is built with both tweens null and therefore
 * always reports complete.
 */
namespace ZalnoFen
{
    internal class LeanTweenTransitionDescription : ITransitionDescription
    {
        public static LeanTweenTransitionDescription COMPLETE = new LeanTweenTransitionDescription();

        public LTDescr primaryTween, secondaryTween;

        public LeanTweenTransitionDescription(LTDescr primaryTween, LTDescr secondaryTween)
        {
            this.primaryTween = primaryTween;
            this.secondaryTween = secondaryTween;
        }

        public LeanTweenTransitionDescription(LTDescr primaryTween) : this(primaryTween, null) { }

        private LeanTweenTransitionDescription()
        { }

        public bool IsComplete
        {
            get
            {
                // A null tween counts as finished; otherwise LeanTween is asked by tween id
                // whether it is still running.
                return (secondaryTween == null || !LeanTween.isTweening(secondaryTween.id)) && (primaryTween == null || !LeanTween.isTweening(primaryTween.id));
            }
        }
    }
}
