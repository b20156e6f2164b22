/*
 * Stores in destination the distinct values found in exactly one of setA and setB; e.g. [1,2,2]
 * and [2,3] give 1 and 3, in HashSet enumeration order.
 */
using System.Linq;
using HutongGames.PlayMaker;

namespace NorlaNia.FSMActions.ArraySet
{
    [ActionCategory(ActionCategory.Array)]
    [Tooltip("Takes the set symmetric difference of two arrays and stores them in a third")]
    public class ArraySetSymmetricDifference : ArraySetOperation
    {
        protected override void PerformOperation()
        {
            TemporarySet.Clear();

            TemporarySet.UnionWith(setA.Values);
            TemporarySet.SymmetricExceptWith(setB.Values);
            
            destination.Values = TemporarySet.ToArray();
            destination.SaveChanges();

            TemporarySet.Clear();
        }
    }
}
