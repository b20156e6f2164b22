/*
 * Writes setA's values followed by setB's into destination, keeping order and duplicates, so [1,2]
 * and [2] give [1,2,2].
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;

namespace NorlaNia.FSMActions.ArraySet
{
    [ActionCategory(ActionCategory.Array)]
    [Tooltip("Append two arrays together and store in a variable")]
    public class ArrayConcat : ArraySetOperation
    {
        protected override void PerformOperation()
        {
            // Capacity is preset to both lengths summed, so the two AddRange calls need not regrow
            // the list.
            List<object> combi = new List<object>(setA.Length + setB.Length);
            
            combi.AddRange(setA.Values);
            combi.AddRange(setB.Values);
            destination.Values = combi.ToArray();
            destination.SaveChanges();
        }
    }
}
