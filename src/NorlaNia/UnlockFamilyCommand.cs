/*
 * A Fungus flowchart command that unlocks a family character's badge. It continues at once for
 * NONE or an already unlocked portrait. Otherwise it waits briefly, asks AcquiredModal to unlock
 * and show the medal, waits a little longer if it did, and then continues the block.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Fungus;

namespace NorlaNia
{
	[CommandInfo("_NorlaNia",
				"Unlock Family",
				"Run the 'collect family badge' action!")]
	[AddComponentMenu("")]
	[ExecuteInEditMode]
	public class UnlockFamilyCommand : Command
	{
		[SerializeField] private CollectibleCharacter familyCharacter;

		public override void OnEnter()
		{
			if (familyCharacter == CollectibleCharacter.NONE)
			{
				// Skip if no family to unlock!
				Debug.LogWarning("Refusing to unlock NONE family in " + ParentBlock.BlockName + ":" + CommandIndex);
				Continue();
				return;
			}

			// The coroutine calls Continue later, so the block stays on this command until the
			// coroutine finishes.
			StartCoroutine(WaitForIt());
		}

		private IEnumerator WaitForIt()
		{
			if (NorlaNiaDataStore.Instance && NorlaNiaDataStore.Instance.PortraitUnlocked(familyCharacter))
			{
				// Don't show the badge if we've already found it
				Continue();
				yield break;
			}

			yield return new WaitForSeconds(.25f);

			if (AcquiredModal.Instance.UnlockAndShowMedalIfNeeded(familyCharacter))
			{
				yield return new WaitForSeconds(.3f);
			}

			Continue();
		}

		public override string GetSummary()
		{
			return familyCharacter.ToString();
		}
	}
}
