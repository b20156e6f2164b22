/*
 * A splash state that shows a logo card, waits, then moves on to the main menu. Update does
 * nothing while the machine is mid-transition. Once the time in this state exceeds holdTime, it
 * requests the main-menu transition. In the editor with runInEditor off, it skips the wait at
 * once. Exit fades the logo and the whole card, with both fades scaled by the machine's UI
 * animation factor. It then restores the alpha, so the next Enter starts opaque.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace ZalnoFen.StateMachine.VN
{
	public class TitleCardState : AsyncStateBehaviour
	{
		[SerializeField]
		private float holdTime = 0.5f;
		[SerializeField]
		private float fadeTime = 1f;
		[SerializeField]
		private float logoImageFadeTime = 0.5f;
		[SerializeField]
		private float postLogoFadeHoldTime = 0.5f;
		[SerializeField]
		private Image logoImage;
		[SerializeField]
		private bool runInEditor;

		protected override void Awake()
		{
			gameObject.SetActive(false);
			DisableInteraction();
		}

		protected virtual void Start() {

		}
		// Update is called once per frame
		public override void Update()
		{
			if (VNStateMachine.Instance.IsTransitioning)
			{
				return;
			}
			if (VNStateMachine.Instance.TimeInState > holdTime || (Application.isEditor && !runInEditor))
			{
				VNStateMachine.Instance.TransitionToState(VNStateMachine.Instance.MainMenuState);
			}
		}
		public override IEnumerator Enter(IAsyncState previousState)
		{
			EnableInteraction();
			yield return null;
			GetComponent<CanvasGroup>().alpha = 1f;
			logoImage.color = Color.white;
			gameObject.SetActive(true);
		}

		public override IEnumerator Exit(IAsyncState newState)
		{
			DisableInteraction();
			// With runInEditor off, the editor also skips the fades and just hides the card.
			if (Application.isEditor && !runInEditor)
			{
				gameObject.SetActive(false);
				yield break;
			}
			// Fade the logo and the card
			yield return this.StartCoroutines
			(
				gameObject.StartTween(1f, 0f, logoImageFadeTime * VNStateMachine.Instance.UIAnimationScale, f => 
				{
					logoImage.color = new Color(1f, 1f, 1f, f);
				}, ease: LeanTweenType.linear).GetEnumerator(),
				gameObject.StartTween(1f, 0f, fadeTime * VNStateMachine.Instance.UIAnimationScale, f => 
				{
					GetComponent<CanvasGroup>().alpha = f;
				}, (postLogoFadeHoldTime + logoImageFadeTime) * VNStateMachine.Instance.UIAnimationScale, LeanTweenType.linear).GetEnumerator()
			);
			// Just incase
			yield return null;
			gameObject.SetActive(false);
			GetComponent<CanvasGroup>().alpha = 1f;
		}
	}
}
