/*
 * Clears the array variable through its Reset when it is set and not None, then finishes on the
 * same frame; a missing or None array only finishes.
 */
using HutongGames.PlayMaker;

namespace NorlaNia.FSMActions.ArraySet
{
    [ActionCategory(ActionCategory.Array)]
    [Tooltip("Empty an array of all values.")]
    public class ArrayEmpty : FsmStateAction
    {
        [RequiredField]
        [UIHint(UIHint.Variable)]
        [Tooltip("The Array Variable to resize")]
        public FsmArray array;

        public override void OnEnter()
        {
            if (array != null && !array.IsNone)
            {
                array.Reset();
            }
            
            Finish();
        }
    }
}
