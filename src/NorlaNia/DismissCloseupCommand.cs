/*
 * Fungus command that hides the close-up curtain singleton. If the curtain is missing or already
 * hidden, it logs a message and moves on. The hide runs as a coroutine, and waitForComplete
 * decides whether the flowchart continues at once or when that coroutine ends.
 */
using System.Collections;
using System.Xml.Schema;
using Fungus;
using ZalnoFen;
using ZalnoFen.Types;
using UnityEngine;
using UnityEngine.Serialization;

namespace NorlaNia
{
	[CommandInfo("_NorlaNia",
				 "Dismiss Focus Curtain",
				 "Dismiss Focus Curtain and the closeup itself")]
	[AddComponentMenu("")]
	[ExecuteInEditMode]
	public class DismissCloseupCommand : Command
	{
		[SerializeField]
		private bool animate = true;
		
		[SerializeField]
		private bool waitForComplete = true;
		
		public override void OnEnter()
		{
			// warn about nulls
			if (!CloseUpCurtainBehaviour.Instance)
			{
				Debug.LogError("DismissCloseupCommand can't find curtain; passing!");
				Continue();
				return;
			}
			
			if (!CloseUpCurtainBehaviour.Instance.Visible)
			{
				Debug.LogWarning("DismissCloseupCommand won't dismiss if not visible!");
				Continue();
				return;
			}
			
			StartCoroutine(WaitForComplete(CloseUpCurtainBehaviour.Instance.DismissAsync(animate)));
			if (!waitForComplete)
			{
				Continue();
			}
		}

		private IEnumerator WaitForComplete(Coroutine coroutine)
		{
			// Yielding a Coroutine waits for the curtain's dismissal to finish. The flag check
			// stops Continue from being called a second time when OnEnter has already continued.
			yield return coroutine;
			if (waitForComplete)
			{
				Continue();
			}
		}
	}
}
