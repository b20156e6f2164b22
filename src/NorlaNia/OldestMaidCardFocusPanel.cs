/*
 * Shows one card image over a blurred background. Showing fades the image in while the blur rises
 * to BlurSize; hiding reverses both and then deactivates the panel.
 */
using System.Collections;
using ZalnoFen;
using UnityEngine;
using UnityEngine.UI;

namespace NorlaNia
{
    [RequireComponent(typeof(BlurBehaviour))]
    public class OldestMaidCardFocusPanel : MonoBehaviour
    {
        public const float FadeTime = 0.333f;
        public const float BlurSize = 2f;

        [SerializeField] private Image cardImage = default;

        private BlurBehaviour blur;

        private BlurBehaviour Blur => blur ? blur : blur = GetComponent<BlurBehaviour>();
        public float ImageAlpha { get => cardImage.color.a; set { var c = cardImage.color; c.a = value; cardImage.color = c; } }

        public void SetSprite(Sprite sprite)
        {
            cardImage.sprite = sprite;
        }

        public IEnumerator ShowWithSprite(Sprite sprite, bool animate = true)
        {
            // Not an iterator, so the reset and activation happen at the call. Starting from zero
            // blur and alpha makes each show fade in from nothing, and animate false gives a
            // duration of 0.
            Blur.BlurAmount = 0f;
            ImageAlpha = 0f;
            gameObject.SetActive(true);
            cardImage.sprite = sprite;
            return Blur.BlurAsync(BlurSize, animate ? FadeTime : 0f, null,
                                  (t, blur) => { ImageAlpha = t; },
                                  LeanTweenType.easeInOutQuad);
        }

        public IEnumerator Hide(bool animate = true)
        {
            // Alpha follows 1 - t so the image fades out as the blur drops; only Hide passes the
            // callback that deactivates the panel.
            return Blur.BlurAsync(0f, animate ? FadeTime : 0f,
                                  () => gameObject.SetActive(false),
                                  (t, blur) => { ImageAlpha = 1f - t; },
                                  LeanTweenType.easeInOutQuad);
        }
    }
}
