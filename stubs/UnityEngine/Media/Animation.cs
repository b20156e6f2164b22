// Stand-in for UnityEngine's legacy Animation component, AnimationState, AnimationClip and AnimationEvent
// (no curves: a clip is a name, a length in seconds, a loop flag and events; build one with
// new AnimationClip("Pull", 0.5f) and add it with Animation.AddClip or the clip property).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Only the time, function name and parameter fields exist here; Unity's AnimationEvent also
    /// has messageOptions, animationState, animatorStateInfo, animatorClipInfo, isFiredByAnimator
    /// and isFiredByLegacy, so a receiver that takes the event cannot learn which state fired it.
    /// </summary>
    public sealed class AnimationEvent
    {
        public float time;   // seconds on an AnimationClip, normalized on an AnimatorState
        public string functionName;
        public string stringParameter;
        public float floatParameter;
        public int intParameter;
        public Object objectReferenceParameter;

        internal static AnimationEvent Make(float time, string functionName, object parameter)
        {
            var e = new AnimationEvent { time = time, functionName = functionName };
            if (parameter is string s) e.stringParameter = s;
            else if (parameter is int i) e.intParameter = i;
            else if (parameter is float f) e.floatParameter = f;
            else if (parameter is Object o) e.objectReferenceParameter = o;
            return e;
        }

        // Calls the named method (any access level, no argument or one matching the event's data) on every
        // MonoBehaviour of the object, as Unity delivers animation events.
        internal static void Send(GameObject go, AnimationEvent e)
        {
            bool received = false;
            foreach (var mb in go.GetComponents<MonoBehaviour>())
            {
                for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    MethodInfo m = null;
                    foreach (var c in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (c.Name == e.functionName && c.GetParameters().Length <= 1 && (m == null || c.GetParameters().Length == 1))
                        {
                            m = c;
                        }
                    }
                    if (m == null)
                    {
                        continue;
                    }
                    var ps = m.GetParameters();
                    object[] args = new object[0];
                    if (ps.Length == 1)
                    {
                        Type pt = ps[0].ParameterType;
                        object a = pt == typeof(AnimationEvent) ? e : pt == typeof(string) ? e.stringParameter
                            : pt == typeof(float) ? e.floatParameter : pt == typeof(int) ? e.intParameter
                            : pt.IsEnum ? Enum.ToObject(pt, e.intParameter) : (object)e.objectReferenceParameter;
                        args = new[] { a };
                    }
                    received = true;
                    try
                    {
                        m.Invoke(mb, args);
                    }
                    catch (TargetInvocationException ex)
                    {
                        Debug.LogException(ex.InnerException);
                    }
                    break;
                }
            }
            if (!received)
            {
                Debug.LogError("'" + go.name + "' AnimationEvent '" + e.functionName + "' has no receiver!");
            }
        }
    }

    public class AnimationClip : Object
    {
        readonly List<AnimationEvent> eventList = new List<AnimationEvent>();

        public AnimationClip()
        {
        }

        // Stand-in: a clip of a length in seconds.
        public AnimationClip(string name, float length, bool loop = false)
        {
            this.name = name;
            this.length = length;
            isLooping = loop;
        }

        public float length { get; private set; }
        public bool isLooping { get; private set; }

        public AnimationEvent[] events
        {
            get { return eventList.ToArray(); }
            set { eventList.Clear(); eventList.AddRange(value); }
        }
    }

    public sealed class AnimationState
    {
        internal AnimationState(AnimationClip clip, string name)
        {
            this.clip = clip;
            this.name = name;
        }

        public AnimationClip clip { get; private set; }
        public string name { get; set; }
        public bool enabled { get; set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public float length { get { return clip.length; } }

        public float normalizedTime
        {
            get { return length > 0 ? time / length : 0; }
            set { time = value * length; }
        }
    }

    /// <summary>
    /// Only Play, Stop, IsPlaying and AddClip are offered, and Play has no PlayMode argument.
    /// Unity's Animation also has CrossFade, Blend, Rewind, Sample and wrapMode. Here one state
    /// plays at a time, with no blending or fading.
    /// </summary>
    public class Animation : Behaviour
    {
        [SerializeField] AnimationClip m_Animation;
        [SerializeField] List<AnimationClip> m_Animations = new List<AnimationClip>();
        [SerializeField] List<string> m_Names = new List<string>();
        [SerializeField] bool m_PlayAutomatically = true;
        [NonSerialized] Dictionary<string, AnimationState> states;

        public AnimationClip clip
        {
            get { return m_Animation; }
            set
            {
                m_Animation = value;
                if (value != null && this[value.name] == null)
                {
                    AddClip(value, value.name);
                }
            }
        }

        Dictionary<string, AnimationState> States
        {
            get
            {
                if (states == null)
                {
                    states = new Dictionary<string, AnimationState>();
                    for (int i = 0; i < m_Animations.Count; i++)
                    {
                        if (m_Animations[i] != null)
                        {
                            states[m_Names[i]] = new AnimationState(m_Animations[i], m_Names[i]);
                        }
                    }
                }
                return states;
            }
        }

        public AnimationState this[string name]
        {
            get
            {
                AnimationState s;
                return name != null && States.TryGetValue(name, out s) ? s : null;
            }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            m_Animations.Add(clip);
            m_Names.Add(newName);
            States[newName] = new AnimationState(clip, newName);
        }

        public bool Play()
        {
            return m_Animation != null && Play(m_Animation.name);
        }

        // Stops the other states; a state already playing is not rewound.
        public bool Play(string animation)
        {
            var st = this[animation];
            if (st == null || !enabled || !gameObject.activeInHierarchy)
            {
                return false;
            }
            foreach (var s in States.Values)
            {
                if (s != st && s.enabled)
                {
                    s.enabled = false;
                    s.time = 0;
                }
            }
            st.enabled = true;
            return true;
        }

        public bool IsPlaying(string name)
        {
            var s = this[name];
            return s != null && s.enabled;
        }

        public void Stop()
        {
            foreach (var s in States.Values)
            {
                s.enabled = false;
                s.time = 0;
            }
        }

        public void Stop(string name)
        {
            var s = this[name];
            if (s != null)
            {
                s.enabled = false;
                s.time = 0;
            }
        }

        void OnEnable()
        {
            if (m_PlayAutomatically && m_Animation != null)
            {
                Play();
            }
        }

        void OnDisable()
        {
            Stop();
        }

        void Update()
        {
            foreach (var s in new List<AnimationState>(States.Values))
            {
                if (!s.enabled)
                {
                    continue;
                }
                float from = s.time;
                s.time += Time.deltaTime * s.speed;
                float lo = Math.Min(from, s.time), hi = Math.Max(from, s.time);
                float len = s.length;
                foreach (var e in s.clip.events)
                {
                    if (!s.clip.isLooping || len <= 0)
                    {
                        if (e.time > lo && e.time <= hi) AnimationEvent.Send(gameObject, e);
                        continue;
                    }
                    for (double k = Math.Floor(lo / len); k <= Math.Floor(hi / len); k++)
                    {
                        double t = k * len + e.time;
                        if (t > lo && t <= hi) AnimationEvent.Send(gameObject, e);
                    }
                }
                if (!s.clip.isLooping && ((s.speed > 0 && s.time >= len) || (s.speed < 0 && s.time <= 0)))
                {
                    s.enabled = false;
                    s.time = 0;
                }
            }
        }
    }
}
