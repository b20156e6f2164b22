// Stand-in for Unity's coroutines and yield instructions (Coroutine, WaitForSeconds, CustomYieldInstruction ...).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        enum Wait { Frame, Seconds, EndOfFrame, Fixed, Routine, Operation }

        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal string methodName;
        internal bool done;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        readonly List<Coroutine> waiters = new List<Coroutine>();
        Wait wait;
        int phase;
        float until;
        Coroutine waitRoutine;
        AsyncOperation waitOp;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
        }

        internal void Stop()
        {
            done = true;
            owner.coroutines.Remove(this);
        }

        internal bool ReadyInUpdate()
        {
            switch (wait)
            {
                case Wait.Frame: return Engine.updatePhase > phase;
                case Wait.Seconds: return Engine.updatePhase > phase && Time.time >= until;
                case Wait.Routine: return waitRoutine.done;
                case Wait.Operation: return waitOp.isDone;
                default: return false;
            }
        }

        internal bool ReadyAtEndOfFrame()
        {
            return wait == Wait.EndOfFrame && Engine.endOfFramePhase > phase;
        }

        internal bool ReadyAfterFixed()
        {
            return wait == Wait.Fixed && Engine.fixedPhase > phase;
        }

        // Runs the routine until its next real wait (nested enumerators run inline as sub-coroutines).
        internal void Advance()
        {
            while (!done)
            {
                if (stack.Count == 0)
                {
                    Stop();
                    // A coroutine waiting on this one goes on at once, as in Unity.
                    foreach (Coroutine w in waiters)
                    {
                        if (!w.done && w.wait == Wait.Routine && w.waitRoutine == this)
                        {
                            w.Advance();
                        }
                    }
                    waiters.Clear();
                    return;
                }
                IEnumerator top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, owner);
                    Stop();
                    return;
                }
                if (done)
                {
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                if (y is Coroutine co)
                {
                    if (co.done)
                    {
                        continue;
                    }
                    wait = Wait.Routine;
                    waitRoutine = co;
                    co.waiters.Add(this);
                    return;
                }
                if (y is AsyncOperation op)
                {
                    if (op.isDone)
                    {
                        continue;
                    }
                    wait = Wait.Operation;
                    waitOp = op;
                    return;
                }
                if (y is WaitForSeconds ws)
                {
                    wait = Wait.Seconds;
                    until = Time.time + ws.seconds;
                    phase = Engine.updatePhase;
                    return;
                }
                if (y is WaitForEndOfFrame)
                {
                    wait = Wait.EndOfFrame;
                    phase = Engine.endOfFramePhase;
                    return;
                }
                if (y is WaitForFixedUpdate)
                {
                    wait = Wait.Fixed;
                    phase = Engine.fixedPhase;
                    return;
                }
                wait = Wait.Frame;
                phase = Engine.updatePhase;
                return;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1f;

        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public override bool keepWaiting
        {
            get
            {
                if (until < 0f)
                {
                    until = Time.realtimeSinceStartup + waitTime;
                }
                if (Time.realtimeSinceStartup < until)
                {
                    return true;
                }
                until = -1f;
                return false;
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        internal bool loaded;
        bool allow = true;
        /// <summary>
        /// No member of this stub adds a handler here, so Complete never calls one, while Unity's
        /// AsyncOperation offers the public completed event for this.
        /// </summary>
        Action<AsyncOperation> completedHandlers;

        public bool isDone { get { return done; } }
        public float progress { get; internal set; }
        public int priority { get; set; }

        public bool allowSceneActivation
        {
            get { return allow; }
            set { allow = value; }
        }

        internal void Complete()
        {
            done = true;
            progress = 1f;
            Action<AsyncOperation> h = completedHandlers;
            completedHandlers = null;
            h?.Invoke(this);
        }
    }
}
