/*
 * Fungus command that shows the close-up curtain, optionally with a closeup CanvasGroup. It
 * refuses with a logged error when the curtain is missing or already visible. The presentation
 * runs as a coroutine, and waitForComplete decides whether the flowchart continues immediately or
 * when it completes.
 */
using System.Collections;
using Fungus;
using ZalnoFen.Types;
using UnityEngine;

namespace NorlaNia
{
	[CommandInfo("_NorlaNia",
				 "Show Focus Curtain",
				 "Show Focus Curtain with optional associated closeup")]
	[AddComponentMenu("")]
	[ExecuteInEditMode]
	public class ShowFocusCurtain : Command
	{
		[SerializeField]
		private bool animate = true;
		
		[SerializeField]
		private bool waitForComplete = true;
		
		[SerializeField]
		private CanvasGroup closeup;
		
		public override void OnEnter()
		{
			// warn about nulls
			if (!CloseUpCurtainBehaviour.Instance)
			{
				Debug.LogError("ShowFocusCurtain can't find curtain; passing!");
				Continue();
				return;
			}
			
			if (CloseUpCurtainBehaviour.Instance.Visible)
			{
				Debug.LogError("ShowFocusCurtain won't show if visible!");
				Continue();
				return;
			}
			
			StartCoroutine(WaitForComplete(CloseUpCurtainBehaviour.Instance.PresentAsync(closeup, animate)));
			if (!waitForComplete)
			{
				Continue();
			}
		}
		
		/// <summary>
		/// The summary is empty when no closeup is set.
		/// </summary>
		public override string GetSummary()
		{
			if (closeup)
			{
				return "with (" + closeup.name + ")";
			}
			
			return "";
		}
		
		private IEnumerator WaitForComplete(Coroutine coroutine)
		{
			// Continues only in the waiting case, because otherwise OnEnter has already continued.
			yield return coroutine;
			if (waitForComplete)
			{
				Continue();
			}
		}
	}
}
