// Stand-in for PlayMaker's Fsm, FsmState, FsmEvent and FsmOwnerDefault: a state machine built in code and run for real.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public class FsmEvent
    {
        public FsmEvent(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString() => Name;
    }

    public enum OwnerDefaultOption
    {
        UseOwner,
        SpecifyGameObject
    }

    /// <summary>The FSM's own GameObject, or a given one.</summary>
    public class FsmOwnerDefault
    {
        public OwnerDefaultOption OwnerOption { get; set; }
        public FsmGameObject GameObject { get; set; }
    }

    public class FsmState
    {
        internal readonly Dictionary<string, string> transitions = new Dictionary<string, string>();

        internal FsmState(Fsm fsm, string name, FsmStateAction[] actions)
        {
            Fsm = fsm;
            Name = name;
            Actions = actions;
        }

        public Fsm Fsm { get; }
        public string Name { get; }
        public FsmStateAction[] Actions { get; }

        /// <summary>All actions have finished (FINISHED has been sent).</summary>
        public bool Finished { get; internal set; }
    }

    /// <summary>
    /// States hold actions; events move the FSM along transitions (the active state's, then the global ones).
    /// Entering a state calls each action's OnEnter in order; while the state is active its unfinished actions get
    /// OnUpdate every frame (OnFixedUpdate only when HandleFixedUpdate is set); when all have finished the state sends
    /// FINISHED. An event sent while an action runs ends that pass and is taken once the action returns.
    /// Build it in code: <c>AddState</c>, <c>AddTransition</c>, <c>AddGlobalTransition</c>, <c>StartState</c>.
    /// Serializable as PlayMaker's is, so Instantiate hands the copy's PlayMakerFSM this Fsm to clone.
    /// </summary>
    [Serializable]
    public class Fsm
    {
        public const string FinishedEvent = "FINISHED";
        const int MaxLoops = 1000;

        readonly List<FsmState> states = new List<FsmState>();
        readonly Dictionary<string, string> globalTransitions = new Dictionary<string, string>();
        FsmState pending;
        bool processing;

        internal Fsm(MonoBehaviour owner)
        {
            Owner = owner;
        }

        public MonoBehaviour Owner { get; }
        public GameObject GameObject => Owner != null ? Owner.gameObject : null;
        public string OwnerName => GameObject != null ? GameObject.name : "";
        public string Name { get; set; } = "FSM";
        public FsmVariables Variables { get; } = new FsmVariables();

        /// <summary>The state entered on start; the first state added unless set.</summary>
        public string StartState { get; set; }

        public FsmState ActiveState { get; private set; }
        public string ActiveStateName => ActiveState != null ? ActiveState.Name : "";
        public bool Started { get; private set; }

        /// <summary>Actions get OnFixedUpdate only when this is set, as in PlayMaker.</summary>
        public bool HandleFixedUpdate { get; set; }

        /// <summary>Disabling the component stops the FSM and enabling it again restarts it (PlayMaker's default).</summary>
        public bool RestartOnEnable { get; set; } = true;

        public FsmState AddState(string name, params FsmStateAction[] actions)
        {
            var state = new FsmState(this, name, actions ?? new FsmStateAction[0]);
            foreach (var action in state.Actions)
            {
                action.Fsm = this;
                action.State = state;
                action.OnPreprocess();
            }
            states.Add(state);
            if (StartState == null)
            {
                StartState = name;
            }
            return state;
        }

        public void AddTransition(string fromState, string eventName, string toState)
        {
            var state = GetState(fromState) ?? throw new ArgumentException("No state named " + fromState);
            state.transitions[eventName] = toState;
        }

        public void AddGlobalTransition(string eventName, string toState)
        {
            globalTransitions[eventName] = toState;
        }

        public FsmState GetState(string name) => states.Find(s => s.Name == name);

        /// <summary>(Re)starts at StartState. PlayMakerFSM calls it on Start; a builder may call it earlier.</summary>
        public void Start()
        {
            Stop();
            Started = true;
            var start = StartState != null ? GetState(StartState) : null;
            if (start != null)
            {
                Run(start);
            }
        }

        /// <summary>Leaves the active state (OnExit) and stops until started again.</summary>
        public void Stop()
        {
            var state = ActiveState;
            ActiveState = null;
            Started = false;
            pending = null;
            if (state != null)
            {
                Exit(state);
            }
        }

        /// <summary>Sends the event to this FSM; null is ignored.</summary>
        public void Event(FsmEvent fsmEvent)
        {
            if (fsmEvent != null)
            {
                SendEvent(fsmEvent.Name);
            }
        }

        public void SendEvent(string eventName)
        {
            var target = Target(eventName);
            if (target == null)
            {
                return;
            }
            if (processing)
            {
                // The first event sent during an action wins.
                if (pending == null)
                {
                    pending = target;
                }
            }
            else
            {
                Run(target);
            }
        }

        public GameObject GetOwnerDefaultTarget(FsmOwnerDefault ownerDefault)
        {
            if (ownerDefault == null)
            {
                return null;
            }
            if (ownerDefault.OwnerOption == OwnerDefaultOption.UseOwner)
            {
                return GameObject;
            }
            return ownerDefault.GameObject != null ? ownerDefault.GameObject.Value : null;
        }

        internal void Update(bool fixedStep)
        {
            var state = ActiveState;
            if (state == null || state.Finished || processing)
            {
                return;
            }
            FsmState next;
            processing = true;
            try
            {
                next = fixedStep
                    ? Pass(state, a => a.OnFixedUpdate(), false)
                    : Pass(state, a => a.OnUpdate(), false);
            }
            finally
            {
                processing = false;
            }
            if (next != null)
            {
                Run(next);
            }
        }

        FsmState Target(string eventName)
        {
            if (!Started || ActiveState == null || string.IsNullOrEmpty(eventName))
            {
                return null;
            }
            string name;
            if (!ActiveState.transitions.TryGetValue(eventName, out name)
                && !globalTransitions.TryGetValue(eventName, out name))
            {
                return null;
            }
            var state = GetState(name);
            if (state == null)
            {
                Debug.LogError(Name + ": no state named " + name + " for event " + eventName);
            }
            return state;
        }

        void Run(FsmState next)
        {
            for (int loops = 0; next != null && Started; loops++)
            {
                if (loops == MaxLoops)
                {
                    Debug.LogError(Name + ": more than " + MaxLoops + " transitions at once; stopped at " + next.Name);
                    return;
                }
                processing = true;
                try
                {
                    if (ActiveState != null)
                    {
                        Exit(ActiveState);
                    }
                    pending = null;
                    ActiveState = next;
                    next.Finished = false;
                    foreach (var action in next.Actions)
                    {
                        action.Finished = false;
                    }
                    next = Pass(next, a =>
                    {
                        a.Entered = true;
                        a.OnEnter();
                    }, true);
                }
                finally
                {
                    processing = false;
                }
            }
        }

        /// <summary>Calls the actions in order; returns the state to move to (an event sent, or FINISHED), or null.</summary>
        FsmState Pass(FsmState state, Action<FsmStateAction> call, bool entering)
        {
            foreach (var action in state.Actions)
            {
                if (!action.Enabled || (!entering && (!action.Entered || action.Finished)))
                {
                    continue;
                }
                call(action);
                if (pending != null || ActiveState != state)
                {
                    var next = pending;
                    pending = null;
                    return next;
                }
            }
            if (state.Actions.All(a => a.Finished || !a.Enabled))
            {
                state.Finished = true;
                return Target(FinishedEvent);
            }
            return null;
        }

        void Exit(FsmState state)
        {
            foreach (var action in state.Actions)
            {
                if (action.Entered)
                {
                    action.Entered = false;
                    action.OnExit();
                }
            }
        }

        /// <summary>
        /// A copy for an instantiated PlayMakerFSM: its own variables and actions, the actions' fields pointing at
        /// the copy's variables.
        /// </summary>
        internal Fsm CloneFor(MonoBehaviour owner)
        {
            var copy = new Fsm(owner)
            {
                Name = Name,
                StartState = StartState,
                HandleFixedUpdate = HandleFixedUpdate,
                RestartOnEnable = RestartOnEnable
            };
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            foreach (var variable in Variables.All)
            {
                map[variable] = copy.Variables.Add(variable.Clone());
            }
            foreach (var state in states)
            {
                var copyState = copy.AddState(state.Name, state.Actions.Select(a => a.CloneWith(map)).ToArray());
                foreach (var transition in state.transitions)
                {
                    copyState.transitions[transition.Key] = transition.Value;
                }
            }
            foreach (var transition in globalTransitions)
            {
                copy.globalTransitions[transition.Key] = transition.Value;
            }
            return copy;
        }
    }
}
