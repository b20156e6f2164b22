/*
 * Shows a detail card for a family tree peg over a screenshot of the scene, and dismisses it.
 * ShowAsync stops the camera panner, captures the camera into renderTexture, copies the peg's
 * animator controller, sprite, name, age and occupation, and fades the card in over half a second.
 * DismissAsync fades it out, then turns the panner back on. Visible and Animating guard both
 * directions. Blocking, true during either, lets pegs refuse drags while the card is up or moving.
 */
using System.Collections;
using ZalnoFen;
using UnityEngine;
using UnityEngine.UI;

namespace NorlaNia
{
    [RequireComponent(typeof(CanvasGroup))]
    public class FamilyTreeDetailView : MonoBehaviour
    {
        public static FamilyTreeDetailView Instance { get; private set; }
        # pragma warning disable

        [SerializeField] PlayMakerFSM cameraPanner;
        [SerializeField] RenderTexture renderTexture;
        [SerializeField] RawImage backing;
        [SerializeField] GameObject medalRoot;
        [SerializeField] Image medalImage;
        [SerializeField] Animator medalAnimator;
        [SerializeField] Animator cardAnimator;
        [SerializeField] Text nameText;
        [SerializeField] Text ageText;
        [SerializeField] Text occupationText;
        CanvasGroup canvasGroup;

        /// <summary>
        /// Fetched lazily; RequireComponent ensures a CanvasGroup exists.
        /// </summary>
        CanvasGroup CanvasGroup
            => canvasGroup ? canvasGroup : canvasGroup = GetComponent<CanvasGroup>();

        public bool Visible { get; private set; }
        bool Animating { get; set; }
        public bool Blocking => Visible || Animating;

        float BackingImageAlpha
        {
            get => backing.color.a;
            set
            {
                var c = backing.color;
                c.a = value;
                backing.color = c;
            }
        }

        float CanvasGroupAlpha
        {
            get => CanvasGroup.alpha;
            set => CanvasGroup.alpha = value;
        }

        /// <summary>
        /// Runs in Awake, so Instance and the hidden state exist before pegs' Start methods or
        /// clicks reach them.
        /// </summary>
        void Awake()
        {
            Instance = this;
            CanvasGroup.alpha = 0;
            CanvasGroup.interactable = false;
            CanvasGroup.blocksRaycasts = false;
        }

        public void BackingClicked()
        {
            Dismiss();
        }

        public void Dismiss()
        {
            if (Animating || !Visible)
                return;
            StartCoroutine(DismissAsync());
        }

        public void Show(FamilyTreePeg requester, bool firstShow)
        {
            if (Animating || Visible)
                return;
            StartCoroutine(ShowAsync(requester, firstShow));
        }

        public IEnumerator DismissAsync()
        {
            // Repeats Dismiss's guard because callers can yield on this coroutine directly.
            if (Animating || !Visible)
                yield break;
            Animating = true;
            CanvasGroup.interactable = false;
            yield return LeanTween.alphaCanvas(CanvasGroup, 0, 0.5f).GetEnumerator();
            // Raycasts stay blocked until the fade ends, so clicks don't reach the scene beneath
            // mid-fade.
            CanvasGroup.blocksRaycasts = false;
            Animating = false;
            Visible = false;
            cameraPanner.SendEvent("ACTIVATE");
        }

        public IEnumerator ShowAsync(FamilyTreePeg requester, bool firstShow)
        {
            if (Animating || Visible)
                yield break;

            cameraPanner.SendEvent("DEACTIVATE");
            Visible = true;
            Animating = true;
            CanvasGroup.alpha = 0;
            // Blocks input from the start. A backing click during the fade-in is dropped by
            // Dismiss because Animating is still true.
            CanvasGroup.blocksRaycasts = true;
            NorlaNiaGameCamera.Instance.ScreenShotInto(renderTexture, true, false);

            var anim = requester.Animator.runtimeAnimatorController;
            medalAnimator.runtimeAnimatorController = anim;
            medalImage.sprite = requester.Sprite;
            nameText.text = requester.FamilyName;
            ageText.text = requester.Age;
            occupationText.text = requester.Occupation;

            yield return LeanTween.alphaCanvas(CanvasGroup, 1, 0.5f).GetEnumerator();
            CanvasGroup.interactable = true;
            Animating = false;
        }
    }
}
