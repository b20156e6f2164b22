/*
 * Copies every element of a source array variable into a destination array variable, once or each
 * frame. OnEnter checks that both variables are set and share an element type. If either check
 * fails it logs a warning and finishes; otherwise it stores a clone of the source values, saves,
 * and OnUpdate reruns OnEnter.
 */
using HutongGames.PlayMaker;

namespace NorlaNia.FSMActions.ArraySet
{
    [ActionCategory(ActionCategory.Array)]
    [Tooltip("Copies the values from one array to another")]
    public class ArrayCopyValues : FsmStateAction
    {
        [RequiredField]
        [UIHint(UIHint.Variable)]
        [Tooltip("The destination array")]
        public FsmArray destination;

        [RequiredField]
        [UIHint(UIHint.Variable)]
        [Tooltip("The source array")]
        public FsmArray source;

        [Tooltip("Do we want to do this every frame??")]
        public bool everyFrame;

        public override void Reset()
        {
            destination = null;
            source = null;
            everyFrame = false;
        }
        
        public override void OnEnter()
        {
            if (NamedVariable.IsNullOrNone(destination) || NamedVariable.IsNullOrNone(source))
            {
                LogWarning("Empty array given to array copy.");
                Finish();
                return;
            }
            if (destination.ElementType != source.ElementType)
            {
                LogWarning("Different array types passed to array copy.");
                Finish();
                return;
            }

            // Clone gives destination a new array holding the same element references, rather than
            // the source's own array object.
            destination.Values = (object[]) source.Values.Clone();
            destination.SaveChanges();
        
            // With everyFrame the action stays active and OnUpdate copies again each frame.
            if (!everyFrame) { Finish(); }
        }

        public override void OnUpdate()
        {
            // Calling OnEnter repeats the checks each frame; a check that fails there calls Finish
            // and stops the copying.
            OnEnter();
        }
    }
}
