/*
 * Fungus command that changes scene through the game scene singleton when one exists, or directly
 * through the state machine otherwise. It then stops the parent block or continues, according to
 * terminateBlock.
 */
using Fungus;
using ZalnoFen;
using ZalnoFen.Types;
using UnityEngine;
using UnityEngine.AI;

namespace NorlaNia {
	[CommandInfo("_NorlaNia",
				 "Change Scene: Soft",
				 "Change what scene you're in, bypassing the trolly scene.")]
	[AddComponentMenu("")]
	[ExecuteInEditMode]
	public class SoftSceneChangeCommand : ZalnoFenCommand {
		[SerializeField]
		private string targetSceneName;

		[SerializeField]
		private bool terminateBlock = true;

		public override void OnEnter()
		{
			if (string.IsNullOrEmpty(targetSceneName))
			{
				Debug.LogWarning("Refusing to honor empty scene transition in " + ParentBlock.name);
				// Returns without calling Continue or StopParentBlock, so execution stays on this
				// command.
				return;
			}

			if (NorlaNiaGameScene.Instance) {
				NorlaNiaGameScene.Instance.DoSoftSceneChange(targetSceneName);
			} else {
				Debug.LogWarning("Not in a game scene? Going right to global state machine... ");
				NorlaNiaStateMachine.Instance.TransitionToScene(targetSceneName);
			}

			if (terminateBlock)
			{
				StopParentBlock();
			}
			else
			{
				Continue();
			}
			
		}
	}
}
