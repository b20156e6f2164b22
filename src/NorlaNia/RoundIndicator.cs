/*
 * Shows a sprite for a game phase (get ready, rounds one to three, or MartyTime). It makes its
 * CanvasGroup visible, fires the animator's Go trigger, and waits until the animator has passed
 * through Run and returned to Wait before hiding again. Visibility comes only from CanvasGroup
 * alpha, so a request made while one is showing completes immediately without showing anything.
 * Callers can yield the returned IEnumerator, start it with ShowSelf or ShowAsync, or use the
 * inspector buttons.
 */
using System;
using System.Collections;
using NaughtyAttributes;
using ZalnoFen;
using UnityEngine;
using UnityEngine.UI;

namespace NorlaNia {
    [RequireComponent(typeof(Animator))]
    [RequireComponent(typeof(CanvasGroup))]
    public class RoundIndicator : MonoBehaviour {
        public static RoundIndicator Instance { get; private set; }

        [SerializeField] private Image image;
        [SerializeField] private Sprite getReadySprite;
        [SerializeField] private Sprite roundOneSprite;
        [SerializeField] private Sprite roundTwoSprite;
        [SerializeField] private Sprite roundThreeSprite;
        [SerializeField] private Sprite martyTimeSprite;

        private Animator animator;
        /// <summary>
        /// Fetched lazily, so ShowForPhase works even if it runs before Awake has cached anything.
        /// </summary>
        private Animator Animator {
            get {
                if (!animator) {
                    return animator = GetComponent<Animator>();
                }

                return animator;
            }
        }

        private CanvasGroup canvasGroup;

        private CanvasGroup CanvasGroup {
            get {
                if (!canvasGroup) {
                    return canvasGroup = GetComponent<CanvasGroup>();
                }

                return canvasGroup;
            }
        }

        public bool Visible => CanvasGroup.alpha > 0;

        /// <summary>
        /// NaughtyAttributes Button exposes these private methods as inspector buttons that start a
        /// phase directly.
        /// </summary>
        [Button]
        private void TryGetReady() {
            StartCoroutine(ShowForPhase(RoundIndicatorPhase.GetReady));
        }

        [Button]
        private void TryRoundOne() {
            StartCoroutine(ShowForPhase(RoundIndicatorPhase.RoundOne));
        }

        [Button]
        private void TryRoundTwo() {
            StartCoroutine(ShowForPhase(RoundIndicatorPhase.RoundTwo));
        }

        [Button]
        private void TryRoundThree() {
            StartCoroutine(ShowForPhase(RoundIndicatorPhase.RoundThree));
        }


        /// <summary>
        /// Starts hidden and not blocking raycasts, which also makes Visible false for the first
        /// request.
        /// </summary>
        protected void Awake() {
            Instance = this;

            CanvasGroup.alpha = 0;
            CanvasGroup.blocksRaycasts = false;
        }

        public IEnumerator ShowMartyTime() {
            return ShowForPhase(RoundIndicatorPhase.MartyTime);
        }

        public IEnumerator ShowGetReady() {
            return ShowForPhase(RoundIndicatorPhase.GetReady);
        }

        /// <summary>
        /// Zero-based mapping: round 0 shows RoundOne and round 2 shows RoundThree. Any other value
        /// returns null instead of an enumerator.
        /// </summary>
        public IEnumerator ShowForRoundWhereZeroIsOne(int round) {
            switch (round) {
                case 0:
                    return ShowForPhase(RoundIndicatorPhase.RoundOne);
                case 1:
                    return ShowForPhase(RoundIndicatorPhase.RoundTwo);
                case 2:
                    return ShowForPhase(RoundIndicatorPhase.RoundThree);
                default:
                    return null;
            }
        }

        /// <summary>
        /// One-based counterpart: round 1 shows RoundOne. Values such as 0 or 4 return null.
        /// </summary>
        public IEnumerator ShowForRoundWhereOneIsOne(int round) {
            switch (round) {
                case 1:
                    return ShowForPhase(RoundIndicatorPhase.RoundOne);
                case 2:
                    return ShowForPhase(RoundIndicatorPhase.RoundTwo);
                case 3:
                    return ShowForPhase(RoundIndicatorPhase.RoundThree);
                default:
                    return null;
            }
        }

        public void ShowSelf(RoundIndicatorPhase phase) {
            StartCoroutine(ShowForPhase(phase));
        }

        public Coroutine ShowAsync(RoundIndicatorPhase phase, Action onComplete = null) {
            return StartCoroutine(ShowForPhase(phase, onComplete));
        }

        public IEnumerator ShowForPhase(RoundIndicatorPhase phase, Action onComplete = null) {
            // onComplete is still invoked on this early exit, so callers waiting on the callback
            // are not left hanging.
            if (Visible) {
                onComplete?.Invoke();
                yield break;
            }

            CanvasGroup.alpha = 1;
            CanvasGroup.blocksRaycasts = true;

            image.sprite = GetSpriteFor(phase);

            Animator.SetTrigger("Go");

            // Waiting for Run first means the later Wait check cannot succeed on the state the
            // animator is in before Go is taken.
            while (!Animator.GetCurrentAnimatorStateInfo(0).IsName("Run")) {
                yield return null;
            }

            while (!Animator.GetCurrentAnimatorStateInfo(0).IsName("Wait")) {
                yield return null;
            }

            CanvasGroup.alpha = 0;
            CanvasGroup.blocksRaycasts = false;

            onComplete?.Invoke();
        }

        /// <summary>
        /// Unknown phases log a warning and leave the image with no sprite.
        /// </summary>
        private Sprite GetSpriteFor(RoundIndicatorPhase phase) {
            switch (phase) {
                case RoundIndicatorPhase.GetReady:
                    return getReadySprite;
                case RoundIndicatorPhase.RoundOne:
                    return roundOneSprite;
                case RoundIndicatorPhase.RoundTwo:
                    return roundTwoSprite;
                case RoundIndicatorPhase.RoundThree:
                    return roundThreeSprite;
                case RoundIndicatorPhase.MartyTime:
                    return martyTimeSprite;
                default:
                    Debug.LogWarning("Bad phase: " + phase);
                    return null;
            }
        }
    }
}
