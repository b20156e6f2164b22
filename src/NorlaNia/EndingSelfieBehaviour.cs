/*
 * Shows the ending selfie and runs its flash and closing sequences. Awake picks the picture once.
 * DoFlash and RunExitSequence are coroutines that a caller starts, and each yields its steps in
 * order. Each ends with a fixed wait, so a caller that yields on it resumes only after that hold.
 * Apart from the serialized references, the two coroutines share no state.
 */
using System.Collections;
using System.Collections.Generic;
using ZalnoFen;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace NorlaNia
{
    public class EndingSelfieBehaviour : MonoBehaviour
    {
        #region Serialized Fields
        [SerializeField]
        private RenderTexture fallbackRenderTexture;

        [SerializeField]
        private CanvasGroup canvasGroup;

        [SerializeField]
        private RawImage selfieImage;

        [SerializeField]
        private Animator theEndAnimator;

        [SerializeField]
        private Image theEndImage;

        [SerializeField]
        private Button allDoneButton;

        [SerializeField]
        private Image flashImage;

        [SerializeField]
        private GameObject landCamera;

        [SerializeField]
        private AudioSource audioSource;
        #endregion

        #region Private Fields
        private RenderTexture selectedTexture;
        #endregion

        protected void Awake()
        {
            // Falls back to an AudioSource on the same object, so DoFlash can still play its sound
            // when this field is left unset.
            if (!audioSource)
            {
                audioSource = GetComponent<AudioSource>();
            }
            // The true-ending texture is used whenever EndingSceneHelper holds one; otherwise the
            // serialized fallback is shown. Either way the image is set before it is first
            // displayed.
            this.selectedTexture = EndingSceneHelper.TrueEndTex ? EndingSceneHelper.TrueEndTex : fallbackRenderTexture;
            this.selfieImage.texture = this.selectedTexture;
        }

        public IEnumerator DoFlash()
        {
            // Starts as fully transparent white, so the first tween is a fade from nothing to a
            // full white flash over 0.1 seconds.
            this.flashImage.color = new Color(1f, 1f, 1f, 0f);
            this.flashImage.gameObject.SetActive(true);
            yield return LeanTween.color(this.flashImage.rectTransform, Color.white, 0.1f        ).GetEnumerator();
            // The camera object is shown and its "Develop" trigger fired while the screen is
            // white, so the flash covers the change.
            this.landCamera.gameObject.SetActive(true);
            this.landCamera.GetComponent<Animator>().SetTrigger("Develop");
            this.audioSource.Play();
            yield return LeanTween.color(this.flashImage.rectTransform, new Color(1f, 1f, 1f, 0f), 0.66F).GetEnumerator();
            this.flashImage.gameObject.SetActive(false);
            // A six-second hold after the 0.66-second fade-out; a caller yielding on DoFlash
            // continues only after it.
            yield return new WaitForSeconds(6f);
        }

        public IEnumerator RunExitSequence()
        {
            // Blocking raycasts before the fade stops clicks from reaching what lies under the
            // canvas group, both during the 2-second fade and after it.
            this.canvasGroup.blocksRaycasts = true;
            yield return LeanTween.alphaCanvas(this.canvasGroup, 1f, 2f).GetEnumerator();
            yield return new WaitForSeconds(1f);
            this.theEndAnimator.SetTrigger("TheEnd");
            yield return new WaitForSeconds(10f);
            yield break;
        }

    }
}
