/*
 * A credits state that shows its panes in order. Each pane is held for holdTime seconds and faded
 * out, then the next is faded in. Once the last pane has faded out, the machine returns to the
 * main menu. Enter starts RunCredits on this object and returns at once, and OnClick can cut the
 * current hold short.
 */
using System.Collections;
using ZalnoFen.StateMachine;
using UnityEngine;

namespace ZalnoFen.StateMachine.VN
{
	public class VNCreditsState : AsyncStateBehaviour
	{
		[SerializeField]
		protected CanvasGroup[] creditsPanes;
		[SerializeField]
		protected float paneFadeTime = 2f;
		[SerializeField]
		protected float holdTime = 2f;
		[SerializeField]
		protected bool allowClickToProceed = true;
		/// <summary>
		/// holdTimer counts up during a hold. holding is true only while that wait runs, so clicks
		/// during fades are ignored.
		/// </summary>
		protected float holdTimer;
		protected bool holding;

		protected override void Awake()
		{
			gameObject.SetActive(false);
			DisableInteraction();
		}
		public override IEnumerator Enter(IAsyncState previousState)
		{
			holdTimer = 0f;
			EnableInteraction();
			gameObject.SetActive(true);
			StartCoroutine(RunCredits());
			yield break;
		}
		public override IEnumerator Exit(IAsyncState newState)
		{
			DisableInteraction();
			gameObject.SetActive(false);
			yield break;
		}
		protected virtual void Start() {}
		protected virtual IEnumerator RunCredits()
		{
			foreach(var c in creditsPanes)
			{
				c.alpha = 0f;
			}
			// Expects at least one pane. The first starts fully visible without a fade-in.
			creditsPanes[0].alpha = 1f;
			holdTimer = 0f;
			int i = 0;
			while (true)
			{
				while (holdTimer < holdTime)
				{
					holding = true;
					holdTimer += Time.deltaTime;
					yield return null;
				}
				holding = false;
				yield return gameObject.StartTween(1f, 0f, paneFadeTime, f => { creditsPanes[i].alpha = f; }).GetEnumerator();
				i++;
				holdTimer = 0f;
				if (i >= creditsPanes.Length)
				{
					CreditsDone();
					yield break;
				}
				yield return gameObject.StartTween(0f, 1f, paneFadeTime, f => { creditsPanes[i].alpha = f; }).GetEnumerator();
			}
		}
		protected virtual void CreditsDone()
		{
			VNStateMachine.Instance.TransitionToState(VNStateMachine.Instance.MainMenuState);
		}
		public void OnClick()
		{
			if (holding && allowClickToProceed)
			{
				// Pushing the timer past holdTime ends the hold loop on its next frame.
				holdTimer = holdTime + 1f;
			}
		}
	}
}
