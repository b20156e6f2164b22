using System.Collections;
using UnityEngine;

namespace ZalnoFen.StateMachine
{
    /// <summary>
    /// A screen of the state machine. Enter shows it and turns input on, Exit turns input off and
    /// hides it; the machine runs both on itself, since the state may be inactive.
    /// </summary>
    public class AsyncStateBehaviour : MonoBehaviour, IAsyncState
    {
        private CanvasGroup rootCanvasGroup;

        protected CanvasGroup RootCanvasGroup
        {
            get
            {
                if (rootCanvasGroup == null)
                {
                    rootCanvasGroup = GetComponent<CanvasGroup>();
                }
                return rootCanvasGroup;
            }
        }

        /// <summary>
        /// Any key or button pressed this frame.
        /// </summary>
        protected bool InputDown
        {
            get { return Input.anyKeyDown; }
        }

        protected virtual void Awake()
        {
            DisableInteraction();
        }

        public virtual IEnumerator Enter(IAsyncState previousState)
        {
            gameObject.SetActive(true);
            EnableInteraction();
            yield break;
        }

        public virtual IEnumerator Exit(IAsyncState nextState)
        {
            DisableInteraction();
            gameObject.SetActive(false);
            yield break;
        }

        public virtual void Update()
        {
        }

        protected void EnableInteraction()
        {
            if (RootCanvasGroup != null)
            {
                RootCanvasGroup.interactable = true;
            }
        }

        protected void DisableInteraction()
        {
            if (RootCanvasGroup != null)
            {
                RootCanvasGroup.interactable = false;
            }
        }
    }
}
