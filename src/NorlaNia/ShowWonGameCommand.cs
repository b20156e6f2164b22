/*
 * Fungus command that shows the won-game screen through the postcard singleton, passing the
 * flowchart and the next block's name for its callback. It warns when no next block is set, then
 * continues at once.
 */
using Fungus;
using ZalnoFen;
using ZalnoFen.Types;
using UnityEngine;

namespace NorlaNia {
	[CommandInfo("_NorlaNia",
				 "Show Won Game Screen",
				 "Reveal 'You Win' screen")]
	[AddComponentMenu("")]
	[ExecuteInEditMode]
	public class ShowWonGameCommand : Command {
		[Tooltip("Block to execute when they player hits 'next'")]
		[SerializeField]
		protected Block nextBlock;
		
		public override void OnEnter()
		{
			// postcard behaviour is required
			if (!PostcardBehaviour.Instance)
			{
				Debug.LogError("No postcard behaviour found!");
				Continue();
				return;
			}
			
			if (!nextBlock) {
				Debug.LogWarning("No next block provided; beware!");
			}
			
			PostcardBehaviour.Instance.WonWithFungusCallback(
				GetFlowchart(), 
				nextBlock?.BlockName);
			Continue();
		}
	}
}
