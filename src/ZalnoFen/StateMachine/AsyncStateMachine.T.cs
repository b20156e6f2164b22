/*
 * Runs each transition as two coroutines on the machine, the old state's Exit and the new state's
 * Enter, and counts both in running. Transitions get increasing ids, and the entered and exited
 * marks let a waiter see when the transition it saw start has finished each side. Requests made
 * mid-transition queue and replay one at a time from Finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ZalnoFen.StateMachine
{
    /// <summary>
    /// Moves between async states: the old state's Exit and the new state's Enter run at the same
    /// time, on the machine. A request made while a transition runs waits for it, unless forced.
    /// </summary>
    public class AsyncStateMachine<T> : MonoBehaviour where T : class, IAsyncState
    {
        /// <summary>
        /// Held requests with their listeners, served first in, first out.
        /// </summary>
        private readonly Queue<KeyValuePair<T, Action>> pending = new Queue<KeyValuePair<T, Action>>();
        private int lastStarted;
        private int lastEntered;
        private int lastExited;
        /// <summary>
        /// Coroutines still running; each transition adds two, each finished coroutine takes one.
        /// </summary>
        private int running;
        private float enteredTime;

        public T State { get; private set; }

        public bool IsTransitioning
        {
            get { return running > 0; }
        }

        public float TimeInState
        {
            get { return Time.time - enteredTime; }
        }

        protected virtual void Awake()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void Update()
        {
        }

        public void TransitionToState(T state, bool force = false, Action completeListener = null)
        {
            if (!force)
            {
                if (IsTransitioning)
                {
                    pending.Enqueue(new KeyValuePair<T, Action>(state, completeListener));
                    return;
                }
                // Asking for the current state does nothing, and its listener is not called.
                if (ReferenceEquals(state, State))
                {
                    return;
                }
            }
            var previous = State;
            State = state;
            int id = ++lastStarted;
            // Counted before starting: with a null previous state RunExit ends at once, and
            // running drops to 1, not 0.
            running += 2;
            StartCoroutine(RunExit(previous, state, id));
            StartCoroutine(RunEnter(state, previous, id, completeListener));
        }

        public IEnumerator WaitForNewStateEnter()
        {
            // Captured now, so the wait ends when that transition, or a later one, has entered.
            int id = lastStarted;
            while (lastEntered < id)
            {
                yield return null;
            }
        }

        public IEnumerator WaitForLastStateExit()
        {
            int id = lastStarted;
            while (lastExited < id)
            {
                yield return null;
            }
        }

        private IEnumerator RunExit(T previous, T next, int id)
        {
            if (previous != null)
            {
                yield return previous.Exit(next);
            }
            // Max keeps the mark from moving back if an older transition finishes after a forced
            // newer one.
            lastExited = Math.Max(lastExited, id);
            Finish();
        }

        private IEnumerator RunEnter(T state, T previous, int id, Action completeListener)
        {
            if (state != null)
            {
                yield return state.Enter(previous);
            }
            lastEntered = Math.Max(lastEntered, id);
            enteredTime = Time.time;
            if (completeListener != null)
            {
                completeListener();
            }
            Finish();
        }

        private void Finish()
        {
            running--;
            // When forced transitions overlap, the queue waits until all their coroutines are
            // done.
            if (running == 0 && pending.Count > 0)
            {
                var next = pending.Dequeue();
                TransitionToState(next.Key, false, next.Value);
            }
        }
    }
}
