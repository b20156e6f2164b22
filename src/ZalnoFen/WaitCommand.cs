/*
 * Tracks per-command waiting and terminated marks in two static sets and provides the coroutine
 * that finishes waiting commands. WaitForComplete marks the command as waiting, yields until at
 * most one command is counted as running, and, if a click is required, then waits until something
 * marks the command terminated. It then clears both marks, signals completion and continues the
 * flowchart. WaitCommand runs this coroutine as a flowchart step, so its block holds until other
 * running commands end and, by default, a click arrives.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Fungus;
using ZalnoFen.StateMachine.VN;

namespace ZalnoFen
{
    public static class WaitCommandExtensions {
        // NOTE THIS CANNOT BE PERSISTED.
        private static HashSet<Command> extensionTerminators = new HashSet<Command>();

        /// <summary>
        /// Plain set membership, so a command is marked at most once and marking it twice changes
        /// nothing.
        /// </summary>
        public static bool IsTerminated(this Command c) =>
            extensionTerminators.Contains(c);
        
        public static bool ClearTerminated(this Command c) =>
            extensionTerminators.Remove(c);

        /// <summary>
        /// Returns false if the command was already marked.
        /// </summary>
        public static bool MarkTerminated(this Command c) =>
            extensionTerminators.Add(c);

        
        
        // NOTE THIS CANNOT BE PERSISTED.
        private static HashSet<Command> extensionWaiters = new HashSet<Command>();

        public static bool IsWaiting(this Command c) =>
            extensionWaiters.Contains(c);
        
        public static bool ClearWaiting(this Command c) =>
            extensionWaiters.Remove(c);

        public static bool MarkWaiting(this Command c) =>
            extensionWaiters.Add(c);

        public static IEnumerator WaitForComplete(this Command c, bool waitForClick) {
            MarkWaiting(c);

            // Checks once per frame until at most one command is counted as running.
            while (CommandExtensions.RunningCommandCount > 1) {
                yield return null;
            }

            // Drops any mark made while other commands were still running, so only a termination
            // after this point ends the click wait.
            ClearTerminated(c);

            if (waitForClick) {
                while (!IsTerminated(c)) {
                    yield return null;
                }
            }

            // Both marks are cleared before completion, so a later run starts with no leftover
            // state.
            ClearWaiting(c);
            ClearTerminated(c);

            c.SignalCommandComplete();
            c.Continue();
        }
    }

    [CommandInfo("_ZalnoFen", 
                 "Wait", 
                 "Wait for other running commands to complete.")]
    [AddComponentMenu("")]
    [ExecuteInEditMode]
    public class WaitCommand : DiscreteCommand, IWaitCommand, ITerminatable
    {
        [Tooltip("Wait for player to click before continuing.")]
        public bool waitForClick = true;

        public bool Waiting => this.IsWaiting();
        public bool Terminated => this.IsTerminated();

        public override void OnEnter() {
            this.ClearWaiting();
            this.ClearTerminated();

            base.OnEnter();
            this.SignalCommandStarted();
            StartCoroutine(WaitForComplete());
        }

        public override void OnReset() {
            this.ClearWaiting();
            this.ClearTerminated();

            base.OnReset();
        }
        
        /// <summary>
        /// The mark is set before the base terminate runs, and the coroutine sees it on its next
        /// frame check.
        /// </summary>
        public override void Terminate() {
            this.MarkTerminated();
            base.Terminate();
        }

        public override string GetSummary() {
            string prefix = "> ";
            return prefix + "Wait for complete";
        }

        protected IEnumerator WaitForComplete() {
            return this.WaitForComplete(waitForClick);
        }

        public override bool IsPropertyVisible(string propertyName) {
            // Hide easy removal
            if (propertyName == nameof(allowEarlyTerminate)) {
                return false;
            }

            return base.IsPropertyVisible(propertyName);
        }

        public override bool MayTerminate => true;

    }
}
