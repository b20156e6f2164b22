/*
 * One clickable card of a card-picking game: a click passes the card's position and the card
 * itself to a PlayMakerFSM as variables and fires an event. PickWithValue flips it to a named
 * face, once only. Cards deactivate themselves in Awake, and OldestMaidHelper.DropCard shows them
 * again one by one.
 */
using System.Collections;
using UnityEngine;

namespace NorlaNia
{
    [RequireComponent(typeof(Animator), typeof(BoxCollider2D))]
    public class OldestMaidCard : MonoBehaviour
    {
        [SerializeField] private PlayMakerFSM gameFSM = default;
        [SerializeField] private OldestMaidCardPosition position = default;

        private Animator animator;
        private BoxCollider2D boxCollider2D;

        private Animator Animator => animator ? animator : animator = GetComponent<Animator>();
        private BoxCollider2D BoxCollider2D => boxCollider2D ? boxCollider2D : boxCollider2D = GetComponent<BoxCollider2D>();
        public OldestMaidCardPosition Position => position;
        public bool Picked { get; private set; }

        public IEnumerator PickWithValue(string value)
        {
            // Only the first call has an effect, and turning the collider off stops further
            // clicks.
            if (Picked) yield break;
            Picked = true;
            BoxCollider2D.enabled = false;
            Animator.SetTrigger(value.ToString());
            Animator.SetTrigger("Flip");
            // Waits while the card is in either back state, then until the current state has
            // played through once (normalizedTime reaching 1).
            while (Animator.GetCurrentAnimatorStateInfo(0).IsName("BACK-Hold") ||
                   Animator.GetCurrentAnimatorStateInfo(0).IsName("BACK") ||
                   Animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f - Mathf.Epsilon)
            {
                yield return null;
            }
        }

        public IEnumerator PickWithValue(OldestMaidCardValue value) => PickWithValue(value.ToString());

        /// <summary>
        /// Awake runs on first activation, so the card hides itself at scene start but is not
        /// hidden again when reactivated.
        /// </summary>
        private void Awake() => gameObject.SetActive(false);
        private void OnDisable() { }

        private void OnMouseUpAsButton()
        {
            // The variables are set before FIRE so the event's handler reads this click's values.
            gameFSM.FsmVariables.FindFsmEnum("clickedCardPosition").Value = position;
            gameFSM.FsmVariables.FindFsmObject("pickedCard").Value = this;
            gameFSM.SendEvent("FIRE");
        }

        private void OnMouseOver() { }
        private void OnMouseExit() { }
    }
}
