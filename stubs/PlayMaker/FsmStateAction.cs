// Stand-in for PlayMaker's FsmStateAction (the base of every action), ActionHelpers, FsmTime and ComponentAction<T>.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    /// <summary>
    /// Reset runs once when the action is made (after the subclass's field initializers, as when an action is added
    /// in the editor), so values set afterwards (object initializer, fields) are the authored ones. The FSM then
    /// calls OnEnter on each entry to the state, OnUpdate each frame until Finish, and OnExit when leaving.
    /// </summary>
    public abstract class FsmStateAction
    {
        internal bool Entered;

        protected FsmStateAction()
        {
            Reset();
        }

        public Fsm Fsm { get; internal set; }
        public FsmState State { get; internal set; }
        public GameObject Owner => Fsm != null ? Fsm.GameObject : null;
        public bool Enabled { get; set; } = true;
        public bool Finished { get; set; }

        public virtual void Reset()
        {
        }

        /// <summary>Called once when the action joins its FSM; an action that needs OnFixedUpdate sets Fsm.HandleFixedUpdate here.</summary>
        public virtual void OnPreprocess()
        {
        }

        public virtual void OnEnter()
        {
        }

        public virtual void OnUpdate()
        {
        }

        public virtual void OnFixedUpdate()
        {
        }

        public virtual void OnExit()
        {
        }

        /// <summary>Stops this action's updates; when every action of the state has finished, it sends FINISHED.</summary>
        public void Finish()
        {
            Finished = true;
        }

        public void LogWarning(string text)
        {
            Debug.LogWarning(Format(text));
        }

        public void LogError(string text)
        {
            Debug.LogError(Format(text));
        }

        string Format(string text)
        {
            string fsmName = Fsm != null ? Fsm.OwnerName + " : " + Fsm.Name : "";
            string stateName = State != null ? State.Name : "";
            return fsmName + " : " + stateName + " : " + GetType().Name + " : " + text;
        }

        /// <summary>A copy for a cloned FSM: variables are swapped through the map, literals copied.</summary>
        internal FsmStateAction CloneWith(Dictionary<object, object> map)
        {
            var copy = (FsmStateAction)MemberwiseClone();
            copy.Entered = false;
            copy.Finished = false;
            for (var type = GetType(); type != typeof(FsmStateAction); type = type.BaseType)
            {
                var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                foreach (var field in type.GetFields(flags))
                {
                    field.SetValue(copy, CopyValue(field.GetValue(this), map));
                }
            }
            return copy;
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            object known;
            if (value == null)
            {
                return null;
            }
            if (map.TryGetValue(value, out known))
            {
                return known;
            }
            switch (value)
            {
                case NamedVariable variable:
                    return map[value] = variable.Clone();
                case FsmOwnerDefault owner:
                    return map[value] = new FsmOwnerDefault
                    {
                        OwnerOption = owner.OwnerOption,
                        GameObject = (FsmGameObject)CopyValue(owner.GameObject, map)
                    };
                case FsmVar fsmVar:
                    var copy = fsmVar.Copy();
                    copy.NamedVar = (NamedVariable)CopyValue(fsmVar.NamedVar, map);
                    return map[value] = copy;
                default:
                    return value;
            }
        }
    }

    public static class ActionHelpers
    {
        public static void LogWarning(string text)
        {
            Debug.LogWarning(text);
        }
    }

    public static class FsmTime
    {
        public static float RealtimeSinceStartup => Time.realtimeSinceStartup;
    }
}

namespace HutongGames.PlayMaker.Actions
{
    /// <summary>An action on a component of a target GameObject, found once per target and kept.</summary>
    public abstract class ComponentAction<T> : FsmStateAction where T : Component
    {
        protected GameObject cachedGameObject;
        protected T cachedComponent;

        protected AudioSource audio => cachedComponent as AudioSource;

        /// <summary>Finds T on go (again when go changed); false, with a warning, when go has none.</summary>
        protected bool UpdateCache(GameObject go)
        {
            if (go == null)
            {
                return false;
            }
            if (cachedComponent == null || cachedGameObject != go)
            {
                cachedGameObject = go;
                cachedComponent = go.GetComponent<T>();
                if (cachedComponent == null)
                {
                    LogWarning("Missing component: " + typeof(T).FullName + " on: " + go.name);
                }
            }
            return cachedComponent != null;
        }
    }
}
