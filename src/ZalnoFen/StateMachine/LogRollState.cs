using ZalnoFen.StateMachine;
using UnityEngine;
using UnityEngine.UI;

namespace ZalnoFen.StateMachine
{
    public class LogRollState : AsyncStateBehaviour, ILogRollState
    {
        /// <summary>
        /// Holds the most recently awakened instance, so a second instance replaces the first one.
        /// </summary>
        public static ILogRollState Instance { get; set; }

        protected override void Awake()
        {
            Instance = this;
            base.Awake();
        }

        protected virtual void OnDestroy()
        {
            // Only clears the reference if it still points to this object, so destroying an older
            // instance doesn't null out a newer one.
            if (ReferenceEquals(Instance, this))
            {
                Instance = null;
            }
        }

        public virtual void AppendToLog(string characterName, string content)
        {
        }

        public virtual void ReplaceLastLine(string characterName, string content)
        {
        }

        public virtual void Clear()
        {
        }
    }

    /// <summary>
    /// Some state objects, such as "QueuedLogRoll" have no user-facing lifetime, 
    /// but they do have UI that can be used for announcement, so they have to present
    /// user control mechanisms, so they're not async
    /// </summary>
    public class BaseState : IState
    {
        public virtual void Enter(IState previousState)
        {
        }

        public virtual void Exit(IState newState)
        {
        }
    }
}
