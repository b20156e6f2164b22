// Stand-in for Fungus's BaseLeanTweenCommand: a command that runs the LeanTween its subclass builds.
using UnityEngine;

namespace Fungus
{
    public abstract class BaseLeanTweenCommand : Command
    {
        public enum ToFrom
        {
            To,
            From
        }

        public enum AbsAdd
        {
            Absolute,
            Additive
        }

        [SerializeField] protected GameObjectData _targetObject;
        [SerializeField] protected FloatData _duration = new FloatData(1f);
        [SerializeField] protected AbsAdd _absAdd;
        [SerializeField] protected LeanTweenType easeType = LeanTweenType.easeInOutQuad;
        [SerializeField] protected LeanTweenType loopType = LeanTweenType.once;
        [SerializeField] protected int repeats = 0;
        [SerializeField] protected bool stopPreviousTweens = false;
        [SerializeField] protected bool waitUntilFinished = true;

        [HideInInspector] protected LTDescr ourTween;

        public bool IsInAddativeMode { get { return _absAdd == AbsAdd.Additive; } }

        public abstract LTDescr ExecuteTween();

        public override void OnEnter()
        {
            if (stopPreviousTweens && _targetObject.Value != null)
            {
                LeanTween.cancel(_targetObject.Value);
            }

            ourTween = ExecuteTween();
            if (ourTween == null)
            {
                Continue();
                return;
            }
            ourTween.setEase(easeType);
            if (repeats != 0)
            {
                ourTween.setRepeat(repeats).setLoopType(loopType);
            }

            if (waitUntilFinished)
            {
                ourTween.setOnComplete(OnTweenComplete);
            }
            else
            {
                Continue();
            }
        }

        protected virtual void OnTweenComplete()
        {
            Continue();
        }

        public override void OnStopExecuting()
        {
            if (ourTween != null)
            {
                LeanTween.cancel(ourTween.id);
            }
        }
    }
}
