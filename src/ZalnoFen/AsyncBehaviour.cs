/*
 * Base for components that run one cancellable asynchronous command at a time and can save and
 * restore a snapshot of their state. Subclasses pass each new command to Register, which by
 * default terminates the previous command first. TerminateRunningCommand and Running report
 * whether a command is still waiting. Initialization runs once, lazily, through
 * InitializeIfNeeded, either from Awake or earlier from a subclass accessor. LoadStash runs it
 * again after stopping the running command, then applies the subclass's saved state.
 */
using UnityEngine;

namespace ZalnoFen
{
    public class AsyncBehaviour : MonoBehaviour, IStashable
    {
        public virtual bool HasStash { get { return stash != null; } }

        public virtual void ClearStash() { stash = null; }
        public virtual void SaveStash() { return; }
        protected virtual void DoLoadStash() { return; }
        public virtual string GetStashDescription() { if (stash == null) return string.Empty; return stash.ToString(); }
        public virtual void LoadStash()
        {
            if (stash != null)
            {
                // Stops any running tween and re-initializes before the stash is applied, so a
                // tween still in flight cannot overwrite the restored value.
                ResetAsyncBehaviour();
                DoLoadStash();
            }
        }

        public virtual void ResetAsyncBehaviour()
        {
            TerminateRunningCommand();
            Initialize();
        }

        protected virtual void InitializeIfNeeded()
        {
            if (!initialized)
            {
                // The flag is set before Initialize runs, so subclass accessors that call
                // InitializeIfNeeded from inside Initialize do not recurse.
                initialized = true;
                Initialize();
            }
        }

        private TerminableYieldInstruction runningCommand;

        protected bool initialized;
        protected object stash;

        protected virtual void Initialize() { return; }

        protected virtual void Awake()
        {
            InitializeIfNeeded();
        }

        protected virtual void OnEnable() { return; }
        protected virtual void OnDisable() { return; }

        protected TerminableYieldInstruction Register(TerminableYieldInstruction command, bool terminatePrevious = true)
        {
            if (terminatePrevious)
                TerminateRunningCommand();

            runningCommand = command;

            return command;
        }

        public bool TerminateRunningCommand()
        {
            if (runningCommand != null)
            {
                // A command with MayTerminate false is left running and stays registered, and the
                // method then returns false.
                if (runningCommand.keepWaiting && runningCommand.MayTerminate)
                    runningCommand.Terminate();

                if (!runningCommand.keepWaiting)
                    runningCommand = null;
            }

            // Returns true when nothing is registered or the registered command has finished.
            return runningCommand == null || !runningCommand.keepWaiting;
        }

        public bool Running { get { return runningCommand != null && runningCommand.keepWaiting; } }
    }
}
