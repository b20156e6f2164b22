/*
 * Keeps a shared count in a PlayMaker FSM: each instance adds one on Start and removes one on
 * destroy, updating a done flag from the new count.
 */
using UnityEngine;

public class FlexyTrackDestroyedBallistic : MonoBehaviour
{
	[SerializeField] private GameObject gameFSM;
	private PlayMakerFSM fsm;
	/// <summary>
	/// Looks up the FSM on first use and caches it.
	/// </summary>
	private PlayMakerFSM FSM
	{
		get
		{
			if(!fsm)
			{
				return fsm = gameFSM.GetComponent<PlayMakerFSM>();
			}
			return fsm;
		}
	}

	void Start()
	{
		int newNum = FSM.FsmVariables.GetFsmInt("numBalistics").Value + 1;
		FSM.FsmVariables.GetFsmInt("numBalistics").Value = newNum;
		// The flag is true only when the count is zero or below, so a count going from 0 to 1 sets
		// it false.
		FSM.FsmVariables.GetFsmBool("ballisticsDone").Value = (newNum <= 0);
	}

	private void OnDestroy()
	{
		if(!FSM)
		{
			return;
		}
		int newNum = FSM.FsmVariables.GetFsmInt("numBalistics").Value - 1;
		FSM.FsmVariables.GetFsmInt("numBalistics").Value = newNum;
		FSM.FsmVariables.GetFsmBool("ballisticsDone").Value = (newNum <= 0);
	}
}
