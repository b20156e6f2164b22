/*
 * A Fungus flowchart command that, for a positive piece ID, waits a quarter second, asks
 * AcquiredModal to unlock and show the puzzle piece, waits 0.3 seconds more if it was shown, and
 * then continues the block.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Fungus;

namespace NorlaNia
{
	[CommandInfo("_NorlaNia",
				"Unlock Puzzle",
				"Run the 'collect puzzle piece' action!")]
	[AddComponentMenu("")]
	[ExecuteInEditMode]
	public class UnlockPuzzleCommand : Command
	{
		[SerializeField] private int puzzlePieceID;

		public override void OnEnter()
		{
			if (puzzlePieceID > 0)
			{
				StartCoroutine(WaitForIt());
			}
			else
			{
				// Skip if no puzzle piece to unlock!
				Debug.LogWarning("Refusing to unlock 0 id puzzle piece in " + ParentBlock.BlockName + ":" + CommandIndex);
				Continue();
			}
		}

		private IEnumerator WaitForIt()
		{
			yield return new WaitForSeconds(.25f);

			if (AcquiredModal.Instance.UnlockAndShowPuzzleIfNeeded(puzzlePieceID))
			{
				yield return new WaitForSeconds(.3f);
			}

			Continue();
		}

		public override string GetSummary()
		{
			// The summary flags a zero or negative ID, which is the same case OnEnter refuses.
			if (puzzlePieceID <= 0) return "Error: bad puzzle id " + puzzlePieceID;
			else return "ID: " + puzzlePieceID;
		}
	}
}
