/*
 * Removes, in one pass, every element equal to the given value and writes the filtered array back,
 * keeping the order of the elements that remain.
 */
using System.Linq;
using HutongGames.PlayMaker;

namespace NorlaNia.FSMActions.ArraySet
{
    [ActionCategory(ActionCategory.Array)]
    [Tooltip("Removes all instances of a particular value in an array")]
    public class ArrayRemoveAll : FsmStateAction
    {
        [RequiredField]
        [UIHint(UIHint.Variable)]
        [Tooltip("The Array Variable to use.")]
        public FsmArray array;

        [RequiredField]
        [MatchElementType("array")]
        [Tooltip("The value to remove from the array.")]
        public FsmVar value;

        public override void Reset()
        {
            array = null;
            value = null;
        }
        
        public override void OnEnter()
        {
            // UpdateValue refreshes the FsmVar from its variable so GetValue returns the current
            // value.
            value.UpdateValue();
            object rawValue = value.GetValue();
            
            // object.Equals allows null on either side, so a null value removes null entries; e.g.
            // [1,2,1] with value 1 gives [2].
            array.Values = array.Values.Where(o => !object.Equals(o, rawValue)).ToArray();
            array.SaveChanges();
            
            Finish();
        }
    }
}
