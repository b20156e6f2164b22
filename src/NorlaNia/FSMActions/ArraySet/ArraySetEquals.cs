/*
 * Answers whether setA and setB hold the same distinct values, ignoring order and repeats; [1,1,2]
 * and [2,1] count as equal here, unlike under ArrayContentsSame.
 */
using HutongGames.PlayMaker;

namespace NorlaNia.FSMActions.ArraySet
{
    [ActionCategory(ActionCategory.Array)]
    [Tooltip("Takes are these two arrays Set Equivelent? (Do they have the same values regardless of order?)")]
    public class ArraySetEquals : ArraySetComparison
    {
        protected override bool PerformComparison()
        {
            TemporarySet.Clear();
            
            TemporarySet.UnionWith(setA.Values);
            bool result = TemporarySet.SetEquals(setB.Values);
            
            TemporarySet.Clear();

            return result;
        }
    }
}
