/*
 * Stores in destination the distinct values of setA not found in setB; e.g. [1,2,2,3] minus [2]
 * gives 1 and 3 once each, in HashSet enumeration order.
 */
using System.Linq;
using HutongGames.PlayMaker;

namespace NorlaNia.FSMActions.ArraySet
{
    [ActionCategory(ActionCategory.Array)]
    [Tooltip("Takes the set difference of two arrays and stores them in a third")]
    public class ArraySetDifference : ArraySetOperation
    {
        protected override void PerformOperation()
        {
            TemporarySet.Clear();

            TemporarySet.UnionWith(setA.Values);
            TemporarySet.ExceptWith(setB.Values);
            
            destination.Values = TemporarySet.ToArray();
            destination.SaveChanges();

            TemporarySet.Clear();
        }
    }
}
