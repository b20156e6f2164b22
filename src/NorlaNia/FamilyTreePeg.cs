/*
 * A draggable portrait peg on the family tree. Start hides it if its character is locked, snaps it
 * to its target if the data store marks it placed, and otherwise hands it to physics. While the
 * mouse is held, Update moves it with the pointer. A drop close enough to targetPosition seats it,
 * marks it placed and, after a 1.2-second star animation, opens FamilyTreeDetailView. A farther
 * drop returns it to physics.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace NorlaNia
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class FamilyTreePeg : MonoBehaviour
    {
        /// <summary>
        /// Static, so one seat animation stops every peg from being grabbed.
        /// </summary>
        public static bool SomeoneElseIsAnimating;
        SpriteRenderer spriteRenderer;
        # pragma warning disable

        [SerializeField] Camera raycastCamera;
        [SerializeField] CollectibleCharacter associatedCharacter;
        [SerializeField] Animator starAnimator;

        [SerializeField] Vector3 targetPosition;
        [SerializeField] Vector3 startingScale;
        [SerializeField] NorlaNiaDataStore dataStore;

        // config:
        public const float TargetDistance = 0.5f;
        Animator animator;

        public SpriteRenderer SpriteRenderer
            => spriteRenderer ? spriteRenderer : spriteRenderer = GetComponent<SpriteRenderer>();

        /// <summary>
        /// Its controller is copied onto the detail view's medal.
        /// </summary>
        public Animator Animator
            => animator ? animator : animator = GetComponent<Animator>();

        bool dragging;
        Rigidbody2D rigidbody2D;
        Rigidbody2D Rigidbody2D => rigidbody2D ? rigidbody2D : rigidbody2D = GetComponent<Rigidbody2D>();

        [ShowAssetPreview()]
        [SerializeField] Sprite characterSprite;
        [SerializeField] string characterName;
        [SerializeField] string characterAge;

        [ResizableTextArea]
        [SerializeField] string characterOccupation;

        public Sprite Sprite => characterSprite;
        public string FamilyName => characterName;
        public string Occupation => characterOccupation;
        public string Age => characterAge;

        bool Unlocked => dataStore.PortraitUnlocked(associatedCharacter);

        /// <summary>
        /// Backed by the data store keyed by associatedCharacter rather than a field, so placement
        /// persists beyond this object.
        /// </summary>
        public bool Placed
        {
            get => dataStore.PortraitPlaced(associatedCharacter);
            private set
            {
                if (value)
                    dataStore.MarkPortraitPlaced(associatedCharacter);
                else
                    Debug.LogError("No method to un-set a portair as placed (yet)");
            }
        }

        protected void Start()
        {
            dragging = false;
            if (!dataStore.PortraitUnlocked(associatedCharacter))
                gameObject.SetActive(false);
            else if (Placed)
                // we reapply these settings here because if the game was
                // resumed from a save point, they all get reset! ;turu;
                Seat(false);
            else
                Rigidbody2D.isKinematic = false;
        }

        protected void Update()
        {
            if (!dragging)
                return;
            // Converts the pointer to world space through raycastCamera, then into the parent's
            // local space, keeping the peg's own z.
            var mousePos = Input.mousePosition;
            var world = raycastCamera.ScreenToWorldPoint(mousePos);
            var local = transform.parent.worldToLocalMatrix.MultiplyPoint(world);
            local.z = transform.localPosition.z;
            transform.localPosition = local;
        }

        void OnMouseDown()
        {
            if (!Placed && !SomeoneElseIsAnimating && !FamilyTreeDetailView.Instance.Blocking)
            {
                // Kinematic with zeroed velocities so physics can't fight the drag, while the
                // rotation tweens upright.
                Rigidbody2D.isKinematic = true;
                Rigidbody2D.velocity = Vector2.zero;
                Rigidbody2D.angularVelocity = 0;
                LeanTween.rotateLocal(gameObject, Vector3.zero, 0.333f);
                dragging = true;
            }
        }

        void OnMouseUp()
        {
            dragging = false;
            // An unplaced peg dropped off target goes back to physics.
            if (!Placed && !CheckPlaced())
            {
                Rigidbody2D.isKinematic = false;
            }
        }

        bool CheckPlaced()
        {
            if (Placed)
                // it might be true if it was placed before
                return false;
            // Distance is measured in local space. With the target at the origin, a drop at (0.3,
            // 0.3) is about 0.42 away and seats. A drop at (0.4, 0.4) is about 0.57 away and
            // falls.
            if (Vector3.Distance(transform.localPosition, targetPosition) >= TargetDistance)
                return false;
            // Opens the card with firstShow true only after the seat animation finishes.
            Seat(true, true, () => { FamilyTreeDetailView.Instance.Show(this, true); });
            return true;
        }

        void Seat(bool animate, bool mark = false, System.Action onComplete = null)
        {
            // Marking comes first, so Placed is already true while the seat animates.
            if (mark)
                MarkPlaced();
            Rigidbody2D.isKinematic = true;
            SpriteRenderer.sortingOrder = 3;
            if (animate)
                StartCoroutine(RunAnimatedSeat(onComplete));
            else
            {
                // The unanimated path snaps rotation, position and scale. The animated path never
                // touches scale.
                transform.localRotation = Quaternion.identity;
                transform.localPosition = targetPosition;
                transform.localScale = startingScale;
            }
        }

        IEnumerator RunAnimatedSeat(System.Action onComplete)
        {
            // The flag is held for 1.2 seconds, longer than the 0.333-second move and rotate
            // tweens.
            SomeoneElseIsAnimating = true;
            LeanTween.moveLocal(gameObject, targetPosition, 0.333f);
            LeanTween.rotateLocal(gameObject, Vector3.zero, 0.333f);
            starAnimator.gameObject.SetActive(true);
            yield return new WaitForSeconds(1.2f);
            starAnimator.gameObject.SetActive(false);
            SomeoneElseIsAnimating = false;
            onComplete?.Invoke();
        }

        [Button]
        void MarkUnlocked()
        {
            dataStore.MarkPortraitUnlocked(associatedCharacter);
        }

        [Button]
        void MarkPlaced()
        {
            dataStore.MarkPortraitPlaced(associatedCharacter);
        }

        /// <summary>
        /// Editor button: records the current local position and scale as the seated target.
        /// </summary>
        [Button]
        void StoreTransformProps()
        {
            targetPosition = transform.localPosition;
            startingScale = transform.localScale;
        }

        /// <summary>
        /// Clicking an already placed peg reopens its card with firstShow false.
        /// </summary>
        void OnMouseUpAsButton()
        {
            if (Placed)
                FamilyTreeDetailView.Instance.Show(this, false);
        }
    }
}
