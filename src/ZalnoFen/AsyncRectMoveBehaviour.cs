/*
 * Moves a RectTransform by shifting both anchors together. Positions are offsets of anchorMin from
 * a recorded starting anchor pair, not pixels. Initialize records that starting pair, optionally
 * after serialized cached anchors have overridden the current ones, so Position starts at zero.
 * Move either jumps or registers a LeanTween that feeds interpolated offsets to
 * SetPositionNoTargetMod, which writes anchors without touching TargetPosition. The stash holds
 * TargetPosition, so a save taken mid-move restores the destination rather than the midpoint.
 */
using UnityEngine;

namespace ZalnoFen
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class AsyncRectMoveBehaviour : AsyncBehaviour
    {
        public override void SaveStash()
        { InitializeIfNeeded(); stash = TargetPosition; }

        protected override void DoLoadStash() { Position = (Vector2)stash; }

        protected override void Initialize()
        {
            base.Initialize();

            // A rerun (LoadStash) first puts the rect back at its origin, so the stash applies
            // from the same origin. Cached anchors are applied through Mask before being taken as
            // the origin for Position.
            if (originTaken)
                SetPositionNoTargetMod(Vector2.zero);
            originTaken = true;
            RectTransform.anchorMin = cachedAnchorMin.Mask(RectTransform.anchorMin);
            RectTransform.anchorMax = cachedAnchorMax.Mask(RectTransform.anchorMax);

            // Recording the origin after masking makes the current anchors offset zero.
            startingAnchorMin = RectTransform.anchorMin;
            startingAnchorMax = RectTransform.anchorMax;

            // Position reads zero at this point, so the target starts at zero as well.
            TargetPosition = Position;
        }

        public void BakeAnchorsIntoDefault(Vector2 startingAnchorMin, Vector2 startingAnchorMax)
        {

        }

        /// <summary>
        /// Re-bases the origin and then reapplies the previous target offset from the new origin. A
        /// null argument takes the current anchor as the new origin. The running command is
        /// terminated first so its tween cannot overwrite the result.
        /// </summary>
        public void ResetAnchor(Vector2? anchorMin = null, Vector2? anchorMax = null)
        {
            TerminateRunningCommand();
            var previous = TargetPosition;
            startingAnchorMin = anchorMin ?? RectTransform.anchorMin;
            startingAnchorMax = anchorMax ?? RectTransform.anchorMax;
            // For example, with target (0.1, 0) and new anchorMin (0.5, 0.5), anchorMin becomes
            // (0.6, 0.5), and anchorMax becomes the new starting max plus (0.1, 0).
            Position = previous;
        }

        public TerminableYieldInstruction Move(Vector2 destination) {  return Move(destination, 0); }
        public TerminableYieldInstruction Move(Vector2 destination, float duration) { return Move(destination, duration, LeanTweenType.linear); }

        public virtual TerminableYieldInstruction Move(Vector2 destination, float duration, LeanTweenType ease)
        {
            InitializeIfNeeded();
            // Unity's Vector2 == compares approximately, so a destination within a tiny distance
            // counts as already reached.
            if (Position == destination || duration <= 0)
            {
                TerminateRunningCommand();
                TargetPosition = Position = destination;
                return TerminableYieldInstruction.Complete;
            }

            TargetPosition = destination;
            // Interpolates the offset from the current Position to the destination. The completion
            // callback writes the exact destination anchors.
            return Register(new LeanTweenYieldInstruction(LeanTween.value(gameObject, (v2) => { SetPositionNoTargetMod(v2); }, Position, destination, duration)
                .setOnComplete(() => { SetPositionNoTargetMod(destination); })
                .setEase(ease), true));
        }

        private void SetPositionNoTargetMod(Vector2 pos)
        {
            // Both anchors move by the same offset, so the anchor span is preserved. For example,
            // start min (0, 0), max (0.2, 0.1) and pos (0.5, 0.5) give min (0.5, 0.5) and max
            // (0.7, 0.6).
            RectTransform.anchorMin = startingAnchorMin + pos;
            RectTransform.anchorMax = new Vector2(pos.x + startingAnchorMax.x, pos.y + startingAnchorMax.y);
        }


        public Vector2 TargetPosition { get { InitializeIfNeeded(); return targetPosition; } protected set { InitializeIfNeeded(); targetPosition = value; } }

        public Vector2 Position
        {
            get { InitializeIfNeeded(); return RectTransform.anchorMin - startingAnchorMin; }
            // After the anchors are written, the offset is read back, so TargetPosition becomes
            // the offset actually applied.
            set { InitializeIfNeeded(); SetPositionNoTargetMod(value); TargetPosition = Position; }
        }

        [SerializeField]
        private MaybeVector2 cachedAnchorMin;
        [SerializeField]
        private MaybeVector2 cachedAnchorMax;

        private RectTransform rectTransform;
        private Vector2 startingAnchorMin, startingAnchorMax, targetPosition;
        private bool originTaken;

        private RectTransform RectTransform
        {
            get
            {
                if (!rectTransform)
                    return rectTransform = GetComponent<RectTransform>();

                return rectTransform;
            }
        }

        private Vector2 StartAnchorDelta { get { return startingAnchorMax - startingAnchorMin; } }
    }
}
