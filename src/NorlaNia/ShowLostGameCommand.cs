/*
 * Fungus command that shows the lost-game screen through the postcard singleton. It passes the
 * flowchart and the pass block's name for the callback, then continues at once.
 */
using Fungus;
using ZalnoFen;
using ZalnoFen.Types;
using UnityEngine;

namespace NorlaNia {
	[CommandInfo("_NorlaNia",
				 "Show Lost Game Screen",
				 "Reveal 'You Lose' screen")]
	[AddComponentMenu("")]
	[ExecuteInEditMode]
	public class ShowLostGameCommand : Command {
		[Tooltip("Block to execute when they player hits 'retry'")]
		[SerializeField]
		[HideInInspector]
		protected Block retryBlock;
		
		[Tooltip("Block to execute when they player hits 'pass'")]
		[SerializeField]
		protected Block passBlock;
		
		public override void OnEnter()
		{
			// postcard behaviour is required
			if (!PostcardBehaviour.Instance)
			{
				Debug.LogError("No postcard behaviour found!");
				Continue();
				return;
			}
			
			// we don't want retry anymore lol
			if (!retryBlock || !passBlock) {
				Debug.LogWarning("No pass or retry block provided; beware!");
			}
			
			PostcardBehaviour.Instance.LostWithFungusCallback(GetFlowchart(), 
			                                				  passBlock?.BlockName);
			Continue();
		}
	}
}
