/*
 * Writes to a boolean in a chosen FSM every frame, true only when no environment action is running
 * and the map is lowered. Awake disables the component when no FSM has the configured name.
 */
using System.Linq;
using UnityEngine;

namespace NorlaNia
{
    public class ParkMapWatcher : EnvironmentAction
    {
        [SerializeField]
        private string fsmName;

        [SerializeField]
        private string booleanVarName;


        private PlayMakerFSM fsm;

        private bool active;

        protected void Awake()
        {
            // Matches FsmName exactly among this object's FSMs and takes the first match.
            fsm = GetComponents<PlayMakerFSM>().FirstOrDefault(fsm => fsm.FsmName == fsmName);
			if (!fsm)
			{
				Debug.LogError("No FSM attached to ParkMapWatcher");
				enabled = false;
				return;
			}
        }

        protected void Update()
        {
            active = !SomethingIsRunning;
            // A missing variable is silently ignored by TrySetBoolValue.
            fsm.TrySetBoolValue(booleanVarName, active);
        }

        protected override bool SomethingIsRunning { get => base.SomethingIsRunning || MapRaised; }
    }
}
