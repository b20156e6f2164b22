// Stand-in for Fungus variables: Variable components on a Flowchart's GameObject and the *Data value-or-variable wrappers.
using System;
using UnityEngine;

namespace Fungus
{
    public enum VariableScope
    {
        Private,
        Public,
        Global
    }

    public abstract class Variable : MonoBehaviour
    {
        [SerializeField] protected VariableScope scope;
        [SerializeField] protected string key = "";

        public virtual VariableScope Scope { get { return scope; } set { scope = value; } }

        public virtual string Key { get { return key; } set { key = value; } }
    }

    /// <summary>
    /// Fungus restores a variable's starting value when its flowchart resets; this stub keeps no
    /// start value, so Value stays as last set.
    /// </summary>
    public abstract class VariableBase<T> : Variable
    {
        [SerializeField] protected T value;

        public virtual T Value { get { return value; } set { this.value = value; } }

        public override string ToString()
        {
            return value == null ? "Null" : value.ToString();
        }
    }

    [VariableInfo("", "Boolean")]
    public class BooleanVariable : VariableBase<bool> { }

    [VariableInfo("", "Integer")]
    public class IntegerVariable : VariableBase<int> { }

    [VariableInfo("", "Float")]
    public class FloatVariable : VariableBase<float> { }

    [VariableInfo("", "String")]
    public class StringVariable : VariableBase<string> { }

    [VariableInfo("Other", "GameObject")]
    public class GameObjectVariable : VariableBase<GameObject> { }

    [Serializable]
    public struct BooleanData
    {
        [SerializeField] [VariableProperty(typeof(BooleanVariable))] public BooleanVariable booleanRef;
        [SerializeField] public bool booleanVal;

        public BooleanData(bool v)
        {
            booleanVal = v;
            booleanRef = null;
        }

        public bool Value
        {
            get { return booleanRef == null ? booleanVal : booleanRef.Value; }
            set { if (booleanRef == null) booleanVal = value; else booleanRef.Value = value; }
        }
    }

    [Serializable]
    public struct FloatData
    {
        [SerializeField] [VariableProperty(typeof(FloatVariable))] public FloatVariable floatRef;
        [SerializeField] public float floatVal;

        public FloatData(float v)
        {
            floatVal = v;
            floatRef = null;
        }

        public static implicit operator float(FloatData floatData)
        {
            return floatData.Value;
        }

        public float Value
        {
            get { return floatRef == null ? floatVal : floatRef.Value; }
            set { if (floatRef == null) floatVal = value; else floatRef.Value = value; }
        }
    }

    [Serializable]
    public struct GameObjectData
    {
        [SerializeField] [VariableProperty(typeof(GameObjectVariable))] public GameObjectVariable gameObjectRef;
        [SerializeField] public GameObject gameObjectVal;

        public GameObjectData(GameObject v)
        {
            gameObjectVal = v;
            gameObjectRef = null;
        }

        public GameObject Value
        {
            get { return gameObjectRef == null ? gameObjectVal : gameObjectRef.Value; }
            set { if (gameObjectRef == null) gameObjectVal = value; else gameObjectRef.Value = value; }
        }
    }
}
