/*
 * Scales a transform's localScale, either instantly or over time through a LeanTween value tween,
 * and tracks the requested scale as TargetScale3. The 2D overloads keep the current z scale and
 * forward to the 3D Scale method, which does the work. On initialization, serialized cached scale
 * values override the current scale through Mask. The stash holds the target scale, and its
 * description shows only x and y.
 */
using UnityEngine;

namespace ZalnoFen
{
    [DisallowMultipleComponent]
    public class AsyncScaleBehaviour : AsyncBehaviour
    {
        protected override void Initialize()
        {
            base.Initialize();
            Scale3 = cachedScale.Mask(Scale3);
            TargetScale3 = Scale3;
        }

        public override void SaveStash() { InitializeIfNeeded(); stash = TargetScale3; }

        /// <summary>
        /// Casting to Vector2 drops z, so a stashed (2, 3, 1) is described as x and y only.
        /// </summary>
        public override string GetStashDescription() { if (stash == null) return ""; return ((Vector2)((Vector3)stash)).ToString(); }

        protected override void DoLoadStash() { Scale3 = (Vector3)stash; }


        /// <summary>
        /// The z value is read at call time. For example, localScale (1, 1, 2) with Scale(new
        /// Vector2(3, 3)) targets (3, 3, 2).
        /// </summary>
        public TerminableYieldInstruction Scale(Vector2 scale) { return Scale(new Vector3(scale.x, scale.y, Scale3.z)); }

        public TerminableYieldInstruction Scale(Vector3 scale) { return Scale(scale, 0); }
        public TerminableYieldInstruction Scale(Vector2 scale, float duration) { return Scale(new Vector3(scale.x, scale.y, Scale3.z), duration, LeanTweenType.linear); }

        public TerminableYieldInstruction Scale(Vector3 scale, float duration) { return Scale(scale, duration, LeanTweenType.linear); }

        public TerminableYieldInstruction Scale(Vector2 scale, float duration, LeanTweenType ease) { return Scale(new Vector3(scale.x, scale.y, Scale3.z), duration, ease); }


        public virtual TerminableYieldInstruction Scale(Vector3 scale, float duration, LeanTweenType ease)
        {
            InitializeIfNeeded();
            // Takes the instant path when the scale is already reached, using Unity's approximate
            // vector equality, or when the duration is at or below Mathf.Epsilon.
            if (Scale3 == scale || duration <= Mathf.Epsilon)
            {
                TerminateRunningCommand();
                TargetScale3 = Scale3 = scale;
                return TerminableYieldInstruction.Complete;
            }

            TargetScale3 = scale;
            // Interpolates from the current Scale3 to the target, writing localScale on each step.
            // The completion callback sets the exact target scale.
            return Register(new LeanTweenYieldInstruction(LeanTween.value(gameObject, (v3) => transform.localScale = v3, Scale3, scale, duration)
                .setOnComplete(() => transform.localScale = scale)
                .setEase(ease), true));
        }

        public Vector3 Scale3 { get { InitializeIfNeeded(); return transform.localScale; } set { InitializeIfNeeded(); TargetScale3 = transform.localScale = value; } }
        public Vector2 Scale2 { get { return new Vector2(Scale3.x, Scale3.y); } set { Scale3 = new Vector3(value.x, value.y, Scale3.z); } }

        public Vector3 TargetScale3 { get { InitializeIfNeeded(); return targetScale3; } protected set { InitializeIfNeeded(); targetScale3 = value; } }
        /// <summary>
        /// The implicit conversion drops the z component.
        /// </summary>
        public Vector2 TargetScale2 { get { return TargetScale3; } }

        [SerializeField]
        private MaybeVector3 cachedScale;
        private Vector3 targetScale3;
    }
}
