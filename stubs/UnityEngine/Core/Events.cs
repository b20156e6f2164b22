// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent with runtime listeners.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> listeners = new List<Delegate>();

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        protected void Add(Delegate d)
        {
            if (d != null)
            {
                listeners.Add(d);
            }
        }

        protected IEnumerable<T> Snapshot<T>() where T : Delegate
        {
            return listeners.Cast<T>().ToArray();
        }

        // Instantiate: a listener on an object of the copied hierarchy calls the copy, as Unity's persistent calls do.
        internal UnityEventBase CloneRemapped(Dictionary<Object, Object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType());
            foreach (Delegate d in listeners)
            {
                if (d.Target is Object o && map.TryGetValue(o, out Object m))
                {
                    copy.listeners.Add(Delegate.CreateDelegate(d.GetType(), m, d.Method));
                }
                else
                {
                    // A listener whose target is not in the map is copied as it is. In Unity,
                    // listeners added with AddListener are not serialized, so an instantiated
                    // copy's event starts without them.
                    copy.listeners.Add(d);
                }
            }
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }

        public void Invoke()
        {
            foreach (UnityAction a in Snapshot<UnityAction>())
            {
                a();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> a in Snapshot<UnityAction<T0>>())
            {
                a(arg0);
            }
        }
    }
}
