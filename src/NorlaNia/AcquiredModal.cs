/*
 * Shows a full-screen modal for a newly unlocked character medal or a found puzzle piece, and
 * pauses the game while it is up. The unlock methods record the unlock in the data store and only
 * start a show coroutine for first-time unlocks. The show and OK-clicked entry points start
 * coroutines that drive the chosen group's root Animator through its Visible bool. Visible is
 * shared by both groups: while it is true, further show requests return at once, and a dismiss
 * request does nothing unless it is true. The backdrop is a screenshot captured into the render
 * texture just before the modal appears.
 */
using System;
using System.Collections;
using System.Linq;
using NaughtyAttributes;
using ZalnoFen;
using Spine;
using UnityEngine;
using UnityEngine.UI;

namespace NorlaNia {
    public class AcquiredModal : MonoBehaviour {
#pragma warning disable 0649
        const float PreIntroX = -1434f;
        const float PostOutroX = 1443f;
        const float TargetX = 0f;

        [SerializeField]
        private NorlaNiaDataStore dataStore;
        [SerializeField]
        private RenderTexture renderTexture;
        [SerializeField]
        private RawImage backing;
        [SerializeField]
        private CanvasGroup puzzleGroup;
        [SerializeField]
        private CanvasGroup medalGroup;
        /// <summary>
        /// Inspector-editable pair linking a character to the controller that
        /// ControllerForCharacter assigns to the medal animator.
        /// </summary>
        [Serializable]
        public class CharToAnimatorMapping {
            public CollectibleCharacter character;
            public RuntimeAnimatorController animatorController;
        }
        [SerializeField]
        private CharToAnimatorMapping[] animatorMappings;

        [SerializeField]
        private Image medalImage;
        [SerializeField]
        private Animator medalAnimator;
#pragma warning restore 0649

        /// <summary>
        /// Set in Awake, so if several instances wake, the last one to wake is the one returned.
        /// </summary>
        public static AcquiredModal Instance { get; private set; }

        float previousTimeScale;
        CanvasGroup canvasGroup;

        /// <summary>
        /// Caches the component on first use, and fetches it again if the cached reference compares
        /// false, as a destroyed Unity object does.
        /// </summary>
        CanvasGroup CanvasGroup {
            get { return canvasGroup ? canvasGroup : (canvasGroup = GetComponent<CanvasGroup>()); }
        }

        /// <summary>
        /// Fetched again on every access rather than cached.
        /// </summary>
        Animator PuzzleRootAnimator {
            get { return puzzleGroup.GetComponent<Animator>(); }
        }

        Animator MedalRootAnimator {
            get { return medalGroup.GetComponent<Animator>(); }
        }

        float BackingAlpha {
            get { return backing.color.a; }
            set {
                backing.LeanSetColorA(value);
            }
        }

        public bool Visible { get; private set; }

        /// <summary>
        /// Starts invisible and non-blocking, so the modal neither shows nor swallows clicks until
        /// a show coroutine turns it on.
        /// </summary>
        void Awake() {
            Instance = this;
            CanvasGroup.alpha = 0;
            CanvasGroup.blocksRaycasts = false;
            CanvasGroup.interactable = false;
        }

        /// <summary>
        /// Captures the current frame into the render texture, using the game camera when one
        /// exists and the UI camera otherwise. It then resets the group's animator to hidden and
        /// activates the group. When the medal image is active, its animator is evaluated once with
        /// zero elapsed time so it already has a pose from the newly assigned controller.
        /// </summary>
        private void Prep(CanvasGroup group, Animator animator) {
            if (NorlaNiaGameCamera.Instance) {
                NorlaNiaGameCamera.Instance.ScreenShotInto(renderTexture, true);
            } else {
                UICameraBehaviour.Instance.ScreenShotInto(renderTexture);
            }

            animator.SetBool("Visible", false);
            group.gameObject.SetActive(true);
            if (medalImage.gameObject.activeInHierarchy) {
                medalAnimator.Update(0f);
            }
        }

        /// <summary>
        /// Inspector button that shows the Pat medal without reading or writing unlock data.
        /// </summary>
        [Button()]
        private void ForceRunGetPat() {
            ShowMedal(CollectibleCharacter.Pat);
        }

        /// <summary>
        /// Returns true only when it actually unlocked something; NONE and already-unlocked
        /// characters leave the store untouched. The store is marked before the modal shows, so a
        /// later call for the same character returns false even if this modal was skipped because
        /// another one was visible.
        /// </summary>
        public bool UnlockAndShowMedalIfNeeded(CollectibleCharacter character) {
            if (character != CollectibleCharacter.NONE &&
                !dataStore.PortraitUnlocked(character)
            ) {
                dataStore.MarkPortraitUnlocked(character);
                ShowMedal(character);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Ids of zero or less count as no piece. No id reaches the display, so every piece shows
        /// the same puzzle group.
        /// </summary>
        public bool UnlockAndShowPuzzleIfNeeded(int puzzleId) {
            if (puzzleId > 0 && !dataStore.FoundPuzzlePiece(puzzleId)) {
                dataStore.MarkFoundPuzzlePiece(puzzleId);
                ShowPuzzle();
                return true;
            }
            return false;
        }

        public void ShowMedal(CollectibleCharacter character) {
            StartCoroutine(ShowMedalAsync(character));
        }

        /// <summary>
        /// Sets the character's controller unless a modal is already up; if none is mapped it
        /// becomes null.
        /// </summary>
        public IEnumerator ShowMedalAsync(CollectibleCharacter character) {
            if (!Visible) medalAnimator.runtimeAnimatorController = ControllerForCharacter(character);
            return InternalShowMedal(medalGroup, MedalRootAnimator);
        }

        public void ShowPuzzle() {
            StartCoroutine(ShowPuzzleAsync());
        }

        public IEnumerator ShowPuzzleAsync() {
            return InternalShowMedal(puzzleGroup, PuzzleRootAnimator);
        }

        public void BadgeOKClicked() {
            StartCoroutine(InternalDismissMedal(medalGroup, MedalRootAnimator));
        }

        public void PuzzleOKClicked() {
            StartCoroutine(InternalDismissMedal(puzzleGroup, PuzzleRootAnimator));
        }

        /// <summary>
        /// Visible is set before the first yield, so any show request arriving later bails out. The
        /// pause requested here is released exactly once, in InternalDismissMedal. Buttons stay
        /// non-interactable until the animator's base layer reaches the state named Show, so an OK
        /// click cannot start a dismiss during the intro.
        /// </summary>
        IEnumerator InternalShowMedal(CanvasGroup group, Animator animator) {
            if (Visible) {
                yield break;
            }

            NorlaNiaStateMachine.Instance.RequestPause();

            Visible = true;
            Prep(group, animator);
            CanvasGroup.blocksRaycasts = true;
            // The backdrop starts fully transparent and tweens to opaque white over 0.25 s. It
            // uses estimated (unscaled) time, so Time.timeScale does not affect it.
            backing.color = new Color(1, 1, 1, 0);
            CanvasGroup.alpha = 1;
            animator.SetBool("Visible", true);
            LeanTween.color(backing.rectTransform, Color.white, 0.25f).setUseEstimatedTime(true);
            while (!animator.GetCurrentAnimatorStateInfo(0).IsName("Show")) {
                yield return null;
            }
            Debug.Log("Show signaled done via enumerator");
            CanvasGroup.interactable = true;
        }

        /// <summary>
        /// Reverses the show: input is disabled first, then the animator's Visible bool is cleared
        /// and the coroutine waits for the base layer to reach Wait. After that it releases the
        /// pause, fades the whole canvas to zero over 0.25 s, and deactivates the group. Visible is
        /// cleared last, so no new modal can start until the fade has finished.
        /// </summary>
        public IEnumerator InternalDismissMedal(CanvasGroup group, Animator animator) {
            if (!Visible) {
                yield break;
            }

            CanvasGroup.interactable = false;
            animator.SetBool("Visible", false);
            while (!animator.GetCurrentAnimatorStateInfo(0).IsName("Wait")) {
                yield return null;
            }

            NorlaNiaStateMachine.Instance.RequestUnPause();
            yield return LeanTween.alphaCanvas(CanvasGroup, 0, 0.25f).GetEnumerator();
            group.gameObject.SetActive(false);
            CanvasGroup.blocksRaycasts = false;
            Visible = false;
        }


        [Button()]
        private void DebugFillRenderTexture() {
            renderTexture.ColorFill(new Color(1, 0, 1, 1));
        }

        /// <summary>
        /// Returns the controller of the first mapping whose character matches, or null if none
        /// does; with duplicate entries, the earlier one wins.
        /// </summary>
        private RuntimeAnimatorController ControllerForCharacter(CollectibleCharacter character) {
            return animatorMappings.Where(m => m.character == character).FirstOrDefault()?.animatorController;
        }
    }
}
