/*
 * Base for commands that can be cut short: MayTerminate reports allowEarlyTerminate, which
 * CommandExtensions checks before calling Terminate.
 */
using Fungus;
using UnityEngine;

namespace ZalnoFen
{
    public abstract class DiscreteCommand : ZalnoFenCommand, ITerminatable
    {
        [Tooltip("Can this command be terminated early by a click?")]
        public bool allowEarlyTerminate = true;

        public override void OnEnter()
        {
            base.OnEnter();
        }

        #region Termination
        /// <summary>
        /// By default termination does nothing.
        /// </summary>
        public virtual void Terminate()
		{
            
		}

        public virtual bool MayTerminate
		{
            get { return allowEarlyTerminate; }
		}
		#endregion
    }
}
