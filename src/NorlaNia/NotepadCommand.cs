/*
 * Fungus command that asks the notepad singleton to reveal the options stored under characterKey.
 * It passes one block per option, plus a cancel block for clicks on the backing. The command
 * continues straight after the reveal, so a chosen block runs later through the notepad. It also
 * reports those blocks to the flowchart editor and shows an error summary when no key is set.
 */
using System.Collections.Generic;
using Fungus;
using ZalnoFen;
using UnityEngine;

namespace NorlaNia
{
	[CommandInfo("_NorlaNia",
				 "Show Notepad",
				 "Shows the notepad, how cool!.")]
	[AddComponentMenu("")]
	[ExecuteInEditMode]
	public class NotepadCommand : ZalnoFenCommand {
		[Tooltip("The unique ID of this character's notepad options")]
		[SerializeField]
		protected string characterKey;
		
		[Tooltip("Block to execute when 'Whom' option is selected")]
		[SerializeField]
		protected Block whomBlock;
		
		[Tooltip("Block to execute when 'Pat' option is selected")]
		[SerializeField]
		protected Block patBlock;
		
		[Tooltip("Block to execute when 'Event' option is selected")]
		[SerializeField]
		protected Block eventBlock;
		
		[Tooltip("Block to execute when 'Next' option is selected")]
		[SerializeField]
		protected Block nextBlock;

		[Tooltip("Block to execute when the backing is clicked")]
		[SerializeField]
		protected Block cancelBlock;
		
		public override void OnEnter()
		{
			if (!NotepadBehaviour.Instance)
			{
				Debug.LogError("No notepad behaviour found!");
				Continue();
				return;
			}
			
			// Unassigned blocks are passed on as null.
			NotepadBehaviour.Instance.RevealForCharacterKey(characterKey, whomBlock, patBlock, eventBlock, nextBlock, cancelBlock);
			Continue();
		}

		public override Color GetButtonColor()
		{
			// Green button colour (RGB 100, 170, 100) in the Fungus command list.
			return new Color32(100, 170, 100, 255);
		}

		public override string GetSummary()
		{
			if (string.IsNullOrEmpty(characterKey))
			{
				return "Error: no character key defined!";
			}
			
			return "Show notepad (" + characterKey + ")"; 
		}

		/// <summary>
		/// Adds only assigned blocks, in the order whom, pat, event, next, cancel, so the flowchart
		/// editor links this command to each of them.
		/// </summary>
		public override void GetConnectedBlocks(ref List<Block> connectedBlocks) {
			if (whomBlock != null) {
				connectedBlocks.Add(whomBlock);
			}
			
			if (patBlock != null) {
				connectedBlocks.Add(patBlock);
			}
			
			if (eventBlock != null) {
				connectedBlocks.Add(eventBlock);
			}
			
			if (nextBlock != null) {
				connectedBlocks.Add(nextBlock);
			}
			
			if (cancelBlock != null) {
				connectedBlocks.Add(cancelBlock);
			}
		}
	}
}
