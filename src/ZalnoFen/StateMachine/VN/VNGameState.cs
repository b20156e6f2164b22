/*
 * A gameplay state. On Enter, it enables interaction, tells the current GameScene to run and
 * clears SaveName. Other code switches the VN state machine into its registered game state through
 * TransitionInto.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ZalnoFen.StateMachine.VN
{
	public class VNGameState : AsyncStateBehaviour, IVNGameState
	{
		public string SaveName { get; set; }
		public bool UseSave { get; set; }
		public bool IsActivating { get; private set; }

		protected override void Awake()
		{
		}
		public override IEnumerator Enter(IAsyncState lastState)
		{
			ActivateGameScene();
			yield break;
		}
		public virtual void TransitionInto()
		{
			VNStateMachine.Instance.TransitionToState(VNStateMachine.Instance.GameState);
		}
		public virtual bool ActivateGameScene()
		{
			EnableInteraction();
			GameScene.Instance.Run();
			SaveName = string.Empty;
			return false;
		}
		// OVERRIDES

		protected virtual bool ShouldActivateOnEnter()
		{
			return true;
		}
	}
}
