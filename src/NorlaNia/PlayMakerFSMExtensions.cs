/*
 * Holds extension helpers: filling and shuffling arrays, shuffling sequences lazily, and reading
 * or writing PlayMaker FSM variables by name with a fallback.
 */
using UnityEngine;
using Fungus;
using HutongGames.PlayMaker;
using System.Collections.Generic;
using System;
using System.Linq;

namespace NorlaNia
{
    public static class PlayMakerFSMExtensions
    {
        private static readonly System.Random DefaultRandom = new System.Random();

        public static void Fill<T>(this T[] originalArray, T with)
        {
            for (int i = 0; i < originalArray.Length; i++)
            {
                originalArray[i] = with;
			}
        }

		/// <summary>
		/// Forward Fisher–Yates shuffle: UnityEngine.Random.Range with int arguments excludes the
		/// maximum, so position i swaps with a random index from i to the end.
		/// </summary>
		public static void ShuffleInPlace<T>(this T[] array)
        {
            for (int i = 0; i < array.Length; i++)
            {
                T placeholder = array[i];
                int indexA = UnityEngine.Random.Range(i, array.Length);
                array[i] = array[indexA];
                array[indexA] = placeholder;
            }
        }

        /// <summary>
        /// Uses one shared System.Random, so calls that follow each other do not repeat the same
        /// order.
        /// </summary>
        public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source)
		{
			return source.Shuffle(DefaultRandom);
		}

		/// <summary>
		/// Returns the elements of the specified sequence in a random order.
		/// </summary>
		public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source, System.Random rng)
		{
			// The method is an iterator, so the source is read only when enumeration starts, and
			// each enumeration shuffles again.
			T[] elements = source.ToArray();

			for (int i = elements.Length - 1; i >= 0; i--)
			{
				// Swap element "i" with a random earlier element it (or itself)
				// ... except we don't really need to swap it fully, as we can
				// return it immediately, and afterwards it's irrelevant.
				int swapIndex = rng.Next(i + 1);
				yield return elements[swapIndex];
				elements[swapIndex] = elements[i];
			}
		}


		/// <summary>
		/// Returns def when the variable is missing or None. For example, GetIntValue("score", 5)
		/// returns 5 when "score" does not exist.
		/// </summary>
		public static int GetIntValue(this PlayMakerFSM fsm, string variableName, int def = 0)
		{
			int val = def;
			fsm.TryGetIntValue(variableName, ref val);
			return val;
		}

		public static bool TryGetIntValue(this PlayMakerFSM fsm, string variableName, ref int value)
		{
			FsmInt fsmVar = fsm.FsmVariables.GetFsmInt(variableName);
			if (fsmVar == null)
			{
				Debug.LogWarning("Cannot resolve int variable named " + variableName);
				return false;
			}

			if (fsmVar.IsNone)
			{
				Debug.Log("FsmInt is none: " + variableName);
				return false;
			}

			value = fsmVar.Value;
			return true;

		}

		/// <summary>
		/// Returns null both when the variable is missing and when it is None.
		/// </summary>
		public static string TryGetStringValue(this PlayMakerFSM fsm, string variableName)
		{
			FsmString fsmVar = fsm.FsmVariables.GetFsmString(variableName);
			if (fsmVar == null)
			{
				Debug.LogWarning("Cannot resolve string variable named " + variableName);
				return null;
			}

			if (fsmVar.IsNone)
			{
				Debug.Log("FSMString is none: " + variableName);
				return null;
			}

			return fsmVar.Value;
		}

		/// <summary>
		/// Unlike the getters, it logs nothing when the variable is missing.
		/// </summary>
		public static void TrySetBoolValue(this PlayMakerFSM fsm, string variableName, bool value)
        {
			FsmBool fsmVar = fsm.FsmVariables.GetFsmBool(variableName);
			if (fsmVar != null)
			{
				fsmVar.Value = value;
			}
        }
	}
}
