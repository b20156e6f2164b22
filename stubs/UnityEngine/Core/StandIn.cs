// Stand-in host API (not Unity's): runs frames, resets the world, registers scene builders, sets serialized fields.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class StandIn
    {
        public static readonly List<string> Log = new List<string>();

        public static bool QuitRequested { get { return Application.quitRequested; } }

        public static string PersistentDataPath
        {
            get { return Application.persistentDataPath; }
            set
            {
                Directory.CreateDirectory(value);
                Application.persistentDataPath = value;
            }
        }

        public static bool IsDebugBuild
        {
            get { return Debug.isDebugBuild; }
            set { Debug.isDebugBuild = value; }
        }

        public static void Reset()
        {
            SceneManager.UnloadAll();
            Engine.ResetWorld();
            SceneManager.Reset();
            Time.Reset();
            Application.Reset();
            Log.Clear();
            Debug.isDebugBuild = false;
            PersistentDataPath = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
            EngineHooks.CallResets();
        }

        public static void Step(float dt = 1f / 60f)
        {
            Engine.Step(dt);
        }

        public static void RunFor(float seconds, float dt = 1f / 60f)
        {
            float end = Time.unscaledTime + seconds - dt * 0.001f;
            while (Time.unscaledTime < end)
            {
                Step(dt);
            }
        }

        public static bool RunUntil(Func<bool> cond, float maxSeconds = 30f, float dt = 1f / 60f)
        {
            float end = Time.unscaledTime + maxSeconds;
            while (!cond())
            {
                if (Time.unscaledTime >= end)
                {
                    return false;
                }
                Step(dt);
            }
            return true;
        }

        public static void RegisterScene(string name, Action<Scene> builder, string path = null)
        {
            SceneManager.Register(name, builder, path);
        }

        // Loads a scene at once (outside the frame loop), as the first scene of the player is.
        public static Scene LoadSceneNow(string name, LoadSceneMode mode = LoadSceneMode.Single)
        {
            return SceneManager.LoadNow(name, mode);
        }

        public static void SetField(object target, string field, object value)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, flags);
                if (f != null)
                {
                    f.SetValue(target, Convert(value, f.FieldType));
                    return;
                }
                PropertyInfo p = t.GetProperty(field, flags);
                if (p != null && p.GetSetMethod(true) != null)
                {
                    p.SetValue(target, Convert(value, p.PropertyType));
                    return;
                }
            }
            throw new MissingFieldException(target.GetType().FullName, field);
        }

        static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type.IsArray && value is System.Collections.IList list)
            {
                Array a = Array.CreateInstance(type.GetElementType(), list.Count);
                for (int i = 0; i < list.Count; i++)
                {
                    a.SetValue(Convert(list[i], type.GetElementType()), i);
                }
                return a;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && value is System.Collections.IEnumerable items)
            {
                var l = (System.Collections.IList)Activator.CreateInstance(type);
                foreach (object o in items)
                {
                    l.Add(Convert(o, type.GetGenericArguments()[0]));
                }
                return l;
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, value);
            }
            return System.Convert.ChangeType(value, type);
        }
    }
}
