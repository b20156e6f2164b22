/*
 * Lets the player drag one jigsaw piece around its parent's local space and snap it into the slot
 * at the parent's origin. Start restores a saved placement from the data store, or puts the piece
 * at a random point inside the movement bounds. OnMouseDown records a grab offset, Update moves
 * the piece with the mouse, and OnMouseUp measures how far the drop is from the origin. A close
 * enough drop seats the piece with a tween, saves it to the data store and asks the owning
 * PuzzleRoot whether the puzzle is complete.
 */
using ZalnoFen;
using UnityEngine;

namespace NorlaNia
{
    public class PuzzleGamePiece : MonoBehaviour
    {
        [SerializeField]
        private Camera raycastCamera = null;
        [SerializeField]
        private NorlaNiaDataStore dataStore = null;
        [SerializeField]
        private BoxCollider2D constraints = null;
        [SerializeField]
        private PuzzleHelper helper = null;
        [SerializeField]
        private PuzzleRoot puzzle = null;
        [SerializeField]
        private int uniqueId = 0;
        /// <summary>
        /// Local-space rectangle the piece may occupy; it bounds both the random start position and
        /// every dragged position.
        /// </summary>
        [SerializeField]
        private Vector2 movementMinima = Vector3.zero;
        [SerializeField]
        private Vector2 movementMaxima = Vector3.zero;
        /// <summary>
        /// Added into the grab offset on mouse down and subtracted again each drag frame, so it
        /// cancels out of the piece's position.
        /// </summary>
        [SerializeField]
        private Vector2 precomputedOffset = Vector2.zero;
        private Vector2 offset = Vector2.zero;
        private SpriteMask mask = null;
        private Animator animator = null;
        private SpriteRenderer spriteRenderer = null;
        private bool dragging = false;
        private Vector3 startingCenter = Vector3.zero;
        private bool placed = false;
        private PolygonCollider2D collider2D = null;
        private Rigidbody2D rigidbody2D = null;
        private Vector2 mouseLocalPos = Vector2.zero;
        private SpriteMask Mask
        {
            get
            {
                // Unity's overloaded bool test treats a destroyed component as false, so the child
                // mask is fetched again when the field is null or destroyed; the lazy getters
                // below work the same way.
                return mask ?
                    mask :
                    mask = GetComponentInChildren<SpriteMask>();
            }
        }
        private Animator Animator
        {
            get
            {
                return animator ?
                    animator :
                    animator = GetComponent<Animator>();
            }
        }
        private SpriteRenderer SpriteRenderer
        {
            get
            {
                return spriteRenderer ?
                    spriteRenderer :
                    spriteRenderer = GetComponent<SpriteRenderer>();
            }
        }
        public int UniqueId
        {
            get
            {
                return uniqueId;
            }
        }
        public bool Placed
        {
            get
            {
                // Reads the data store on each access rather than the cached field, so pieces
                // sharing a uniqueId report the same state.
                return dataStore.PuzzlePiecePlaced(uniqueId);
            }
            set
            {
                if (value)
                {
                    dataStore.MarkPuzzlePlaced(uniqueId);
                    placed = true;
                }
                else
                {
                    Debug.LogError("No facility to unplace puzzle pieces!");
                }
            }
        }
        private PolygonCollider2D Collider2D
        {
            get
            {
                return collider2D ?
                    collider2D :
                    collider2D = GetComponent<PolygonCollider2D>();
            }
        }
        private Rigidbody2D Rigidbody2D
        {
            get
            {
                return rigidbody2D ?
                    rigidbody2D :
                    rigidbody2D = GetComponent<Rigidbody2D>();
            }
        }

        protected void Start()
        {
            placed = dataStore.PuzzlePiecePlaced(uniqueId);
            startingCenter = Collider2D.bounds.center;
            startingCenter.z = 0f;
            // A saved piece is seated at once without marking it again; an unplaced one gets a
            // random x and y within the bounds and keeps its depth.
            if (Placed)
                Seat(false);
            else
                transform.localPosition = new Vector3(Random.Range(movementMinima.x, movementMaxima.x),
                    Random.Range(movementMinima.y, movementMaxima.y),
                    transform.localPosition.z);
        }

        protected void Update()
        {
            if (dragging)
            {
                Vector3 mousePos = Input.mousePosition;
                Vector3 mousePoint = raycastCamera.ScreenToWorldPoint(mousePos);
                Vector3 mouseLocal = transform.parent.worldToLocalMatrix.MultiplyPoint(mousePoint);

                // The offset was stored as startPos + precomputedOffset - grabPoint, so this gives
                // startPos + (cursor - grabPoint) and the grabbed point stays under the cursor.
                // Example: a piece at (1, 2) grabbed at (1.5, 2.5), with the cursor now at (2, 3),
                // moves to (1.5, 2.5) before clamping.
                mouseLocal.x = Mathf.Clamp(mouseLocal.x - precomputedOffset.x + offset.x, movementMinima.x
                    , movementMaxima.x);
                mouseLocal.y = Mathf.Clamp(mouseLocal.y - precomputedOffset.y + offset.y, movementMinima.y,
                    movementMaxima.y);
                mouseLocal.z = transform.localPosition.z;
                transform.localPosition = mouseLocal;
            }
        }

        private void LateUpdate()
        {
            // While the piece is unplaced, each frame ends with its sprite set back to the
            // puzzle's shared default sprite.
            if (!Placed)
                SpriteRenderer.sprite = puzzle.DefaultSprite;
		}

        private System.Collections.IEnumerator RunAnimatedSeat(System.Action onComplete)
        {
            // Tweens the piece to the parent's origin over 0.333 seconds and only then runs the
            // callback, so completion is checked after the piece arrives.
            yield return LeanTween.moveLocal(gameObject, new Vector3(0f, 0f, transform.localPosition.z

                ), 0.333f).GetEnumerator();
            onComplete?.Invoke();
		}

        private void Seat(bool animate, bool mark = false, System.Action onComplete = null)
        {
            if (mark)
                Placed = true;
            // A seated piece gets no more mouse events, because OnMouseDown and OnMouseUp need an
            // enabled collider.
            GetComponent<Collider2D>().enabled = false;
            Mask.frontSortingLayerID = 0;
            Mask.frontSortingOrder = 1;
            Mask.backSortingLayerID = 0;
            Mask.backSortingOrder = 0;

            if (animate)
                StartCoroutine(RunAnimatedSeat(onComplete));
            else
            {
                transform.localRotation = Quaternion.identity;
                transform.localPosition = new Vector3(0f, 0f, transform.localPosition.z);
                onComplete?.Invoke();
            }
        }

        private void OnMouseDown()
        {
            if (!helper.Blocking && !Placed)
            {
                dragging = true;
                Vector3 mousePos = Input.mousePosition;
                Vector3 mousePoint = raycastCamera.ScreenToWorldPoint(mousePos);
                Vector3 mouseLocal = transform.parent.worldToLocalMatrix.MultiplyPoint(mousePoint);
                mouseLocalPos = mouseLocal;
                offset = (Vector2)transform.localPosition + precomputedOffset
                    - mouseLocalPos;
            }
        }

        private void OnMouseUp()
        {
            if (!Placed)
            {
                dragging = false;
                if (CheckPlaced())
                    Placed = true;
            }
        }

        private bool CheckPlaced()
        {
            if (!Placed)
            {
                // Snaps when the local position is within 0.33 of the origin. (0.2, 0.2) has
                // length 0.28 and seats; (0.3, 0.2) has length 0.36 and stays loose. Seat with
                // mark set saves the placement and calls CheckNowComplete after the tween.
                if (((Vector2)transform.localPosition).magnitude < 0.33f)
                {
                    Seat(true, true, () => puzzle.CheckNowComplete());
                }
            }
            return false;
        }
    }
}
