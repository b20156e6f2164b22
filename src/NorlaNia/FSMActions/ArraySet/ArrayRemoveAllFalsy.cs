/*
 * Drops falsy elements from an array variable according to its element type, then saves; a None or
 * empty array is left untouched. Unity object types keep only live objects and strings keep only
 * non-empty text. Every other type keeps values that convert to true or differ from their type's
 * default. The action finishes on the first frame.
 */
using System;
using System.Linq;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace NorlaNia.FSMActions.ArraySet
{
    [ActionCategory(ActionCategory.Array)]
    [Tooltip("Removes all instances of a particular value in an array")]
    public class ArrayRemoveAllFalsy : FsmStateAction
    {
        [RequiredField]
        [UIHint(UIHint.Variable)]
        [Tooltip("The Array Variable to use.")]
        public FsmArray array;

        public override void Reset() => array = null;

        public override void OnEnter()
        {
            if (!array.IsNone && array.Length > 0)
            {
                if (array.TypeConstraint == VariableType.Object
                    || array.TypeConstraint == VariableType.GameObject
                    || array.TypeConstraint == VariableType.Material
                    || array.TypeConstraint == VariableType.Texture)
                {
                    // The cast to bool uses Unity's object conversion, false for null or destroyed
                    // objects, and the as cast yields null for anything else, so such entries are
                    // dropped.
                    array.Values = array.Values.Where(o => (bool) (o as UnityEngine.Object)).ToArray();
                }
                else if(array.TypeConstraint == VariableType.String)
                {
                    // Null entries and empty strings are removed; whitespace-only strings stay.
                    array.Values = array.Values.Where(o => !string.IsNullOrEmpty(o as string)).ToArray();
                }
                else
                {
                    // Other types go through Convert.ToBoolean, so numeric zero and false are
                    // dropped; types that do not convert (vectors, colours, rects, quaternions)
                    // are falsy at their default value.
                    array.Values = array.Values.Where(o => o is IConvertible ? Convert.ToBoolean(o)
                        : o != null && !o.Equals(Activator.CreateInstance(o.GetType()))).ToArray();
                }

                array.SaveChanges();
            }
            
            Finish();
        }
    }
}
