/*
 * Rotates a transform's local Euler angles, either instantly or over time with
 * LeanTween.rotateLocal, and tracks the requested angles as TargetRotation. On initialization,
 * serialized cached angles override the current ones through Mask. RotateAdd adds to
 * TargetRotation rather than to the current angles, so calls made during a tween accumulate: two
 * RotateAdd calls of (0, 90, 0) starting from zero aim at (0, 180, 0) even if the first tween has
 * not finished. The stash stores TargetRotation.
 */
using UnityEngine;

namespace ZalnoFen
{
    [DisallowMultipleComponent]
    public class AsyncRotateBehaviour : AsyncBehaviour
    {
        public override void SaveStash()
        { InitializeIfNeeded(); stash = TargetRotation; }

        protected override void DoLoadStash() { Rotation = (Vector3)stash; }

        protected override void Initialize()
        {
            base.Initialize();
            Rotation = cachedEulerAngles.Mask(Rotation);
            TargetRotation = Rotation;
        }

        public TerminableYieldInstruction RotateAdd(Vector3 eulerAngles) { return RotateAdd(eulerAngles, 0); }
        public TerminableYieldInstruction RotateTo(Vector3 eulerAngles) { return RotateTo(eulerAngles, 0); }

        public TerminableYieldInstruction RotateAdd(Vector3 eulerAngles, float duration) { return RotateAdd(eulerAngles, duration, LeanTweenType.linear); }
        public TerminableYieldInstruction RotateTo(Vector3 eulerAngles, float duration) { return RotateTo(eulerAngles, duration, LeanTweenType.linear); }

        public TerminableYieldInstruction RotateAdd(Vector3 eulerAngles, float duration, LeanTweenType ease)
        {
            var target = TargetRotation + eulerAngles;
            return RotateTo(target, duration, ease);
        }

        public virtual TerminableYieldInstruction RotateTo(Vector3 eulerAngles, float duration, LeanTweenType ease)
        {
            InitializeIfNeeded();
            // Rotation reads the angles Unity stores for localEulerAngles, which are normalized,
            // so this equality check compares against normalized values. A duration at or below
            // Mathf.Epsilon counts as instant.
            if (Rotation == eulerAngles || duration <= Mathf.Epsilon)
            {
                TerminateRunningCommand();
                TargetRotation = Rotation = eulerAngles;
                return TerminableYieldInstruction.Complete;
            }

            TargetRotation = eulerAngles;

            // The tween rotates toward TargetRotation. The completion callback assigns the
            // requested Euler angles exactly.
            return Register(new LeanTweenYieldInstruction(LeanTween.rotateLocal(gameObject, TargetRotation, duration)
                .setOnComplete(() => transform.localEulerAngles = eulerAngles)
                .setEase(ease), true));
        }

        /// <summary>
        /// Writing Rotation also sets TargetRotation, so a direct assignment counts as the new
        /// target.
        /// </summary>
        public Vector3 Rotation { get { InitializeIfNeeded(); return transform.localEulerAngles; } set { InitializeIfNeeded(); TargetRotation = transform.localEulerAngles = value; } }


        public Vector3 TargetRotation { get { InitializeIfNeeded(); return targetRotation; } protected set { InitializeIfNeeded(); targetRotation = value; } }

        [SerializeField]
        private MaybeVector3 cachedEulerAngles = new MaybeVector3(0, 0, 0);

        private Vector3 targetRotation;
    }
}
