/*
 * Extension helpers that append one or many values to an FsmArray, test membership with special
 * handling of null, shuffle a list in place and pop its last item. The FsmVar overloads refresh
 * each variable with UpdateValue, then defer to the object overloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;

namespace NorlaNia.FSMActions.ArraySet
{
    public static class ArraySetExtensions
    {
        private static Random rng = new Random();

        public static void PushValue(this FsmArray array, object value)
        {
            // Grows the array by one slot, then writes the value into that last index.
            array.Resize(array.Length + 1);
            array.Set(array.Length - 1, value);
        }

        public static void PushValue(this FsmArray array, FsmVar value)
        {
            value.UpdateValue();
            array.PushValue(value.GetValue());
        }

        public static void PushValues(this FsmArray array, IEnumerable<object> values)
        {
            List<object> combi = new List<object>(array.Values);
            combi.AddRange(values);

            array.Values = combi.ToArray();
            array.SaveChanges();
        }
        
        public static void PushValues(this FsmArray array, IEnumerable<FsmVar> values)
        {
            // Each FsmVar is refreshed here, before the lazy Select below reads its value.
            foreach (FsmVar val in values) { val.UpdateValue(); }
            array.PushValues(values.Select((FsmVar val) => val.GetValue()));
        }

        public static bool Contains(this FsmArray array, object value)
        {
            int index = -1;
            
            // Equals(null) also catches objects that report themselves as null, such as a
            // destroyed Unity object, and the search matches such elements alike.
            if (value == null || value.Equals(null))
            {
                index = Array.FindIndex(array.Values, (x) => { return x == null || x.Equals(null);});
            }
            else
            {
                index = Array.IndexOf(array.Values, value);
            }

            return index != -1;
        }

        public static bool Contains(this FsmArray array, FsmVar value)
        {
            value.UpdateValue();
            
            int index = -1;
            
            if (value.GetValue() == null || value.GetValue().Equals(null))
            {
                index = Array.FindIndex(array.Values, (x) => { return x == null || x.Equals(null);});
            }
            else
            {
                index = Array.IndexOf(array.Values, value.GetValue());
            }

            return index != -1;
        }

        public static void ShuffleList<T>(this IList<T> list)
        {
            int n = list.Count;

            // Fisher–Yates from the end: for three items, slot 2 swaps with a random slot 0..2,
            // then slot 1 with slot 0 or 1. Lists of zero or one item stay unchanged.
            while (n > 1)
            {
                n--;

                int k = rng.Next(n + 1);

                T value = list[k];

                list[k] = list[n];
                list[n] = value;

            }
        }

        public static T Pop<T>(this IList<T> list)
        {
            // An empty list throws here, on reading index -1.
            T item = list[(list.Count - 1)];
            list.RemoveAt(list.Count - 1);
            return item;
        }
    }
}
