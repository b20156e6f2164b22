/*
 * Static bookkeeping, shared by all commands through extension methods, of which commands are
 * running. Ordinary commands live in runningCommands. Long-run commands are grouped by trimmed
 * handle in longRunCommands, and longRunCommandMappings is the reverse lookup used to refuse
 * duplicates and to check completions. Start and complete calls raise events, including an "all
 * complete" event when the ordinary list or a handle's list empties. The collections are emptied
 * when a scene with a path unloads, and every signal is ignored outside play mode.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Fungus;


namespace ZalnoFen
{
    public static class CommandExtensions
    {
        /// <summary>
        /// Each ordinary running command appears here at most once, since SignalCommandStarted
        /// skips duplicates.
        /// </summary>
        private static List<Command> runningCommands = new List<Command>();

        /// <summary>
        /// Lists are created on demand and stay in the dictionary after they empty.
        /// </summary>
        private static Dictionary<string, List<Command>> longRunCommands = new Dictionary<string, List<Command>>();
        /// <summary>
        /// Maps each long-run command to the handle it was started under. CommandIsRunning also
        /// reads it.
        /// </summary>
        private static Dictionary<Command, string> longRunCommandMappings = new Dictionary<Command, string>();

        /// <summary>
        /// Commands read this to force zero durations.
        /// </summary>
        public static bool PreventAnimations { get; set; }

        #region Notifications, reset on scene unload.
        public static event Action<Command> CommandStarted;
        public static event Action<Command, string> LongRunCommandStarted;

        public static event Action<Command> CommandCompleted;
        public static event Action<Command, string> LongRunCommandCompleted;
        public static event Action AllCommandsComplete;
        public static event Action<string> AllLongRunCommandsComplete;

        static CommandExtensions()
        {
            // The static constructor runs on first use of the class, so the clearing is hooked up
            // only once something has touched CommandExtensions.
            UnityEngine.SceneManagement.SceneManager.sceneUnloaded += SceneUnloaded;
        }

        private static void SceneUnloaded(UnityEngine.SceneManagement.Scene scene)
        {
            // Only unloaded scenes with a path trigger clearing. Event subscribers are not removed
            // here.
            if (!string.IsNullOrEmpty(scene.path))
            {
                Debug.LogWarning("CommandExtensions: SceneUnloaded: " + scene.path);
                runningCommands.Clear();
                longRunCommands.Clear();
                longRunCommandMappings.Clear();
            }
        }
        #endregion

        #region Running command tracking
        public static bool CommandsAreRunning
        {
            get { return runningCommands.Count > 0; }
        }

        public static bool BlockedOnWaitCommand
        {
            get
            {
                // True only when exactly one command runs and it is an IWaitCommand reporting
                // Waiting. Two running commands give false, even if both are waits.
                if (runningCommands.Count == 1)
                {
                    foreach (Command c in runningCommands)
                    {
                        IWaitCommand wc = c as IWaitCommand;
                        if (wc != null) return wc.Waiting;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Returned list is read-only.
        /// </summary>
        public static IList<Command> RunningCommands
        {
            // AsReadOnly wraps the live list, so the view reflects later starts and completions.
            get { return runningCommands.AsReadOnly(); }
        }

        public static int RunningCommandCount
        {
            get { return runningCommands.Count; }
        }


        public static bool CommandIsRunning(Command c)
        {
            // Counts both ordinary and long-run registrations.
            return runningCommands.Contains(c) || longRunCommandMappings.ContainsKey(c);
        }

        private static List<Command> EnsureLongRunCommandList(string longRunHandle)
        {
            List<Command> list = null;

            // TryGetValue leaves list null on a miss, which triggers creation. The handle must not
            // be null, because Dictionary rejects null keys.
            longRunCommands.TryGetValue(longRunHandle, out list);
            if (list == null)
            {
                list = new List<Command>();
                longRunCommands[longRunHandle] = list;
            }

            return list;
        }
        #endregion

        #region Terminate commands
        public static void TerminateCommands(string longRunHandle)
        {
            // A null or blank handle terminates nothing. Handles match after trimming, so " intro
            // " and "intro" name the same group.
            longRunHandle = longRunHandle != null ? longRunHandle.Trim() : null;
            if (string.IsNullOrEmpty(longRunHandle))
                return;

            // Looking up an unknown handle adds an empty list for it.
            List<Command> commandsToTerminate = EnsureLongRunCommandList(longRunHandle);
            
            // terminate commands in a copied list because the command itself will
            // call SignalCommandComplete, deleting itself from the running command list and 
            // breaking the iterator.
            Command[] copiedList = new Command[commandsToTerminate.Count];
            commandsToTerminate.CopyTo(copiedList);
            foreach (Command c in copiedList)
            {
                ITerminatable t = c as ITerminatable;
                // Commands whose MayTerminate is false keep running.
                if (t != null && t.MayTerminate) t.Terminate();
            }
        }

        public static void TerminateCommands()
        {
            if (runningCommands.Count == 0) return;

            Command[] copiedList = new Command[runningCommands.Count];
            runningCommands.CopyTo(copiedList);
            for (int i = 0; i < copiedList.Length; i++)
            {
                // The null entry is only logged. The 'as' cast then yields null, so the entry is
                // skipped and the loop goes on.
                if (copiedList[i] == null)
                    Debug.LogWarning("Found null command in running list?!");

                ITerminatable t = copiedList[i] as ITerminatable;
                if (t != null && t.MayTerminate) t.Terminate();
            }
        }  
        #endregion

        #region AddCommand
        public static void SignalCommandStarted(this Command c, string longRunHandle)
        {
            // Outside play mode nothing is tracked, so commands run in edit mode leave the lists
            // alone.
            if (!Application.isPlaying) return;

            longRunHandle = longRunHandle != null ? longRunHandle.Trim() : null;

            // A null or blank handle falls back to ordinary tracking.
            if (string.IsNullOrEmpty(longRunHandle))
            {
                SignalCommandStarted(c);
                return;
            }

            // A command can be registered under only one handle. A second start is logged and
            // ignored, even under a different handle.
            if (longRunCommandMappings.ContainsKey(c))
            {
                Debug.LogWarning("Trying to double-add long run command " + c.GetSummary());
                return;
            }

            EnsureLongRunCommandList(longRunHandle).Add(c);
            longRunCommandMappings[c] = longRunHandle;

            if (LongRunCommandStarted != null)
            {
                LongRunCommandStarted(c, longRunHandle);
            }
        }

        public static void SignalCommandStarted(this Command c)
        {
            if (!Application.isPlaying) return;

            if (c == null)
            {
                Debug.LogWarning("Null command tried to be added?!");
                return;
            }

            // Repeated starts of the same command are ignored and raise no event.
            if (!runningCommands.Contains(c))
            {
                runningCommands.Add(c);

                // notify start
                if (CommandStarted != null)
                {
                    CommandStarted(c);
                }
            }
        }
        #endregion
        
        #region CompleteCommand
        public static void SignalCommandComplete(this Command c, string longRunHandle)
        {
            if (!Application.isPlaying) return;

            longRunHandle = longRunHandle != null ? longRunHandle.Trim() : null;

            // A null or blank handle completes the ordinary registration instead.
            if (string.IsNullOrEmpty(longRunHandle))
            {
                SignalCommandComplete(c);
                return;
            }

            if (c == null)
            {
                Debug.LogWarning("Null command tried to be completed?!");
                return;
            }
            // Only commands started as long-run are removed. The list is looked up by the handle
            // passed here, so callers must pass the same handle they started with.
            if (longRunCommandMappings.ContainsKey(c))
            {
                List<Command> list = EnsureLongRunCommandList(longRunHandle);
                list.Remove(c);
                longRunCommandMappings.Remove(c);

                if (LongRunCommandCompleted != null)
                {
                    LongRunCommandCompleted(c, longRunHandle);
                }
                // Fires when this handle's list becomes empty, e.g. when the last of three
                // commands under "intro" completes.
                if (list.Count == 0)
				{
                    if ( AllLongRunCommandsComplete != null )
					{
                        AllLongRunCommandsComplete(longRunHandle);
					}
                }
            }
        }

        public static void SignalCommandComplete(this Command c)
        {
            if (!Application.isPlaying) return;

            if (c == null)
            {
                Debug.LogWarning("Null command tried to be completed?!");
                return;
            }

            // Remove returns false for a command that is not registered, so completing twice
            // raises the events only once.
            if (runningCommands.Remove(c))
            {
                if (CommandCompleted != null)
                {
                    CommandCompleted(c);
                }
                // AllCommandsComplete fires when the list goes from one entry to none.
                if (runningCommands.Count == 0)
                {
                    if ( AllCommandsComplete != null )
                    {
                        AllCommandsComplete();
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Indent level-based query: gets the next command at the same level before any command with less indentation is found. 
        /// Skips comments, labels, and commands in their disabled state.
        /// </summary>
        public static Command GetNextAtIndentLevel(this Command c)
        {
            // The search stops at the first shallower indent, which ends the current nesting.
            for (int i = c.CommandIndex + 1; i < c.ParentBlock.CommandList.Count; i++)
            {
                // Starts at the entry after this command and runs to the end of the block's list.
                Command subC = c.ParentBlock.CommandList[i];
                // Null entries, disabled commands, Comments and Labels are passed over without
                // ending the search.
                if (subC == null || !subC.enabled || subC.GetType() == typeof(Comment) || subC.GetType() == typeof(Label)) continue;

                // Example: from a command at indent 1 and index 3, index 4 at indent 2 is skipped
                // and index 5 at indent 1 is returned. Had index 5 been at indent 0, the result
                // would be null.
                if (subC.IndentLevel < c.IndentLevel)
                    return null;
                if (subC.IndentLevel == c.IndentLevel)
                    return subC;
            }

            // Reaching the end of the block also yields null.
            return null;
        }

        /// <summary>
        /// Allows the command to check if it is enqueued as a running block.
        /// </summary>
        public static bool IsRunning(this Command c)
        {
            // The same test as CommandIsRunning, covering both ordinary and long-run
            // registrations.
            return CommandIsRunning(c);
        }
    }
}
