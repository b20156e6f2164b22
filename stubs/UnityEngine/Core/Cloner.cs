// Stand-in for Unity's Instantiate: copies a hierarchy and its components' fields, remapping references into the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly HashSet<Type> coreTypes = new HashSet<Type>
        {
            typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(GameObject)
        };

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                // This is a shallow memberwise copy, so arrays, lists and other reference fields
                // stay shared with the original, unlike Unity, which copies such an object through
                // its serializer.
                Object copy = (Object)MemberwiseClone(original);
                copy.AssignNewId();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject go = CopyTree(srcGo, map);
            go.name = srcGo.name + "(Clone)";
            foreach (var pair in map.ToArray())
            {
                if (pair.Key is Component c && !(pair.Key is Transform))
                {
                    CopyFields(c, pair.Value, map);
                }
            }
            Transform t = go.transformRef;
            if (parent != null)
            {
                t.parentRef = parent;
                parent.children.Add(t);
            }
            else
            {
                go.MoveToScene(Engine.SceneForNewObjects());
            }
            if (position.HasValue)
            {
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if (parent != null && worldStays)
            {
                Transform s = srcGo.transformRef;
                t.position = s.position;
                t.rotation = s.rotation;
            }
            Engine.RefreshTree(go);
            return original is GameObject ? go : map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, false);
            map[src] = go;
            go.layer = src.layer;
            go.tag = src.tag;
            if (!src.activeSelf)
            {
                go.SetActive(false);
            }
            Transform st = src.transformRef;
            if (st.GetType() != typeof(Transform))
            {
                go.AddComponent(st.GetType());
                CopyFields(st, go.transformRef, map);
            }
            go.transformRef.localPosition = st.localPosition;
            go.transformRef.localRotation = st.localRotation;
            go.transformRef.localScale = st.localScale;
            map[st] = go.transformRef;
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed)
                {
                    continue;
                }
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.AttachComponent(copy);
                if (c is Behaviour b)
                {
                    ((Behaviour)copy).SetEnabledSilently(b.enabled);
                }
                map[c] = copy;
            }
            foreach (Transform child in st.children)
            {
                GameObject cg = CopyTree(child.gameObject, map);
                cg.transformRef.parentRef = go.transformRef;
                go.transformRef.children.Add(cg.transformRef);
            }
            return go;
        }

        static object MemberwiseClone(object o)
        {
            return typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, null);
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != null && !coreTypes.Contains(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Flags))
                {
                    // Private fields are copied here whether or not they carry SerializeField,
                    // while Unity's Instantiate copies only public and [SerializeField] fields and
                    // leaves other private fields at the new instance's initial values.
                    if (!f.IsInitOnly && !f.IsNotSerialized && !f.Name.Contains("k__BackingField") && Serializable(f.FieldType))
                    {
                        f.SetValue(dst, Remap(f.GetValue(src), map, 0));
                    }
                }
            }
        }

        // Field types Unity's serializer would copy; others keep the copy's own initial value.
        static bool Serializable(Type t)
        {
            // Any value type passes this test, so a struct field is copied even without
            // [Serializable], while Unity's serializer leaves such a field at its default.
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t)
                || typeof(Events.UnityEventBase).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return Serializable(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Serializable(t.GetGenericArguments()[0]);
            }
            return t.IsClass && !(t.Namespace ?? "").StartsWith("System") && !typeof(Delegate).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false);
        }

        static object Remap(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null || value is string || value.GetType().IsPrimitive)
            {
                return value;
            }
            if (value is Object o)
            {
                return map.TryGetValue(o, out Object m) ? m : value;
            }
            if (value is Events.UnityEventBase ev)
            {
                return ev.CloneRemapped(map);
            }
            if (depth > 7)
            {
                return value;
            }
            if (value is Array a)
            {
                Array copy = (Array)a.Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    copy.SetValue(Remap(copy.GetValue(i), map, depth + 1), i);
                }
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    copy.Add(Remap(item, map, depth + 1));
                }
                return copy;
            }
            if (value.GetType().IsClass)
            {
                // A [Serializable] class is copied by value, as Unity's serializer does.
                object copy = MemberwiseClone(value);
                for (Type t = value.GetType(); t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(Flags))
                    {
                        if (!f.IsInitOnly && !f.IsNotSerialized && Serializable(f.FieldType))
                        {
                            f.SetValue(copy, Remap(f.GetValue(value), map, depth + 1));
                        }
                    }
                }
                return copy;
            }
            return value;
        }
    }
}
