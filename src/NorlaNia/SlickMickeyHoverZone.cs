/*
 * Turns mouse hover over its collider into one animator bool on the helper, chosen by isQueen:
 * queen zones drive HoveringQueen, all others drive HoveringNotQueen.
 */
using NaughtyAttributes;
using UnityEngine;

namespace NorlaNia
{
    [RequireComponent(typeof(Collider2D))]
    public class SlickMickeyHoverZone : MonoBehaviour
    {
        [SerializeField]
        protected SlickMickeyCard card;

        [SerializeField]
        protected SlickMickeyHelper helper;

        [SerializeField]
        protected bool isQueen;

        private void Update()
        {
        }

        private void OnEnable()
        {
        }

        private void OnDisable()
        {
            // Clearing on disable keeps the bool from staying true once the zone stops getting
            // mouse events.
            this.SetState(false);
        }

        private void OnMouseExit()
        {
            this.SetState(false);
        }

        private void OnMouseOver()
        {
            // Sets the bool to true on every frame the pointer stays over the collider, in
            // addition to OnMouseEnter.
            this.SetState(true);
        }

        private void OnMouseEnter()
        {
            this.SetState(true);
        }

        protected void SetState(bool state)
        {
            if (this.isQueen)
            {
                this.helper.HoveringQueen(state);
            }
            else
            {
                this.helper.HoveringNotQueen(state);
            }
        }
    }
}
