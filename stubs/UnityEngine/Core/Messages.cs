// Stand-in for Unity's message delivery: finds a method by name by reflection (any access, most derived) and calls it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

        // Method named `name` with `args` parameters (-1: 0 or 1), walking up from the most derived type.
        internal static MethodInfo Find(Type type, string name, int args)
        {
            var key = (type, name, args);
            if (cache.TryGetValue(key, out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition)
                    {
                        continue;
                    }
                    int n = m.GetParameters().Length;
                    if (args >= 0 ? n == args : n <= 1)
                    {
                        found = m;
                        if (n == 0 || args >= 0)
                        {
                            break;
                        }
                    }
                }
            }
            cache[key] = found;
            return found;
        }

        static object Invoke(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target as Object);
                return null;
            }
        }

        // Lifecycle message (no arguments); a Start returning IEnumerator becomes a coroutine.
        internal static void Send(object target, string name)
        {
            MethodInfo m = Find(target.GetType(), name, 0);
            if (m == null)
            {
                return;
            }
            object r = Invoke(target, m, null);
            if (r is IEnumerator e && target is MonoBehaviour mb)
            {
                mb.StartCoroutine(e);
            }
        }

        internal static void Send(object target, string name, object arg)
        {
            MethodInfo m = Find(target.GetType(), name, -1);
            if (m == null)
            {
                return;
            }
            object r = Invoke(target, m, m.GetParameters().Length == 0 ? null : new[] { arg });
            if (r is IEnumerator e && target is MonoBehaviour mb)
            {
                mb.StartCoroutine(e);
            }
        }

        // SendMessage/BroadcastMessage: true when the component has the method.
        internal static bool SendWithArg(Component c, string name, object arg)
        {
            if (c.destroyed)
            {
                return false;
            }
            MethodInfo m = Find(c.GetType(), name, -1);
            if (m == null)
            {
                return false;
            }
            Send(c, name, arg);
            return true;
        }

        // Invoke / StartCoroutine(string): returns what the method returns.
        internal static object Call(object target, string name, object arg, bool withArg)
        {
            MethodInfo m = Find(target.GetType(), name, withArg ? -1 : 0);
            if (m == null)
            {
                Debug.LogError("Trying to call " + name + " on " + target + ": method not found");
                return null;
            }
            return Invoke(target, m, m.GetParameters().Length == 0 ? null : new[] { arg });
        }
    }
}
