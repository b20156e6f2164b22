// Stand-in for UnityEngine assets: ScriptableObject, TextAsset, Resources, UnityException.
using System;
using System.Text;

namespace UnityEngine
{
    public class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Messages.Send(so, "Awake");
            Messages.Send(so, "OnEnable");
            return so;
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            data = Encoding.UTF8.GetBytes(text ?? "");
        }

        public string text { get { return Encoding.UTF8.GetString(data); } }

        public override string ToString()
        {
            return text;
        }
    }

    public static class Resources
    {
        /// <summary>
        /// This stub frees nothing, and the operation only completes during the next Engine.Step,
        /// whereas Unity unloads assets that are no longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.progress = 0f;
            Engine.CompleteNextFrame(op);
            return op;
        }
    }
}

// The game imports UnityEngine.Assertions but uses nothing from it; an unused internal type makes the namespace exist.
namespace UnityEngine.Assertions
{
    internal static class NamespaceMarker
    {
    }
}
