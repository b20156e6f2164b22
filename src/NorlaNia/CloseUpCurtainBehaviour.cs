/*
 * Shows a dimmed screen capture with an optional CanvasGroup close-up panel on top, and fades both
 * in and out. Present captures the game camera into renderTex, sets Visible, and then either sets
 * the dimmer and panel to their final alphas or starts Run to tween from 0 to 1. Dismiss goes the
 * other way. Visible and Transitioning gate every call: presenting while visible or mid-tween, or
 * dismissing while hidden or mid-tween, does nothing and returns null. Run drives both alphas from
 * one progress value and, when it ends at 0, deactivates the panel, resets its alpha to 1, forgets
 * it and hides the dimmer.
 */
using System.Collections;
using NaughtyAttributes;
using ZalnoFen;
using UnityEngine;
using UnityEngine.UI;

namespace NorlaNia
{
    public class CloseUpCurtainBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake, so whichever instance ran Awake last is the one returned.
        /// </summary>
        public static CloseUpCurtainBehaviour Instance { get; private set; }
        
        public static readonly int sizePropertyId = Shader.PropertyToID("_Size");
    
        [SerializeField]
        private RenderTexture renderTex;
        [SerializeField]
        private RawImage dimImage;
    
        /// <summary>
        /// Dimmer alpha at full presentation. Progress scales it, so progress 0.5 with the default
        /// 0.5 gives an alpha of 0.25.
        /// </summary>
        [SerializeField] private float targetDimmerAlpha = 0.5f;
        [SerializeField] private float targetBlur = 2.0f;
        [SerializeField] private float tweenTime = 0.75f;
        [SerializeField] private LeanTweenType ease = LeanTweenType.easeInOutQuad;
    
        public bool Visible { get; private set; }
        public bool Transitioning { get; private set; }
        private Camera GameCamera => NorlaNiaGameCamera.Instance?.Camera;
        /// <summary>
        /// The panel tied to the current presentation. Dismiss and Run fade and deactivate this
        /// same panel, and it is cleared once dismissal finishes.
        /// </summary>
        private CanvasGroup associatedCloseup;

        /// <summary>
        /// Color is a struct returned by a property, so alpha is changed on a copy that is then
        /// written back. Assigning dimImage.color.a directly would not compile.
        /// </summary>
        private float BackAlpha {
            get => dimImage.color.a;
            set {
                var color = dimImage.color;
                color.a = value;
                dimImage.color = color;
            }
        }
    
        private void Awake()
        {
            Instance = this;
            // The dimmer stays off until the first Present enables it.
            dimImage.enabled = false;
        }

        protected void OnEnable()
        {
        }

        protected void OnDisable()
        {
        }

        [Button]
        public void Present()
        {
            Present(null);
        }

        public void PresentImmediate()
        {
            Present(null, false);
        }

        public void Present(CanvasGroup associatedCloseup)
        {
            Present(associatedCloseup, true);
        }

        public void PresentImmediate(CanvasGroup associatedCloseup)
        {
            Present(associatedCloseup, false);
        }
        
        public void Present(CanvasGroup associatedCloseup, bool animate)
        {
            this.PresentAsync(associatedCloseup, animate);
        }

        /// <summary>
        /// Present discards this Coroutine. Callers that need to wait should call PresentAsync and
        /// yield the result, which is null on the immediate and rejected paths.
        /// </summary>
        public Coroutine PresentAsync(CanvasGroup associatedCloseup, bool animate)
        {
            // Rejecting calls while visible or tweening means a second Present cannot recapture
            // the screen or restart a running fade.
            if (Transitioning || Visible) return null;
            this.associatedCloseup = associatedCloseup;
            
            // The capture is taken before dimImage and the close-up are enabled below.
            NorlaNiaGameCamera.Instance.ScreenShotInto(renderTex, true, false);
        
            // Visible turns true at the start of a fade-in, not at its end.
            Visible = true;
            if (animate)
            {
                // Both alphas are zeroed before enabling, so the first tween frame starts from
                // transparent rather than from a leftover value.
                BackAlpha = 0f;
                dimImage.enabled = true;
                
                if (associatedCloseup)
                {
                    associatedCloseup.alpha = 0f;
                    associatedCloseup.gameObject.SetActive(true);
                }

                // StartCoroutine runs Run synchronously up to its first yield, so Transitioning is
                // already true when this returns.
                return StartCoroutine(Run(0f, 1f));
            }
            else
            {
                BackAlpha = targetDimmerAlpha;
                if (associatedCloseup)
                {
                    associatedCloseup.alpha = 1f;
                    associatedCloseup.gameObject.SetActive(true);
                }
                dimImage.enabled = true;
            }

            return null;
        }
        
        [Button("Dismiss")]
        public void Dismiss()
        {
            Dismiss(true);
        }

        public void DismissImmediate()
        {
            Dismiss(false);
        }

        public void Dismiss(bool animate)
        {
            DismissAsync(animate);
        }

        public Coroutine DismissAsync(bool animate)
        {
            if (Transitioning || !Visible) return null;
        
            if (animate)
            {
                // The animated path leaves Visible true until Run's cleanup. Polling Visible
                // therefore tells a caller when dismissal has really finished.
                return StartCoroutine(Run(1f, 0f));
            }

            Visible = false;
            BackAlpha = 0f;
            
            if (associatedCloseup)
            {
                associatedCloseup.gameObject.SetActive(false);
                // The panel's alpha is restored to 1 after deactivation, so it sits inactive at
                // full opacity.
                associatedCloseup.alpha = 1f;
            }

            associatedCloseup = null;
            dimImage.enabled = false;

            return null;
        }

        /// <summary>
        /// from and to are progress values in 0..1. Presenting runs 0→1 and dismissing runs 1→0.
        /// </summary>
        private IEnumerator Run(float from, float to)
        {
            Transitioning = true;
            // setUseEstimatedTime makes LeanTween advance on real time, so the fade still runs
            // when Time.timeScale is 0.
            yield return new LeanTweenYieldInstruction(LeanTween.value(LeanTween.tweenEmpty, progress =>
                {
                    if (associatedCloseup)
                        associatedCloseup.alpha = progress;
                    BackAlpha = Mathf.Lerp(0f, targetDimmerAlpha, progress);
                }, from, to, tweenTime)
                .setEase(ease)
                .setUseEstimatedTime(true)
                .setOnComplete(() =>
                {
                    // On completion both alphas are set exactly to their end values, in case the
                    // last update stopped short of them.
                    if (associatedCloseup)
                        associatedCloseup.alpha = Mathf.Lerp(0f, 1f, to);
                    BackAlpha = Mathf.Lerp(0f, targetDimmerAlpha, to);
                }), true);
            // Cleared before cleanup. From here on, only Visible decides whether Present or
            // Dismiss is accepted.
            Transitioning = false;
            
            // A target of 0 means a dismissal. A finished fade-in leaves everything shown.
            if (to <= 0f)
            {
                if (associatedCloseup)
                {
                    associatedCloseup.gameObject.SetActive(false);
                    associatedCloseup.alpha = 1f;
                }
                
                associatedCloseup = null;
                dimImage.enabled = false;
                Visible = false;
            }
        }
    }
}
