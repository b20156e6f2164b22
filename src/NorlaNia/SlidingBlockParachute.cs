/*
 * A sliding panel that offers to solve or reset the sliding block game. Show moves it to Y 350
 * over 10 seconds and makes it interactable. Dismiss moves it back to Y 0 in half a second. Its
 * two buttons send FORCE_GAMEWON or RESET to the game FSM and then dismiss the panel.
 */
using System.Collections;
using UnityEngine;

namespace NorlaNia
{
    public class SlidingBlockParachute : MonoBehaviour
    {
        [SerializeField]
        private CanvasGroup canvasGroup;
        [SerializeField]
        private PlayMakerFSM gameFSM;

        public void Show()
        {
            this.StartCoroutine(this.ShowAsync());
        }

        public IEnumerator ShowAsync()
        {
            // Cancelling tweens on this object first keeps an unfinished slide from running
            // against the new one.
            LeanTween.cancel(gameObject);
            this.canvasGroup.interactable = true;
            yield return LeanTween.moveY(GetComponent<RectTransform>(), 350f, 10f);
        }

        public void Dismiss()
        {
            this.StartCoroutine(this.DismissAsync());
        }

        public IEnumerator DismissAsync()
        {
            LeanTween.cancel(gameObject);
            this.canvasGroup.interactable = false;
            yield return LeanTween.moveY(GetComponent<RectTransform>(), 0f, 0.5f).setEase(LeanTweenType.easeInOutQuad);
        }

        public void OnSolveClicked()
        {
            // Interaction is turned off before the event is sent, so a second click cannot send it
            // again.
            this.canvasGroup.interactable = false;
            this.gameFSM.SendEvent("FORCE_GAMEWON");
            this.Dismiss();
        }

        public void OnSlideClicked()
        {
            this.canvasGroup.interactable = false;
            this.gameFSM.SendEvent("RESET");
            this.Dismiss();
        }
    }
}
