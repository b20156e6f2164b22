// Stand-in for UnityEngine's Animator, AnimatorStateInfo, AnimatorControllerParameter, StateMachineBehaviour and
// RuntimeAnimatorController (no real animation data: states only have a length, a loop flag and events).
//
// A controller is built in code with the stand-in class AnimatorController (its names follow Unity's editor API):
//   var c = new AnimatorController();                       // layer 0 is "Base Layer"
//   c.AddParameter("Visible", AnimatorControllerParameterType.Bool);   // optional default value
//   var wait = c.AddState("Wait", 1f);                      // first state of a layer is its default state
//   var show = c.AddState("Show", 0.5f);                    // AddState(name, length seconds, loop, layer)
//   wait.AddTransition(show).AddCondition(AnimatorConditionMode.If, 0, "Visible");
//   show.AddTransition(wait, true);                         // at exit time (exitTime 1 by default)
//   c.AddAnyStateTransition(wait).AddCondition(AnimatorConditionMode.If, 0, "Reset");  // trigger, consumed
//   show.AddEvent(0.5f, "OnHalf", "arg");                  // at normalized time 0.5, SendMessage-like
//   show.behaviours.Add(ScriptableObject.CreateInstance<BoolWriter>());
//   c.AddLayer("Cards"); c.AddState("Idle", 1f, true, 1);
//   animator.runtimeAnimatorController = c;
// Transitions are instant. Each Animator keeps its own parameters and states (reset when it is disabled, as Unity
// does), and advances in its Update by Time.deltaTime * speed (Time.unscaledDeltaTime for UnscaledTime).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Float = 1, Int = 3, Bool = 4, Trigger = 9
    }

    public enum AnimatorUpdateMode
    {
        Normal = 0, AnimatePhysics = 1, UnscaledTime = 2
    }

    public enum AnimatorConditionMode
    {
        If = 1, IfNot = 2, Greater = 3, Less = 4, Equals = 6, NotEqual = 7
    }

    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
        public float defaultFloat;
        public int defaultInt;
        public bool defaultBool;

        public int nameHash { get { return Animator.StringToHash(name); } }
    }

    /// <summary>
    /// Only normalizedTime and IsName are public here. Unity's AnimatorStateInfo also exposes
    /// length, loop, speed, shortNameHash, fullPathHash, tagHash and IsTag, so code that reads
    /// those will not compile against this stub.
    /// </summary>
    public struct AnimatorStateInfo
    {
        internal int shortHash, fullHash;
        internal float normTime, len;
        internal bool looping;

        public float normalizedTime { get { return normTime; } }

        public bool IsName(string name)
        {
            int h = Animator.StringToHash(name);
            return len > 0 && (h == shortHash || h == fullHash);
        }
    }

    /// <summary>
    /// Only the enter, update and exit callbacks exist and are called. Unity's class also has
    /// OnStateMove, OnStateIK and the OnStateMachineEnter/OnStateMachineExit callbacks, which this
    /// stub never raises.
    /// </summary>
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    /// <summary>
    /// Empty in this stub. Unity's RuntimeAnimatorController exposes animationClips, which does not
    /// exist here.
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
    }

    // Stand-in: the controller asset, built in code (see the top of this file).
    public class AnimatorController : RuntimeAnimatorController
    {
        public readonly List<AnimatorControllerParameter> parameters = new List<AnimatorControllerParameter>();
        public readonly List<AnimatorControllerLayer> layers = new List<AnimatorControllerLayer>();

        public AnimatorController()
        {
            AddLayer("Base Layer");
        }

        public AnimatorControllerParameter AddParameter(string name, AnimatorControllerParameterType type, float defaultValue = 0)
        {
            var p = new AnimatorControllerParameter { name = name, type = type, defaultFloat = defaultValue, defaultInt = (int)defaultValue, defaultBool = defaultValue != 0 };
            parameters.Add(p);
            return p;
        }

        public AnimatorControllerLayer AddLayer(string name)
        {
            var l = new AnimatorControllerLayer { name = name };
            layers.Add(l);
            return l;
        }

        public AnimatorState AddState(string name, float length = 1f, bool loop = false, int layer = 0)
        {
            var l = layers[layer];
            var s = new AnimatorState { name = name, length = length, loop = loop, fullPathHash = Animator.StringToHash(l.name + "." + name) };
            l.states.Add(s);
            if (l.defaultState == null)
            {
                l.defaultState = s;
            }
            return s;
        }

        public AnimatorStateTransition AddAnyStateTransition(AnimatorState destination, int layer = 0)
        {
            var t = new AnimatorStateTransition { destinationState = destination };
            layers[layer].anyStateTransitions.Add(t);
            return t;
        }
    }

    public class AnimatorControllerLayer
    {
        public string name;
        public AnimatorState defaultState;
        public readonly List<AnimatorState> states = new List<AnimatorState>();
        public readonly List<AnimatorStateTransition> anyStateTransitions = new List<AnimatorStateTransition>();
    }

    public class AnimatorState
    {
        public string name;
        public float length = 1f;
        public bool loop;
        public float speed = 1f;
        public string speedParameter;   // a Float parameter multiplying speed, when set
        internal int fullPathHash;
        public readonly List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
        public readonly List<AnimatorStateTransition> transitions = new List<AnimatorStateTransition>();
        public readonly List<AnimationEvent> events = new List<AnimationEvent>();   // time is normalized

        public AnimatorStateTransition AddTransition(AnimatorState destination, bool hasExitTime = false)
        {
            var t = new AnimatorStateTransition { destinationState = destination, hasExitTime = hasExitTime };
            transitions.Add(t);
            return t;
        }

        public AnimationEvent AddEvent(float normalizedTime, string functionName, object parameter = null)
        {
            var e = AnimationEvent.Make(normalizedTime, functionName, parameter);
            events.Add(e);
            return e;
        }
    }

    public class AnimatorStateTransition
    {
        public AnimatorState destinationState;
        public bool hasExitTime;
        public float exitTime = 1f;
        public float offset;   // normalized start time in the destination
        public bool canTransitionToSelf;   // any-state transitions only
        public readonly List<AnimatorCondition> conditions = new List<AnimatorCondition>();

        public AnimatorStateTransition AddCondition(AnimatorConditionMode mode, float threshold, string parameter)
        {
            conditions.Add(new AnimatorCondition { mode = mode, threshold = threshold, parameter = parameter });
            return this;
        }
    }

    public struct AnimatorCondition
    {
        public AnimatorConditionMode mode;
        public string parameter;
        public float threshold;
    }

    public class Animator : Behaviour
    {
        class Param
        {
            public AnimatorControllerParameter def;
            public float value;   // bools and triggers: 0 or 1
        }

        class LayerRun
        {
            public AnimatorControllerLayer layer;
            public AnimatorState state;
            public float time;   // normalized
            public bool enterPending;
            public float? playAt;
            public AnimatorState playState;
        }

        [SerializeField] RuntimeAnimatorController m_Controller;
        /// <summary>
        /// Unity exposes this multiplier as Animator.speed. The stub has no such property, so code
        /// cannot change the playback rate.
        /// </summary>
        [SerializeField] float m_Speed = 1f;
        [SerializeField] AnimatorUpdateMode m_UpdateMode;
        [NonSerialized] Dictionary<int, Param> values;
        [NonSerialized] List<LayerRun> runs;
        [NonSerialized] bool live, updating;

        static readonly uint[] crcTable = MakeCrcTable();
        static readonly Dictionary<int, string> hashedNames = new Dictionary<int, string>();   // for warnings only

        static uint[] MakeCrcTable()
        {
            var t = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                }
                t[i] = c;
            }
            return t;
        }

        // CRC-32 of the UTF-8 name, as Unity's animator hashes.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            hashedNames[(int)~crc] = name;
            return (int)~crc;
        }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set
            {
                m_Controller = value;
                if (live)
                {
                    Init();
                }
            }
        }

        public AnimatorUpdateMode updateMode { get { return m_UpdateMode; } set { m_UpdateMode = value; } }

        AnimatorController Controller { get { return m_Controller as AnimatorController; } }

        public AnimatorControllerParameter[] parameters
        {
            get { return Controller != null ? Controller.parameters.ToArray() : new AnimatorControllerParameter[0]; }
        }

        void OnEnable()
        {
            live = true;
            Init();
        }

        void OnDisable()
        {
            live = false;
            values = null;
            runs = null;
        }

        void Init()
        {
            values = null;
            runs = null;
            var c = Controller;
            if (c == null)
            {
                return;
            }
            values = new Dictionary<int, Param>();
            foreach (var p in c.parameters)
            {
                float v = p.type == AnimatorControllerParameterType.Float ? p.defaultFloat
                    : p.type == AnimatorControllerParameterType.Int ? p.defaultInt : (p.defaultBool ? 1 : 0);
                values[p.nameHash] = new Param { def = p, value = v };
            }
            runs = new List<LayerRun>();
            foreach (var l in c.layers)
            {
                runs.Add(new LayerRun { layer = l, state = l.defaultState, enterPending = true });
            }
        }

        Param Find(int id, AnimatorControllerParameterType type)
        {
            // With no AnimatorController assigned, or while the Animator is disabled, a set is
            // dropped and a get returns 0 without any message. Unity instead logs that the
            // Animator is not playing an AnimatorController.
            if (values == null)
            {
                return null;
            }
            Param p;
            if (!values.TryGetValue(id, out p))
            {
                string n;
                Debug.LogWarning("Parameter '" + (hashedNames.TryGetValue(id, out n) ? n : "Hash " + id) + "' does not exist.");
                return null;
            }
            if (p.def.type != type)
            {
                Debug.LogWarning("Parameter '" + p.def.name + "' is not of type " + type + ".");
                return null;
            }
            return p;
        }

        void Set(int id, AnimatorControllerParameterType type, float v)
        {
            var p = Find(id, type);
            if (p != null)
            {
                p.value = v;
            }
        }

        float Get(int id, AnimatorControllerParameterType type)
        {
            var p = Find(id, type);
            return p != null ? p.value : 0;
        }

        /// <summary>
        /// Unity also offers ResetTrigger and GetInteger, and neither exists here. A trigger set
        /// here stays at 1 until a transition that tests it is taken or the Animator is disabled.
        /// </summary>
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id) { Set(id, AnimatorControllerParameterType.Trigger, 1); }
        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { Set(id, AnimatorControllerParameterType.Bool, value ? 1 : 0); }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { return Get(id, AnimatorControllerParameterType.Bool) != 0; }
        public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
        public void SetInteger(int id, int value) { Set(id, AnimatorControllerParameterType.Int, value); }
        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public void SetFloat(int id, float value) { Set(id, AnimatorControllerParameterType.Float, value); }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { return Get(id, AnimatorControllerParameterType.Float); }
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(StringToHash(name), value, dampTime, deltaTime); }

        // Damped: moves part of the way toward the value, reaching it after about dampTime.
        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            float cur = GetFloat(id);
            float k = dampTime <= 0 ? 1 : Mathf.Clamp01(deltaTime / dampTime);
            SetFloat(id, cur + (value - cur) * k);
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        // Takes effect at the next animator update (or Update(0)); the current state is not restarted
        // unless a normalizedTime is given.
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (runs == null)
            {
                return;
            }
            for (int i = 0; i < runs.Count; i++)
            {
                // With layer -1 the loop goes on, so the state is queued on every layer that has a
                // state of that name or hash. Unity's Animator.Play with layer -1 plays only the
                // first state found with that name.
                if (layer >= 0 && i != layer)
                {
                    continue;
                }
                var s = runs[i].layer.states.Find(x => StringToHash(x.name) == stateNameHash || x.fullPathHash == stateNameHash);
                if (s == null)
                {
                    if (layer >= 0)
                    {
                        Debug.LogWarning(name + ": Animator.Play: state could not be found");
                    }
                    continue;
                }
                runs[i].playState = s;
                runs[i].playAt = float.IsNegativeInfinity(normalizedTime) ? (float?)null : normalizedTime;
            }
        }

        public void ForceStateNormalizedTime(float normalizedTime)
        {
            if (runs != null && runs.Count > 0)
            {
                runs[0].time = normalizedTime;
            }
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (runs == null || layerIndex < 0 || layerIndex >= runs.Count || runs[layerIndex].state == null)
            {
                return new AnimatorStateInfo();
            }
            return Info(runs[layerIndex]);
        }

        AnimatorStateInfo Info(LayerRun r)
        {
            var s = r.state;
            return new AnimatorStateInfo
            {
                shortHash = StringToHash(s.name), fullHash = s.fullPathHash, normTime = r.time,
                len = s.length > 0 ? s.length : 1e-6f, looping = s.loop
            };
        }

        void Update()
        {
            // AnimatePhysics is handled like Normal: the animator advances in Update by
            // Time.deltaTime. Unity instead steps it in the physics loop with the fixed time step.
            Update(m_UpdateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
        }

        public void Update(float deltaTime)
        {
            if (runs == null || updating)
            {
                return;
            }
            updating = true;
            try
            {
                for (int i = 0; i < runs.Count; i++)
                {
                    Step(runs[i], i, deltaTime);
                }
            }
            finally
            {
                updating = false;
            }
        }

        void Step(LayerRun r, int layer, float dt)
        {
            if (r.playState != null)
            {
                var s = r.playState;
                float? at = r.playAt;
                r.playState = null;
                r.playAt = null;
                if (s != r.state || r.enterPending)
                {
                    Enter(r, layer, s, at ?? 0);
                }
                else if (at.HasValue)
                {
                    r.time = at.Value;
                }
            }
            if (r.state == null)
            {
                return;
            }
            if (r.enterPending)
            {
                Enter(r, layer, r.state, r.time);
            }
            var st = r.state;
            float rate = st.speed * m_Speed;
            if (!string.IsNullOrEmpty(st.speedParameter))
            {
                Param p;
                rate *= values.TryGetValue(StringToHash(st.speedParameter), out p) ? p.value : 1;
            }
            float from = r.time;
            r.time += dt * rate / (st.length > 0 ? st.length : 1e-6f);
            FireEvents(r, from, r.time, false);
            if (r.state != st)
            {
                return;
            }
            foreach (var b in st.behaviours.ToArray())
            {
                b.OnStateUpdate(this, Info(r), layer);
            }
            if (r.state != st)
            {
                return;
            }
            AnimatorStateTransition t = null;
            foreach (var any in r.layer.anyStateTransitions)
            {
                if ((any.canTransitionToSelf || any.destinationState != st) && Ready(any, r, from))
                {
                    t = any;
                    break;
                }
            }
            if (t == null)
            {
                t = st.transitions.Find(x => Ready(x, r, from));
            }
            if (t == null)
            {
                return;
            }
            foreach (var c in t.conditions)
            {
                Param p;
                if (values.TryGetValue(StringToHash(c.parameter), out p) && p.def.type == AnimatorControllerParameterType.Trigger)
                {
                    p.value = 0;
                }
            }
            Enter(r, layer, t.destinationState, t.offset);
        }

        bool Ready(AnimatorStateTransition t, LayerRun r, float from)
        {
            if (!t.hasExitTime && t.conditions.Count == 0)
            {
                return false;
            }
            if (t.hasExitTime)
            {
                bool reached = r.state.loop
                    ? Math.Floor(from - t.exitTime) < Math.Floor(r.time - t.exitTime) || r.time == t.exitTime
                    : r.time >= t.exitTime;
                if (!reached)
                {
                    return false;
                }
            }
            foreach (var c in t.conditions)
            {
                Param p;
                if (!values.TryGetValue(StringToHash(c.parameter), out p))
                {
                    return false;
                }
                float v = p.value;
                bool ok;
                switch (c.mode)
                {
                    case AnimatorConditionMode.If: ok = v != 0; break;
                    case AnimatorConditionMode.IfNot: ok = v == 0; break;
                    case AnimatorConditionMode.Greater: ok = v > c.threshold; break;
                    case AnimatorConditionMode.Less: ok = v < c.threshold; break;
                    case AnimatorConditionMode.Equals: ok = v == c.threshold; break;
                    default: ok = v != c.threshold; break;
                }
                if (!ok)
                {
                    return false;
                }
            }
            return true;
        }

        void Enter(LayerRun r, int layer, AnimatorState s, float at)
        {
            if (r.state != null && !r.enterPending)
            {
                foreach (var b in r.state.behaviours.ToArray())
                {
                    b.OnStateExit(this, Info(r), layer);
                }
            }
            r.state = s;
            r.time = at;
            r.enterPending = false;
            foreach (var b in s.behaviours.ToArray())
            {
                b.OnStateEnter(this, Info(r), layer);
            }
            if (r.state == s)
            {
                FireEvents(r, r.time, r.time, true);
            }
        }

        // Events whose normalized time lies in (from, to], or exactly at the start when entering;
        // looping states fire them again on every cycle.
        void FireEvents(LayerRun r, float from, float to, bool entering)
        {
            var st = r.state;
            if (st.events.Count == 0 || live == false)
            {
                return;
            }
            float lo = Math.Min(from, to), hi = Math.Max(from, to);
            foreach (var e in st.events.ToArray())
            {
                if (!st.loop)
                {
                    if ((e.time > lo && e.time <= hi) || (entering && e.time == from))
                    {
                        AnimationEvent.Send(gameObject, e);
                    }
                    continue;
                }
                for (double k = Math.Floor(lo); k <= Math.Floor(hi); k++)
                {
                    double t = k + e.time;
                    if ((t > lo && t <= hi) || (entering && t == from))
                    {
                        AnimationEvent.Send(gameObject, e);
                    }
                }
                if (r.state != st)
                {
                    return;
                }
            }
        }
    }
}
