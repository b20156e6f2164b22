using System;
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
            // before sorting.
            if (setA.Length != setB.Length) { return false; }

            var a = setA.Values;
            var b = setB.Values;
            
            // Sorting puts equal items at equal indices so a pairwise check can compare multisets;
            // element types must be mutually comparable or Sort throws.
            Array.Sort(a);
            Array.Sort(b);

            for (int i = 0; i < a.Length; i++)
            {
                if (!object.Equals(a[i], b[i])) return false;
            }

            return true;
        }
    }
}
