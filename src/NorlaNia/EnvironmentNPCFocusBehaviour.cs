/*
 * Shows a character's canvas group on click and then runs a Fungus block. RunShow uses one of
 * three reveals: the close-up curtain, a 0.5-second alpha fade, or an instant show. The block runs
 * only after the chosen reveal step. CursorManager shows the talk cursor over this type unless an
 * override is set.
 */
using System.Collections;
using Fungus;
using ZalnoFen;
using UnityEngine;

namespace NorlaNia
{
    [DisallowMultipleComponent]
    public class EnvironmentNPCFocusBehaviour: EnvironmentAction
    {
        public const float InterstitialFadeTime = 0.5f;

        [SerializeField]
        Flowchart targetFlowchart;

        [SerializeField]
        Block targetBlock;

        [SerializeField]
        CanvasGroup characterCanvasGroup;

        [SerializeField]
        bool useFocusCurtain = false;

        [HideInInspector]
        [SerializeField]
        private bool needsInterstitialFade = false;

        protected override void OnMouseUpAsButton()
        {
            if (!this.SomethingIsRunning && !this.MapRaised)
            {
                StartCoroutine(this.RunShow());
            }
        }

        protected virtual IEnumerator RunShow()
        {
            if (this.characterCanvasGroup)
            {
                // The curtain path wins when both flags are set. Without a curtain instance it
                // falls back to an instant show and logs a warning.
                if (useFocusCurtain)
                {
                    if (CloseUpCurtainBehaviour.Instance)
                    {
                        yield return CloseUpCurtainBehaviour.Instance.PresentAsync(this.characterCanvasGroup, true);
                    }
                    else
                    {
                        Debug.LogWarning("No CloseUpCurtain found; just enabling!");

                        this.characterCanvasGroup.alpha = 1f;
                        this.characterCanvasGroup.gameObject.SetActive(true);
                    }
                }
                else if (needsInterstitialFade)
                {
                    // Alpha is zeroed before activation, so the object does not show at its old
                    // opacity before the fade starts.
                    this.characterCanvasGroup.alpha = 0f;
                    this.characterCanvasGroup.gameObject.SetActive(true);

                    // The tween is attached to the state machine's object and not this one; it
                    // runs alpha from 0 to 1 over InterstitialFadeTime.
                    yield return LeanTween.value(NorlaNiaStateMachine.Instance.gameObject, value =>
                    {
                        this.characterCanvasGroup.alpha = value;
                    }, 0f, 1f, InterstitialFadeTime).GetEnumerator();
                }
                else
                {
                    this.characterCanvasGroup.alpha = 1f;
                    this.characterCanvasGroup.gameObject.SetActive(true);
                }
            }

            // Runs even when no canvas group is set, so a focus can be just a block call; it needs
            // both a flowchart and a block.
            if (this.targetFlowchart && this.targetBlock)
            {
                this.targetFlowchart.ExecuteBlock(this.targetBlock);
            }
        }
    }
}
