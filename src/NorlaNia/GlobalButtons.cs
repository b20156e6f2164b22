/*
 * Shows and hides a CanvasGroup of global buttons, reached through Instance. The immediate
 * variants set alpha and interactivity at once. Show and Hide run 0.5 s ease-out alpha tweens,
 * turning input on when a fade-in starts and off only when a fade-out completes.
 */
using System.Collections;
using ZalnoFen;
using UnityEngine;
using UnityEngine.EventSystems;

namespace NorlaNia
{
    [RequireComponent(typeof(CanvasGroup))]
    public class GlobalButtons : MonoBehaviour
    {
        public static GlobalButtons Instance { get; private set; }

        private CanvasGroup canvasGroup;
        private CanvasGroup CanvasGroup
        {
            get
            {
                if (!canvasGroup)
                    return canvasGroup = GetComponent<CanvasGroup>();
                return canvasGroup;
            }
        }

        private void Awake()
        {
            Instance = this;
        }
        
        public void ShowImmediate()
        {
            CanvasGroup.alpha = 1;
            CanvasGroup.interactable = CanvasGroup.blocksRaycasts = true;
        }

        public void Show()
        {
            StartCoroutine(ShowAsync());
        }

        /// <summary>
        /// The tween starts when this is called. The returned enumerator only lets a coroutine wait
        /// for it to finish.
        /// </summary>
        public IEnumerator ShowAsync()
        {
            // Cancels any fade still running on this GameObject, so an unfinished Hide cannot
            // complete later and switch input off after this Show.
            LeanTween.cancel(gameObject);
            return CanvasGroup.LeanAlpha(1, 0.5f).setEase(LeanTweenType.easeOutQuad).setOnStart(() =>
            {
                CanvasGroup.interactable = CanvasGroup.blocksRaycasts = true;
            }).GetEnumerator();
        }

        public void HideImmediate()
        {
            CanvasGroup.alpha = 0;
            CanvasGroup.interactable = CanvasGroup.blocksRaycasts = false;
        }

        public void Hide()
        {
            StartCoroutine(HideAsync());
        }

        public IEnumerator HideAsync()
        {
            LeanTween.cancel(gameObject);
            return CanvasGroup.LeanAlpha(0, 0.5f).setEase(LeanTweenType.easeOutQuad)
                .setOnComplete(() => { CanvasGroup.interactable = CanvasGroup.blocksRaycasts = false; }).GetEnumerator();
        }
    }
}
