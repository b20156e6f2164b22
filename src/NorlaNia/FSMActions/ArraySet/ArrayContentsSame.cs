using System.Linq;
using HutongGames.PlayMaker;

namespace NorlaNia.FSMActions.ArraySet
{
    [ActionCategory(ActionCategory.Array)]
    [Tooltip("Do both arrays have the same number of the same things (in any order)?")]
    public class ArrayContentsSame : ArraySetComparison
    {
        protected override bool PerformComparison()
        {
            // Different lengths cannot hold the same items with the same counts, so this exits
            // before matching.
            if (setA.Length != setB.Length) { return false; }

            var a = setA.Values.ToList();
            var b = setB.Values;
            
            // Each item of B takes one equal item out of a copy of A, so the counts are compared
            // without reordering either array and for element types that do not compare.
            for (int i = 0; i < b.Length; i++)
            {
                if (!a.Remove(b[i])) return false;
            }

            return true;
        }
    }
}
