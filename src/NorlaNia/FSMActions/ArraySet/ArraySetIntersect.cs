/*
 * Stores in destination the distinct values present in both setA and setB; e.g. [1,2,2,3] and
 * [3,2,5] give 2 and 3, in HashSet enumeration order.
 */
using System.Linq;
using HutongGames.PlayMaker;

namespace NorlaNia.FSMActions.ArraySet
{
    [ActionCategory(ActionCategory.Array)]
    [Tooltip("Takes the set intersection of two arrays and stores them in a third")]
    public class ArraySetIntersect : ArraySetOperation
    {
        protected override void PerformOperation()
        {
            TemporarySet.Clear();

            TemporarySet.UnionWith(setA.Values);
            TemporarySet.IntersectWith(setB.Values);
            
            destination.Values = TemporarySet.ToArray();
            destination.SaveChanges();

            TemporarySet.Clear();
        }
    }
}
