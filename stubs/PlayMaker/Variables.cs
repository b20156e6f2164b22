// Stand-in for PlayMaker's FSM variables (NamedVariable, the typed Fsm* variables, VariableType, FsmVariables).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    /// <summary>
    /// Unlike PlayMaker's VariableType, this stub has no Rect or Quaternion members, so the numeric
    /// values from Material onward do not match PlayMaker's.
    /// </summary>
    public enum VariableType
    {
        Unknown = -1,
        Float,
        Int,
        Bool,
        GameObject,
        String,
        Vector2,
        Vector3,
        Color,
        Material,
        Texture,
        Object,
        Array,
        Enum
    }

    /// <summary>
    /// A value an action reads or writes: either a literal owned by the action or a variable of the FSM shared by
    /// reference (the same instance sits in FsmVariables and in the actions' fields).
    /// </summary>
    public abstract class NamedVariable
    {
        protected NamedVariable()
        {
        }

        protected NamedVariable(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        /// <summary>True when the field is meant to point at a variable rather than hold a literal.</summary>
        public bool UseVariable { get; set; }

        /// <summary>A field set to use a variable but given none.</summary>
        public bool IsNone => UseVariable && string.IsNullOrEmpty(Name);

        public abstract object RawValue { get; }

        public static bool IsNullOrNone(NamedVariable variable)
        {
            return variable == null || variable.IsNone;
        }

        internal virtual NamedVariable Clone()
        {
            return (NamedVariable)MemberwiseClone();
        }

        public override string ToString()
        {
            object value = RawValue;
            if (value == null || (value is UnityEngine.Object obj && obj == null))
            {
                return "None";
            }
            return value.ToString();
        }
    }

    public class FsmFloat : NamedVariable
    {
        public FsmFloat() { }
        public FsmFloat(string name) : base(name) { }
        public float Value { get; set; }
        public override object RawValue => Value;
        public static implicit operator FsmFloat(float value) => new FsmFloat { Value = value };
    }

    public class FsmInt : NamedVariable
    {
        public FsmInt() { }
        public FsmInt(string name) : base(name) { }
        public int Value { get; set; }
        public override object RawValue => Value;
        public static implicit operator FsmInt(int value) => new FsmInt { Value = value };
    }

    public class FsmBool : NamedVariable
    {
        public FsmBool() { }
        public FsmBool(string name) : base(name) { }
        public bool Value { get; set; }
        public override object RawValue => Value;
        public static implicit operator FsmBool(bool value) => new FsmBool { Value = value };
    }

    public class FsmString : NamedVariable
    {
        public FsmString() { }
        public FsmString(string name) : base(name) { }
        public string Value { get; set; } = "";
        public override object RawValue => Value;
        public static implicit operator FsmString(string value) => new FsmString { Value = value };
    }

    public class FsmVector2 : NamedVariable
    {
        public FsmVector2() { }
        public FsmVector2(string name) : base(name) { }
        public Vector2 Value { get; set; }
        public override object RawValue => Value;
        public static implicit operator FsmVector2(Vector2 value) => new FsmVector2 { Value = value };
    }

    public class FsmVector3 : NamedVariable
    {
        public FsmVector3() { }
        public FsmVector3(string name) : base(name) { }
        public Vector3 Value { get; set; }
        public override object RawValue => Value;
    }

    public class FsmColor : NamedVariable
    {
        public FsmColor() { }
        public FsmColor(string name) : base(name) { }
        public Color Value { get; set; }
        public override object RawValue => Value;
    }

    public class FsmGameObject : NamedVariable
    {
        public FsmGameObject() { }
        public FsmGameObject(string name) : base(name) { }
        public GameObject Value { get; set; }
        public override object RawValue => Value;
        public static implicit operator FsmGameObject(GameObject value) => new FsmGameObject { Value = value };
    }

    public class FsmObject : NamedVariable
    {
        public FsmObject() { }
        public FsmObject(string name) : base(name) { }
        public UnityEngine.Object Value { get; set; }
        public override object RawValue => Value;
    }

    public class FsmEnum : NamedVariable
    {
        public FsmEnum() { }
        public FsmEnum(string name) : base(name) { }
        public Enum Value { get; set; }
        public override object RawValue => Value;
    }

    /// <summary>
    /// An FSM's variables by name. Code adds them (e.g. <c>fsm.FsmVariables.Add(new FsmInt("round") { Value = 1 })</c>)
    /// and passes the returned instance to the actions that use it.
    /// </summary>
    public class FsmVariables
    {
        readonly Dictionary<string, NamedVariable> variables = new Dictionary<string, NamedVariable>();

        internal IEnumerable<NamedVariable> All => variables.Values;

        /// <summary>Adds (or replaces) the variable under its Name and returns it.</summary>
        public T Add<T>(T variable) where T : NamedVariable
        {
            if (string.IsNullOrEmpty(variable.Name))
            {
                throw new ArgumentException("An FSM variable needs a name.");
            }
            variables[variable.Name] = variable;
            return variable;
        }

        /// <summary>The variable of that name, or null.</summary>
        public NamedVariable GetVariable(string name)
        {
            NamedVariable variable;
            return name != null && variables.TryGetValue(name, out variable) ? variable : null;
        }

        T Get<T>(string name) where T : NamedVariable
        {
            return GetVariable(name) as T;
        }

        public FsmFloat GetFsmFloat(string name) => Get<FsmFloat>(name);
        public FsmInt GetFsmInt(string name) => Get<FsmInt>(name);
        public FsmBool GetFsmBool(string name) => Get<FsmBool>(name);
        public FsmString GetFsmString(string name) => Get<FsmString>(name);
        public FsmColor GetFsmColor(string name) => Get<FsmColor>(name);

        public FsmFloat FindFsmFloat(string name) => Get<FsmFloat>(name);
        public FsmInt FindFsmInt(string name) => Get<FsmInt>(name);
        public FsmBool FindFsmBool(string name) => Get<FsmBool>(name);
        public FsmString FindFsmString(string name) => Get<FsmString>(name);
        public FsmGameObject FindFsmGameObject(string name) => Get<FsmGameObject>(name);
        public FsmObject FindFsmObject(string name) => Get<FsmObject>(name);
        public FsmEnum FindFsmEnum(string name) => Get<FsmEnum>(name);
        public FsmArray FindFsmArray(string name) => Get<FsmArray>(name);
    }
}
