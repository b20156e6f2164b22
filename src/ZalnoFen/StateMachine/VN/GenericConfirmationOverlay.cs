/*
 * A modal overlay state that shows a title, an optional subtitle and one or two buttons, each
 * bound to an action the caller supplies. ShowWithOption or ShowWithOptions fills in the text and
 * buttons, then asks the VN state machine to switch to this overlay. Enter records the state it
 * came from and shows the object, and Exit hides it again. While the overlay is active, Update
 * sends the machine back to that recorded state when Command is pressed, so the overlay can be
 * dismissed without choosing a button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace ZalnoFen.StateMachine.VN
{

	public class GenericConfirmationOverlay : AsyncStateBehaviour
	{
		/// <summary>
		/// Pairs one UI button with its label and the callback to run on click. The action is
		/// internal, so Unity does not serialize it, and only the Show methods assign it.
		/// </summary>
		[System.Serializable]
		public class ButtonSet
		{
			public Button button;
			public Text buttonText;
            internal Action action;
		}
		[SerializeField]
		private Text titleText;
		[SerializeField]
		private Text subTitleText;
		[SerializeField]
		private List<ButtonSet> buttons;
		/// <summary>
		/// The state the overlay was entered from, which a Command press returns to.
		/// </summary>
		private IAsyncState lastState;

		public IAsyncState LastState
		{
			get
			{
				return lastState;
			}
		}

		protected override void Awake()
		{
			// Don't show it at the start of the game
			gameObject.SetActive(false);
			DisableInteraction();
		}

		protected virtual void Start() {

		}
		public override IEnumerator Enter(IAsyncState lastState)
		{
			// Stored so that Update can return to whichever state opened the overlay.
			this.lastState = lastState;

			EnableInteraction();
			gameObject.SetActive(true);
			yield break;
		}
		public override IEnumerator Exit(IAsyncState nextState)
		{
			DisableInteraction();
			gameObject.SetActive(false);
			yield break;
		}
		public override void Update()
		{
			if(InControlInputBridge.Instance.Actions.Command.WasPressed)
			{
				VNStateMachine.Instance.TransitionToState(lastState);
			}
		}
		public virtual void ShowWithOption(string title, string subtitle, string label0, Action action0)
		{
			titleText.text = title;
			if(string.IsNullOrEmpty(subtitle))
			{
				// Unity's object-to-bool check is false when the reference is unassigned, so a
				// missing subtitle label is skipped rather than dereferenced.
				if(subTitleText)
				{
					subTitleText.gameObject.SetActive(false);
					subTitleText.text = string.Empty;
				}
			}
			else
			{
				if(subTitleText)
				{
					subTitleText.gameObject.SetActive(true);
					subTitleText.text = subtitle;
				}
			}
			// Button 0

			buttons[0].button.gameObject.SetActive(true);
			// Listeners are cleared first. Otherwise each reopen would add OnButton0Clicked again
			// and one click would run the action once per earlier call.
			buttons[0].button.onClick.RemoveAllListeners();
			buttons[0].button.onClick.AddListener(OnButton0Clicked);
			buttons[0].buttonText.text = label0;
			buttons[0].action = action0;

			// Button 1

			buttons[1].button.gameObject.SetActive(false);

			// The transition is requested only after the contents are set, so Enter shows an
			// overlay that is already filled in.
			VNStateMachine.Instance.TransitionToState(this);
		}
		public virtual void ShowWithOptions(string title, string subtitle, string label0, Action action0, string label1, Action action1)
		{
			titleText.text = title;
			if(string.IsNullOrEmpty(subtitle))
			{
				if(subTitleText)
				{
					subTitleText.gameObject.SetActive(false);
					subTitleText.text = string.Empty;
				}
			}
			else
			{
				if(subTitleText)
				{
					subTitleText.gameObject.SetActive(true);
					subTitleText.text = subtitle;
				}
			}
			// Button 0

			buttons[0].button.gameObject.SetActive(true);
			buttons[0].button.onClick.RemoveAllListeners();
			buttons[0].button.onClick.AddListener(OnButton0Clicked);
			buttons[0].buttonText.text = label0;
			buttons[0].action = action0;

			// Button 1

			buttons[1].button.gameObject.SetActive(true);
			buttons[1].button.onClick.RemoveAllListeners();
			buttons[1].button.onClick.AddListener(OnButton1Clicked);
			buttons[1].buttonText.text = label1;
			buttons[1].action = action1;

			VNStateMachine.Instance.TransitionToState(this);
		}
		public virtual void OnButton0Clicked()
		{
			// The action is read at click time, so it runs whatever the most recent Show call
			// stored.
			buttons[0].action();
		}
		public virtual void OnButton1Clicked()
		{
			buttons[1].action();
		}
	}

}
