// Stand-in for UnityEngine assets: ScriptableObject, TextAsset, Resources, UnityException.
using System;
using System.Text;

namespace UnityEngine
{
    public class UnityException : Exception
    {
        public UnityException()
        {
        }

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

        internal TextAsset(byte[] bytes)
        {
            data = bytes ?? new byte[0];
        }

        public string text { get { return Encoding.UTF8.GetString(data); } }
        public byte[] bytes { get { return (byte[])data.Clone(); } }
        public long dataSize { get { return data.Length; } }

        public override string ToString()
        {
            return text;
        }
    }

    public static class Resources
    {
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.progress = 0f;
            Engine.CompleteNextFrame(op);
            return op;
        }
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : UnityException
    {
        public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage)
        {
        }
    }

    public static class Assert
    {
        public static bool raiseExceptions = true;

        static void Fail(string message, string userMessage)
        {
            Debug.LogError("Assertion failed. " + message + (userMessage == null ? "" : " " + userMessage));
            if (raiseExceptions)
            {
                throw new AssertionException(message, userMessage);
            }
        }

        public static void IsTrue(bool condition, string message = null)
        {
            if (!condition) Fail("Value was False", message);
        }

        public static void IsFalse(bool condition, string message = null)
        {
            if (condition) Fail("Value was True", message);
        }

        public static void IsNull(object value, string message = null)
        {
            if (value is Object o ? o != null : value != null) Fail("Value was not Null", message);
        }

        public static void IsNotNull(object value, string message = null)
        {
            if (value is Object o ? o == null : value == null) Fail("Value was Null", message);
        }

        public static void AreEqual<T>(T expected, T actual, string message = null)
        {
            if (!Equals(expected, actual)) Fail("Values are not equal. Expected: " + expected + " == " + actual, message);
        }

        public static void AreNotEqual<T>(T expected, T actual, string message = null)
        {
            if (Equals(expected, actual)) Fail("Values are equal. Expected: " + expected + " != " + actual, message);
        }
    }
}
