/*
 * Fungus command that fades a special background out over half a second and then deactivates it. A
 * new-style SpecialBGBehaviour target takes priority: the global buttons are shown again and the
 * legacy CanvasGroup reference is cleared. With only a legacy target, that target is faded and a
 * warning points at it in the editor.
 */
using Fungus;
using ZalnoFen;
using ZalnoFen.Types;
using UnityEngine;
using UnityEngine.Serialization;

namespace NorlaNia
{
	[CommandInfo("_NorlaNia",
				 "Hide Special BG",
				 "Hide a special closeup")]
	[AddComponentMenu("")]
	[ExecuteInEditMode]
	public class HideSpecialBGCommand : TerminableYieldCommand
	{
		[Tooltip("Old special BG root; should be updated to SpecialBGBehaviour")]
		[SerializeField]
		[FormerlySerializedAs("specialBG")]
		private CanvasGroup oldRoot;

		[SerializeField]
		private SpecialBGBehaviour newSbgRoot;

		/// <summary>
		/// Unity calls Reset when the component is added or reset in the Inspector, so new
		/// instances default to waiting for the fade.
		/// </summary>
		protected virtual void Reset()
		{
			// forcibly set waitUntilFinished
			waitUntilFinished = true;
		}

		public override void OnReset() 
		{
			base.OnReset();
		}
		
		public override void OnEnter()
		{
			if (newSbgRoot)
			{
				GlobalButtons.Instance.Show();
				// Clearing the serialized legacy field means the warning below and both tween
				// callbacks act only on the new root.
				oldRoot = null;
			}

			if (oldRoot)
			{
				Debug.LogWarning("Reference to old special BG discovered in hide command! Click to focus: " + oldRoot.name, oldRoot.gameObject);
			}
			
			// Eases alpha from 1 to 0 over 0.5 s. On completion, alpha is pinned to exactly 0 and
			// the object is deactivated, whatever value the last update left.
			Run(new LeanTweenYieldInstruction(LeanTween.value(1f, 0f, 0.5f)
											  .setEase(LeanTweenType.easeInOutQuad)
											  .setOnUpdate(f =>
											  {
												  if (oldRoot) oldRoot.alpha = f;
												  if (newSbgRoot) newSbgRoot.Alpha = f;
											  })
											  .setOnComplete(() =>
											  {
												  if (oldRoot)
												  {
													  oldRoot.alpha = 0f;
													  oldRoot.gameObject.SetActive(false);
												  }
												  
												  if (newSbgRoot)
												  {
													  newSbgRoot.Alpha = 0f;
													  newSbgRoot.gameObject.SetActive(false);
												  }
											  })));
		}
		
		public override string GetSummary()
		{
			if (newSbgRoot)
			{
				return "Hide special BG " + newSbgRoot.name;
			}

			if (oldRoot)
			{
				return string.Format("Error: SBG {0} needs to be updated to new style", oldRoot.name);
			}
			
			return "Error: No special BG target provided!";
		}
		
		public override bool MayTerminate => false;
	}
}
