/*
 * Shows a full-screen text overlay that fades in with a background blur, swaps its text by fading
 * out and back in, and fades away. Visible turns true when a show starts and false only when a
 * hide finishes. Show, NextLine and Hide ignore calls made in the wrong state. Each action has a
 * coroutine-starting form and an IEnumerator form that callers can yield on.
 */
using System;
using System.Collections;
using NaughtyAttributes;
using ZalnoFen;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace NorlaNia
{
    public class EssayViewer : MonoBehaviour
    {
# pragma warning disable
        [SerializeField] ImageBlurBehaviour blurBehaviour;
        [SerializeField] float blurTarget = 2.0f;
        [SerializeField] TextAsset debugAsset;
        [SerializeField] Text textField;
        [SerializeField] CanvasGroup canvasGroup;

        public static EssayViewer Instance { get; private set; }
        public CanvasGroup CanvasGroup => canvasGroup;
        public bool Visible { get; private set; }

        /// <summary>
        /// One value drives three things: canvas alpha, blur at twice the value (0.5 gives blur 1)
        /// and raycast blocking whenever it is above zero.
        /// </summary>
        float Progress
        {
            get => CanvasGroup.alpha;
            set
            {
                CanvasGroup.alpha = value;
                blurBehaviour.BlurAmount = value * 2f;
                CanvasGroup.blocksRaycasts = value > 0;
            }
        }

        protected void Start()
        {
            Instance = this;
            // Zero hides the overlay, clears the blur and lets clicks through.
            Progress = 0;
        }

        [Button]
        public void Hide()
        {
            if (!Visible)
                return;
            StartCoroutine(HideAsync());
        }

        public IEnumerator HideAsync()
        {
            // Input stops at once. Visible stays true through the 2-second fade, so a Show during
            // a hide is ignored.
            CanvasGroup.interactable = false;
            yield return LeanTween.value(1, 0, 2).setOnUpdate(f =>
            {
                Progress = f;
            }).GetEnumerator();
            Visible = false;
        }

        public void NextLineAsset(TextAsset textAsset)
        {
            NextLine(textAsset.text);
        }

        public void NextLine(string line)
        {
            if (!Visible)
                return;
            StartCoroutine(NextLineAsync(line));
        }

        public IEnumerator NextLineAssetAsync(TextAsset textAsset)
        {
            return NextLineAsync(textAsset.text);
        }

        public IEnumerator NextLineAsync(string line)
        {
            if (!Visible)
                yield break;
            // Fades out over 1 second, swaps the text while it is invisible, then fades in over 1
            // second.
            yield return LeanTween.textAlpha(textField.rectTransform, 0, 1).GetEnumerator();
            textField.text = line;
            yield return LeanTween.textAlpha(textField.rectTransform, 1, 1).GetEnumerator();
        }

        public void Show(string firstLine)
        {
            if (Visible)
                return;
            StartCoroutine(ShowAsync(firstLine));
        }

        public IEnumerator ShowAsync(string firstLine)
        {
            if (Visible)
                yield break;

            // Set before the tween so a second Show during the fade-in is rejected. Interactable
            // waits until the overlay is fully shown.
            Visible = true;
            textField.text = firstLine;
            yield return LeanTween.value(0, 1, 2).setOnUpdate(f => { Progress = f; }).GetEnumerator();
            CanvasGroup.interactable = true;
        }
    }
}
