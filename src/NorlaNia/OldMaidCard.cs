/*
 * Drives one card slot of an Old Maid hand. It shows a face or a back through a sprite renderer,
 * plays the "Pull" clip forward to take a card out and backwards to put one in, and moves the slot
 * back to the pose cached in Awake. Setting CurrentCard is where the sprite is swapped and
 * visibility and clicking are switched, and Pull, PullAsPair and Push all go through it. Push
 * plays the clip reversed and then sets it back to forward at the end, so a later Pull starts from
 * the beginning.
 */
using System.Collections;
using ZalnoFen;
using UnityEngine;

namespace NorlaNia
{
    public class OldMaidCard : MonoBehaviour
    {
        /// <summary>
        /// Clip names looked up on this object's Animation; OldMaidGameHelper also plays
        /// AnimClipName on its own card roots.
        /// </summary>
        public const string AnimClipName = "Pull";
        public const string HighlightClipName = "PullHighlight";

        [SerializeField] private bool showCardBack = false;
        [SerializeField] private SpriteRenderer spriteRenderer = default;
        [SerializeField] private OldMaidHand hand = default;
        [SerializeField] private OldMaidGameHelper gameHelper = default;

        /// <summary>
        /// Pose captured in Awake: the Euler form is the tween target for
        /// RestoreInitialTransformAsync, and the quaternion is used for the immediate restore.
        /// </summary>
        private Vector3 startingPosition;
        private Vector3 startingRotEuler;
        private Quaternion startingRotation;
        private Collider2D collider;
        private Animation animation;

        private Card currentCard;

        /// <summary>
        /// Lazily cached lookups; Unity's bool conversion treats a destroyed component as false, so
        /// a destroyed one is fetched again.
        /// </summary>
        private Collider2D Collider => collider ? collider : collider = GetComponent<Collider2D>();
        private Animation Animation => animation ? animation : animation = GetComponent<Animation>();

        /// <summary>
        /// Reads the slot number from the GameObject name after its first four characters, e.g. a
        /// slot named Card7 gives 7; a name with no number after the fourth character throws.
        /// </summary>
        public int Index => int.Parse(name.Substring(4));

        public SpriteRenderer Display => spriteRenderer;

        public Card CurrentCard
        {
            get
            {
                return currentCard;
            }
            set
            {
                currentCard = value;
                // UNASSIGNED empties the slot: no sprite, and renderer and collider off so it
                // can't be clicked. The collider field is read directly, so it is switched only
                // once Awake has cached it.
                if (value == Card.UNASSIGNED)
                {
                    spriteRenderer.enabled = false;
                    spriteRenderer.sprite = null;
                    if (collider)
                    {
                        collider.enabled = false;
                    }
                }
                else
                {
                    spriteRenderer.enabled = true;
                    if (collider)
                    {
                        collider.enabled = true;
                    }
                    // With showCardBack set, the face sprite is never looked up, so the back shows
                    // whatever the card is.
                    if (showCardBack)
                    {
                        spriteRenderer.sprite = gameHelper.CardBack;
                    }
                    else
                    {
                        if (gameHelper)
                        {
                            var sprite = gameHelper.GetSpriteFor(currentCard);
                            // A missing sprite is still assigned, leaving an enabled but blank
                            // renderer.
                            if (sprite == null)
                            {
                                Debug.LogError("Cannot resolve sprite for card " + currentCard);
                            }
                            spriteRenderer.sprite = sprite;
                        }
                        else
                        {
                            Debug.LogError("No OldMaidGameHelper provided to OldMaidCard; bailing!");
                        }
                    }
                }
            }
        }

        protected void Awake()
        {
            Transform trans = GetComponent<Transform>();
            collider = GetComponent<Collider2D>();
            startingPosition = trans.localPosition;
            startingRotation = trans.localRotation;
            startingRotEuler = trans.localEulerAngles;
            startingRotation = trans.localRotation;
        }

        protected void LateUpdate()
        {
        }

        public void StopAnimation()
        {
            Animation.Stop();
        }

        /// <summary>
        /// Not an iterator, so both tweens start when this is called, running over time seconds
        /// with a quadratic ease-out; the two tween enumerators are combined into one object to
        /// yield.
        /// </summary>
        public IEnumerator MoveToPackCoords(Vector3 pos, Vector3 rotEuler, float time = 0.333f)
        {
            var rot = LeanTween.rotateLocal(gameObject, rotEuler, time)
                .setUseTwelveFps(true)
                .setEase(LeanTweenType.easeOutQuad);
            var mov = LeanTween.moveLocal(gameObject, pos, time)
                .setUseTwelveFps(true)
                .setEase(LeanTweenType.easeOutQuad);

            return new CompositeTerminableInstruction(rot.GetEnumerator(), mov.GetEnumerator());
        }

        /// <summary>
        /// Snaps to the parent's origin with no rotation before tweening, so the slot always moves
        /// in from the origin to its Awake pose; the snap happens at the call, not when the
        /// enumerator is advanced.
        /// </summary>
        public IEnumerator RestoreInitialTransformAsync(float time = 0.333f)
        {
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            return MoveToPackCoords(startingPosition, startingRotEuler, time);
        }

        /// <summary>
        /// Stops the clip first so a playing animation doesn't overwrite the restored pose on the
        /// next frame.
        /// </summary>
        public void RestoreInitialTransformImmediate()
        {
            Animation.Stop();
            Transform trans = GetComponent<Transform>();

            trans.localPosition = startingPosition;
            trans.localRotation = startingRotation;
        }

        /// <summary>
        /// Zeroes only the sprite renderer's own transform; the slot's transform is left alone.
        /// </summary>
        public void ResetDisplay()
        {
            spriteRenderer.transform.localPosition = Vector3.zero;
            spriteRenderer.transform.localRotation = Quaternion.identity;
        }

        public virtual IEnumerator Pull()
        {
            // Forces forward playback from the start, since Push runs the clip reversed until it
            // finishes.
            Animation[AnimClipName].speed = 1;
            Animation[AnimClipName].normalizedTime = 0;
            Animation.Play(AnimClipName);
            while (Animation.IsPlaying(AnimClipName))
            {
                yield return null;
            }
            // Hiding before Stop keeps the rewind done by Stop out of view. Afterwards the
            // renderer is enabled again, but the setter has already cleared its sprite, so the
            // slot shows nothing while its collider is off.
            Display.enabled = false;
            Animation.Stop();
            CurrentCard = Card.UNASSIGNED;
            Display.enabled = true;
            RestoreInitialTransformImmediate();
        }

        /// <summary>
        /// Same ending as Pull but with the highlight clip; unlike Pull, it leaves the Pull clip's
        /// speed and time untouched.
        /// </summary>
        public IEnumerator PullAsPair()
        {
            Animation.Stop();
            Animation.Play(HighlightClipName);
            while (Animation.IsPlaying(HighlightClipName))
            {
                yield return null;
            }

            Display.enabled = false;
            Animation.Stop();
            CurrentCard = Card.UNASSIGNED;
            Display.enabled = true;
            RestoreInitialTransformImmediate();
        }

        public virtual IEnumerator Push(Card card)
        {
            // Runs the Pull clip in reverse, starting from its last frame.
            Animation[AnimClipName].speed = -1;
            Animation[AnimClipName].normalizedTime = 1;
            CurrentCard = card;
            // The card is assigned before play but kept hidden for one frame, so the first frame
            // drawn already shows the clip's end pose rather than the resting one.
            Display.enabled = false;
            Animation.Play(AnimClipName);
            yield return null;
            Display.enabled = true;
            while (Animation.IsPlaying(AnimClipName))
            {
                yield return null;
            }
            // Puts forward playback back so a later Pull or a direct Play starts from the
            // beginning.
            Animation[AnimClipName].speed = 1;
            Animation[AnimClipName].normalizedTime = 0;
            Animation.Stop();

        }

        public void StartDrag() { }

        public void StopDrag() { }

        /// <summary>
        /// Editor-time fallback that takes the SpriteRenderer on this GameObject when none is
        /// assigned.
        /// </summary>
        protected void OnValidate()
        {
            if (spriteRenderer == null)
            {
                spriteRenderer = GetComponent<SpriteRenderer>();
            }
        }
    }
}
