/*
 * Base for commands that run a terminable yield instruction in a coroutine, either holding the
 * flowchart until it ends or letting the flowchart go on. Run skips the coroutine when the
 * instruction has nothing to wait for. Otherwise it signals a start under the long-run handle,
 * starts Waiter, and continues at once unless it must wait, in which case Waiter continues after
 * the instruction ends. A background command uses tweenName as its handle, and with a non-empty
 * handle it never blocks.
 */
using Fungus;
using ZalnoFen.StateMachine;
using System.Collections;
using UnityEngine;

namespace ZalnoFen {
    public abstract class TerminableYieldCommand : DiscreteCommand, IPreviewable
    {
        [Tooltip("If true, will not be blocked by sentinels (like Say commands)")]
        [SerializeField]
        public bool runInBackground = false;
        [Tooltip("Wait until the yield instruction has finished before executing the next command")]
        public bool waitUntilFinished;
        [Tooltip("If running in the background, what handles will terminate this tween? THIS MUST HAVE A VALUE.")]
        [SerializeField]
        public string tweenName;

        private TerminableYieldInstruction yielder = null;

        /// <summary>
        /// Guarded by MayTerminate, which is false once yielder is null, so a second call does
        /// nothing.
        /// </summary>
        public override void Terminate()
        {
            if (this.MayTerminate) {
                yielder.Terminate();
                yielder = null;
            }
        }

        public override Color GetButtonColor() {
            return new Color32(242, 209, 176, 255);
        }

        protected void Run(TerminableYieldInstruction yielder)
        {
            // An instruction that is already done just moves the flowchart on, and does so only in
            // play mode.
            if (!yielder.keepWaiting) {
                if (Application.isPlaying) {
                    Continue();
                }
                return;
            }

            this.SignalCommandStarted(LongRunHandle);
            StartCoroutine(Waiter(yielder));

            if (!WaitUntilFinished && Application.isPlaying) {
                Continue();
            }
        }


        /// <summary>
        /// Stores the instruction so Terminate can reach it while it runs.
        /// </summary>
        private IEnumerator Waiter(TerminableYieldInstruction yielder) {
            this.yielder = yielder;
            yield return yielder;
            this.SignalCommandComplete(LongRunHandle);

            // Only the blocking case continues here; otherwise Run has already continued.
            if (WaitUntilFinished && Application.isPlaying) {
                Continue();
            }
        }

        public override bool MayTerminate {
            get {
                if (yielder == null) return false;

                // Needs the instruction's own permission, plus either a background handle or the
                // early-terminate flag.
                return yielder.MayTerminate &&
                       (!string.IsNullOrEmpty(LongRunHandle) ||
                        this.allowEarlyTerminate);
            }
        }

        public virtual bool AnimatedPreviewRunning => false;
        public virtual bool CanPreview => false;
        public virtual void Preview(bool animate) {}

        /// <summary>
        /// A background command with a handle never blocks, e.g. runInBackground with tweenName set
        /// gives false even if waitUntilFinished is true. An empty tweenName counts as no handle.
        /// </summary>
        protected virtual bool WaitUntilFinished =>
            string.IsNullOrEmpty(LongRunHandle) && waitUntilFinished;

        /// <summary>
        /// Null in the foreground, so completion is signalled without a handle.
        /// </summary>
        protected virtual string LongRunHandle => runInBackground ?
                                                  tweenName :
                                                  null;
    }
}
