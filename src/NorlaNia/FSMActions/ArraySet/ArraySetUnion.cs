/*
 * Stores in destination every distinct value from setA and setB together; e.g. [1,2,2] and [2,3]
 * give 1, 2 and 3, in HashSet enumeration order.
 */
using System.Linq;
using HutongGames.PlayMaker;

namespace NorlaNia.FSMActions.ArraySet
{
    [ActionCategory(ActionCategory.Array)]
    [Tooltip("Takes the set union of two arrays and stores them in a third")]
    public class ArraySetUnion : ArraySetOperation
    {
        protected override void PerformOperation()
        {
            TemporarySet.Clear();

            TemporarySet.UnionWith(setA.Values);
            TemporarySet.UnionWith(setB.Values);
            
            destination.Values = TemporarySet.ToArray();
            destination.SaveChanges();

            TemporarySet.Clear();
        }
    }
}
