/*
 * Fungus command that reveals the postcard for sceneName. It passes the flowchart and the accept
 * and reject block names, which the postcard behaviour uses for its later callback. The command
 * itself continues at once.
 */
using System.Collections.Generic;
using Fungus;
using ZalnoFen;
using ZalnoFen.Types;
using UnityEngine;

namespace NorlaNia {
	[CommandInfo("_NorlaNia",
				 "Show Postcard",
				 "Reveal postcard with some parameters")]
	[AddComponentMenu("")]
	[ExecuteInEditMode]
	public class ShowGamePostcardCommand : ZalnoFenCommand {
		[SerializeField]
		protected string sceneName;
		
		[HideInInspector]
		[SerializeField]
		protected Block acceptBlock;
		
		[SerializeField]
		protected Block rejectBlock;
		
		public override void OnEnter()
		{
			// postcard behaviour is required
			if (!PostcardBehaviour.Instance)
			{
				Debug.LogError("No postcard behaviour found!");
				Continue();
				return;
			}

			// The ?. operator turns an unassigned block into a null name.
			PostcardBehaviour.Instance.ShowWithFungusCallback(
				sceneName: sceneName, 
				source: GetFlowchart(), 
				acceptBlockName: acceptBlock?.BlockName, 
				rejectBlockName: rejectBlock?.BlockName);
			Continue();
		}
		
		/// <summary>
		/// Only the reject block is reported to the editor, not the hidden accept block. The
		/// summary flags a missing reject block or scene name as an error.
		/// </summary>
		public override void GetConnectedBlocks (ref List<Block> connectedBlocks) {
			if (rejectBlock != null) {
				connectedBlocks.Add(rejectBlock);
			}
		}

		public override string GetSummary()
		{
			if (!rejectBlock || string.IsNullOrEmpty(sceneName))
			{
				return "Error: postcard reveal missing parameter";
			}

			return "Show postcard for " + sceneName;
		}
	}
}
