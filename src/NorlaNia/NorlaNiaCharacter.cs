/*
 * Fungus character that drives an Animator talk parameter from the say-dialog writer's text
 * tokens. On enable it checks once whether the Animator has a bool or trigger parameter named
 * talkParamName, then subscribes to writer signals. On disable it clears talking and unsubscribes.
 * Word tokens for this character start talking, and wait-for-input tokens stop it.
 */
using System.Linq;
using Fungus;
using UnityEngine;

namespace NorlaNia
{
	public class NorlaNiaCharacter : Character
	{
		[SerializeField]
		protected Animator animator;

		[SerializeField]
		protected string talkParamName = "Talking";

		private bool talking;
		private bool animatorHasBool;
		private bool animatorHasTrigger;

		public bool Talking => talking;

		protected override void OnEnable()
		{
			base.OnEnable();

			// Cached once per enable, so a later change to the controller or parameter name takes
			// effect only after re-enabling. A missing Animator leaves both flags false, and
			// SetTalking then only updates the field.
			animatorHasBool = animator && animator.parameters.Any(p => p.name == talkParamName && p.type == AnimatorControllerParameterType.Bool);
			animatorHasTrigger = animator && animator.parameters.Any(p => p.name == talkParamName && p.type == AnimatorControllerParameterType.Trigger);

			SetTalking(false);

			WriterSignals.OnTextTagToken += WriterSignals_OnTextTagToken;
			WriterSignals.OnWriterGlyph += WriterSignals_OnWriterGlyph;
			WriterSignals.OnWriterInput += WriterSignals_OnWriterInput;
			WriterSignals.OnWriterState += WriterSignals_OnWriterState;
		}

		protected override void OnDisable()
		{
			SetTalking(false);
			base.OnDisable();

			WriterSignals.OnTextTagToken -= WriterSignals_OnTextTagToken;
			WriterSignals.OnWriterGlyph -= WriterSignals_OnWriterGlyph;
			WriterSignals.OnWriterInput -= WriterSignals_OnWriterInput;
			WriterSignals.OnWriterState -= WriterSignals_OnWriterState;
		}

		private void WriterSignals_OnWriterState(Writer writer, WriterState writerState)
		{
		}

		private void WriterSignals_OnWriterInput(Writer writer)
		{
		}

		private void WriterSignals_OnWriterGlyph(Writer writer)
		{
		}

		private void WriterSignals_OnTextTagToken(Writer writer, TextTagToken token, int index, int maxIndex)
		{
			// Signals come from every writer, so tokens are ignored unless this character is the
			// one currently speaking.
			if (SayDialog.speakingCharacter != this)
			{
				return;
			}

			if (token.type == TokenType.Words)
			{
				SetTalking(true);
			}
			else if (token.type == TokenType.WaitForInputAndClear || token.type == TokenType.WaitForInputNoClear)
			{
				SetTalking(false);
			}
		}

		public void SetTalking(bool talking)
		{
			// The early return makes the trigger fire once per change to talking, not once per
			// word token.
			if (talking == this.talking)
			{
				return;
			}

			this.talking = talking;

			if (animatorHasBool)
			{
				animator.SetBool(talkParamName, talking);
			}

			if (talking && animatorHasTrigger)
			{
				animator.SetTrigger(talkParamName);
			}
		}
	}
}
