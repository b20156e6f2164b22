/*
 * Base for actions that combine two array variables into a third. OnEnter requires destination,
 * setA and setB to be set, not None and of one element type; otherwise it warns and finishes. It
 * then runs the subclass's PerformOperation, which writes and saves destination. Without
 * everyFrame it finishes; with it, OnUpdate calls PerformOperation directly each frame.
 */
using HutongGames.PlayMaker;

namespace NorlaNia.FSMActions.ArraySet
{
    public abstract class ArraySetOperation : ArraySetBase
    {
        [RequiredField]
        [UIHint(UIHint.Variable)]
        [Tooltip("The Array variable where the result of this op will be written.")]
        public FsmArray destination;
        
        [RequiredField]
        [UIHint(UIHint.Variable)]
        [Tooltip("Set A for this Op (left-associative).")]
        public FsmArray setA;
        
        [RequiredField]
        [UIHint(UIHint.Variable)]
        [Tooltip("Set B for this Op (left-associative).")]
        public FsmArray setB;
        
        [Tooltip("Do we want to do this every frame??")]
        public bool everyFrame;

        /// <summary>
        /// Called only after the checks in OnEnter have passed.
        /// </summary>
        protected abstract void PerformOperation();
        
        public override void OnEnter()
        {
            if (NamedVariable.IsNullOrNone(destination) || NamedVariable.IsNullOrNone(setA) || NamedVariable.IsNullOrNone(setB))
            {
                ActionHelpers.LogWarning("Empty set passed to set operation.");
                Finish();
                return;
            }
            if (destination.ElementType != setA.ElementType || destination.ElementType != setB.ElementType || setA.ElementType != setB.ElementType)
            {
                ActionHelpers.LogWarning("Different set types passed to set operation.");
                Finish();
                return;
            }
            
            PerformOperation();

            // With everyFrame the action stays active and OnUpdate runs the operation each frame.
            if (!everyFrame) { Finish(); }
        }

        public override void OnUpdate()
        {
            // Per-frame runs skip the null, None and element-type checks, which ran only once on
            // entry.
            PerformOperation();
        }
        
        public override void Reset()
        {
            base.Reset();
            destination = null;
            setA = null;
            setB = null;
            everyFrame = false;
        }
    }
}
