/*
 * Base for actions that pick one of two values by a Bool and write it to a variable. OnEnter warns
 * and finishes if any of the four fields is null; otherwise it runs the subclass's DoAssignment.
 * With everyFrame, OnUpdate repeats the assignment each frame without the null check.
 */
using HutongGames.PlayMaker;

namespace NorlaNia.FSMActions.Ternary
{
    public abstract class TernaryOperation<TVar> : FsmStateAction where TVar : NamedVariable
    {
        [RequiredField]
        [UIHint(UIHint.Variable)]
        [Tooltip("The Boolean variable to poll.")]
        public FsmBool booleanVar;

        [RequiredField]
        [UIHint(UIHint.Variable)]
        [Tooltip("The variable to assign the value to.")]
        public TVar store;

        [RequiredField]
        [Tooltip("The value to assign if true.")]
        public TVar trueValue;
        
        [RequiredField]
        [Tooltip("The value to assign if false.")]
        public TVar falseValue;

        [Tooltip("Do we want to do this every frame??")]
        public bool everyFrame;

        /// <summary>
        /// Subclasses read booleanVar and write store from trueValue or falseValue.
        /// </summary>
        protected abstract void DoAssignment();
        
        public override void Reset()
        {
            booleanVar = null;
            store = null;
            trueValue = null;
            falseValue = null;
        }

        public override void OnEnter()
        {
            // Only null references are caught here; variables set to None pass through.
            if(booleanVar == null || store == null || trueValue == null|| falseValue == null)
            {
                ActionHelpers.LogWarning("Null variable in ternary op");
                Finish();
                return;
            }

            DoAssignment();

            // With everyFrame set the action stays active and OnUpdate assigns again each frame.
            if(!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoAssignment();
        }
    }
}
