/*
 * Base for actions that test two array variables against each other and branch on the answer.
 * OnEnter requires both arrays to be set and to share an element type; otherwise it warns and
 * finishes. It then asks the subclass's PerformComparison for a bool, stores it if a Bool variable
 * is given, and sends isTrue or isFalse. Without everyFrame it finishes; with it, OnUpdate reruns
 * all of OnEnter.
 */
using HutongGames.PlayMaker;

namespace NorlaNia.FSMActions.ArraySet
{
    public abstract class ArraySetComparison : ArraySetBase
    {
        [RequiredField]
        [UIHint(UIHint.Variable)]
        [Tooltip("Set A for this comparison")]
        public FsmArray setA;
        
        [RequiredField]
        [UIHint(UIHint.Variable)]
        [Tooltip("Set B for this comparison")]
        public FsmArray setB;

        [UIHint(UIHint.Variable)]
        [Tooltip("The Bool variable to optionally write to with the result.")]
        public FsmBool storeBool;
        
        [Tooltip("Event to send if the Bool variable is True.")]
        public FsmEvent isTrue;

        [Tooltip("Event to send if the Bool variable is False.")]
        public FsmEvent isFalse;

        [Tooltip("Do we want to do this every frame??")]
        public bool everyFrame;

        /// <summary>
        /// Called only after both arrays passed the null, None and element-type checks.
        /// </summary>
        protected abstract bool PerformComparison();
        
        public override void OnEnter()
        {
            if (NamedVariable.IsNullOrNone(setA) || NamedVariable.IsNullOrNone(setB))
            {
                LogWarning("Empty set passed to set comparison.");
                Finish();
                return;
            }
            if (setA.ElementType != setB.ElementType)
            {
                LogWarning("Different set types passed to set comparison.");
                Finish();
                return;
            }
            bool result = PerformComparison();

            if (storeBool != null) { storeBool.Value = result; }
            // The event is sent on every run, so with everyFrame it fires each frame.
            Fsm.Event(result ? isTrue : isFalse);
            if (!everyFrame) { Finish(); }
        }

        public override void OnUpdate()
        {
            // Repeating OnEnter keeps the checks per frame; a failing check finishes the action.
            OnEnter();
        }
        
        public override void Reset()
        {
            base.Reset();
            setA = null;
            setB = null;
            storeBool = null;
            isTrue = null;
            isFalse = null;
            everyFrame = false;
        }
    }
}
