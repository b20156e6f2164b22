/*
 * Fungus command that fades a special background in from alpha 0 to 1. With a new-style
 * SpecialBGBehaviour target, it first activates that target, can dismiss the focus curtain and
 * hide the global buttons, and clears the legacy CanvasGroup reference. With only the legacy
 * target, it warns, fades that target in, and can dismiss the curtain immediately once the fade
 * ends.
 */
using System.Diagnostics.CodeAnalysis;
using Fungus;
using ZalnoFen;
using ZalnoFen.Types;
using UnityEngine;
using UnityEngine.Serialization;

namespace NorlaNia
{
	[CommandInfo("_NorlaNia",
				 "Show Special BG",
				 "Reveal a special closeup, optionally dropping the focus curtain behind it once that's complete")]
	[AddComponentMenu("")]
	[ExecuteInEditMode]
	public class ShowSpecialBGCommand : TerminableYieldCommand
	{
		[Tooltip("Old special BG root; should be updated to SpecialBGBehaviour and cleared")]
		[SerializeField]
		[FormerlySerializedAs("specialBG")]
		private CanvasGroup oldRoot;

		[SerializeField]
		[FormerlySerializedAs("dismissFocusCurtainOnComplete")]
		private bool dismissFocusCurtain = true;

		[SerializeField]
		private bool hideGlobalButtons = true;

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

		[SuppressMessage("ReSharper", "HeapView.CanAllocateOnStack")]
		protected override void OnValidate() {
			base.OnValidate();
		}

		public override void OnEnter()
		{
			if (newSbgRoot)
			{
				// Alpha is zeroed before activation so the object is transparent by the time the
				// tween starts.
				newSbgRoot.Alpha = 0f;
				newSbgRoot.gameObject.SetActive(true);

				if (dismissFocusCurtain)
				{
					CloseUpCurtainBehaviour.Instance.Dismiss();
				}
				
				if (hideGlobalButtons)
				{
					GlobalButtons.Instance.Hide();
				}

				oldRoot = null;
			}

			if (oldRoot)
			{
				Debug.LogWarning("Reference to old special BG discovered in show command! Click to focus: " + oldRoot.name, oldRoot.gameObject);
				oldRoot.alpha = 0f;
				oldRoot.gameObject.SetActive(true);
			}

			// With a new root and the curtain still visible, the fade lasts 0.5 × 0.5 = 0.25 s;
			// otherwise it lasts 0.5 s. Visible is read after the optional Dismiss call above.
			float timeMod = (newSbgRoot && CloseUpCurtainBehaviour.Instance.Visible) ? 0.5f : 1f;
			Run(new LeanTweenYieldInstruction(LeanTween.value(0f, 1f, 0.5f * timeMod)
											.setEase(LeanTweenType.easeInOutQuad)
											.setOnUpdate(f =>
											{
												if (oldRoot) oldRoot.alpha = f;
												if (newSbgRoot) newSbgRoot.Alpha = f;
											})
											.setOnComplete(() =>
											{
												// Dismissing the curtain on completion applies only
												// to the legacy path, because the new path already
												// called Dismiss before the fade.
												if (oldRoot)
												{
													oldRoot.alpha = 1f;
													if (dismissFocusCurtain)
													{
														CloseUpCurtainBehaviour.Instance.DismissImmediate();
													}
												}
											})));

		}

		public override string GetSummary()
		{
			if (newSbgRoot)
			{
				return "Show special BG " + newSbgRoot.name;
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
