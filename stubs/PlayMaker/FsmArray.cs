// Stand-in for PlayMaker's FsmArray (an array variable of one element type) and FsmVar (a value of any variable type).
using System;
using System.Linq;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    /// <summary>
    /// Values is the one store: its getter returns the live array, Set/Resize change it at once, and
    /// objectReferences reads the same items as Unity objects.
    /// </summary>
    public class FsmArray : NamedVariable
    {
        object[] values = new object[0];

        public FsmArray() { }
        public FsmArray(string name) : base(name) { }

        public VariableType ElementType { get; set; }

        /// <summary>The enum or object type of the items when ElementType is Enum or Object.</summary>
        public Type ObjectType { get; set; }

        public VariableType TypeConstraint => ElementType;

        public object[] Values
        {
            get => values;
            set => values = value ?? new object[0];
        }

        public int Length => values.Length;

        public UnityEngine.Object[] objectReferences => values.Select(v => v as UnityEngine.Object).ToArray();

        public override object RawValue => values;

        public void Set(int index, object value)
        {
            values[index] = value;
        }

        /// <summary>Keeps the first items; new slots get the element type's default.</summary>
        public void Resize(int newLength)
        {
            int oldLength = values.Length;
            Array.Resize(ref values, newLength);
            for (int i = oldLength; i < newLength; i++)
            {
                values[i] = DefaultItem();
            }
        }

        /// <summary>Empties the array.</summary>
        public void Reset()
        {
            values = new object[0];
        }

        /// <summary>Values is already the stored array, so there is nothing to copy back.</summary>
        public void SaveChanges()
        {
        }

        object DefaultItem()
        {
            switch (ElementType)
            {
                case VariableType.Float: return 0f;
                case VariableType.Int: return 0;
                case VariableType.Bool: return false;
                case VariableType.String: return "";
                case VariableType.Vector2: return default(Vector2);
                case VariableType.Vector3: return default(Vector3);
                case VariableType.Color: return default(Color);
                case VariableType.Enum: return ObjectType != null ? Enum.ToObject(ObjectType, 0) : null;
                default: return null;
            }
        }

        internal override NamedVariable Clone()
        {
            var copy = (FsmArray)base.Clone();
            copy.values = (object[])values.Clone();
            return copy;
        }
    }

    /// <summary>
    /// A value of any variable type, either read from a variable (NamedVar, refreshed by UpdateValue) or set directly.
    /// </summary>
    public class FsmVar
    {
        object value;

        public FsmVar()
        {
        }

        public FsmVar(NamedVariable variable)
        {
            NamedVar = variable;
            UpdateValue();
        }

        public NamedVariable NamedVar { get; set; }

        /// <summary>Copies the current value of NamedVar, if any.</summary>
        public void UpdateValue()
        {
            if (NamedVar != null)
            {
                value = NamedVar.RawValue;
            }
        }

        public object GetValue()
        {
            return value;
        }

        internal FsmVar Copy()
        {
            return (FsmVar)MemberwiseClone();
        }
    }
}
