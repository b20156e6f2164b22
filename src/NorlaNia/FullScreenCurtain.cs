/*
 * Wraps a full-screen CanvasGroup and Image as a fade curtain, reached through the static Instance
 * set in Awake. Color, Alpha and Blocking pass straight through to the image colour and to the
 * group's alpha and raycast blocking. FadeIn, FadeOut and FadeTo each start a LeanTween alpha
 * tween on the group. Each returns a LeanTweenYieldInstruction that a coroutine can yield to wait
 * for the fade.
 */
using ZalnoFen;
using UnityEngine;
using UnityEngine.UI;

namespace NorlaNia
{
    public class FullScreenCurtain : MonoBehaviour
    {
        public static FullScreenCurtain Instance { get; private set; }
        
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private Image image;
    
        public Color Color
        {
            get => image.color;
            set => image.color = value;
        }
        
        public float Alpha
        {
            get => canvasGroup.alpha;
            set => canvasGroup.alpha = value;
        }
    
        public bool Blocking
        {
            get => canvasGroup.blocksRaycasts;
            set => canvasGroup.blocksRaycasts = value;
        }

        private void Awake()
        {
            Instance = this;
        }

        public LeanTweenYieldInstruction FadeIn(bool markBlocking = true, float time = 0.5f, LeanTweenType ease = LeanTweenType.easeInOutQuad)
        {
            var it = LeanTween.alphaCanvas(canvasGroup, 1, time)
                .setOnStart(() =>
                {
                    // Blocking is raised when the tween starts, so input is stopped for the whole
                    // fade-in, not only once the curtain is opaque.
                    if (markBlocking)
                        Blocking = true;
                }).setEase(ease);
            return new LeanTweenYieldInstruction(it, true);
        }

        public LeanTweenYieldInstruction FadeOut(bool unBlock = true, float time = 0.5f, LeanTweenType ease = LeanTweenType.easeInOutQuad)
        {
            var it = LeanTween.alphaCanvas(canvasGroup, 0, time)
                .setOnComplete(() =>
                {
                    // Blocking is lifted only on completion, so the curtain keeps catching input
                    // until it is fully transparent.
                    if (unBlock)
                        Blocking = false;
                }).setEase(ease);
            return new LeanTweenYieldInstruction(it, true);
        }
    
        public LeanTweenYieldInstruction FadeTo(float targetOpacity, float time = 0.5f, LeanTweenType ease = LeanTweenType.easeInOutQuad)
        {
            // FadeTo leaves Blocking as it is, whatever the target opacity.
            var it = LeanTween.alphaCanvas(canvasGroup, targetOpacity, time).setEase(ease);
            return new LeanTweenYieldInstruction(it, true);
        }
    }
}
