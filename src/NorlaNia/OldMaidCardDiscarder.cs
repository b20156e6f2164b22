/*
 * Holds a fixed row of card slots for cards put aside: Take blanks every slot and then shows the
 * given cards in the first slots, and DoDiscard blanks them all.
 */
using UnityEngine;

namespace NorlaNia
{
    public class OldMaidCardDiscarder : MonoBehaviour
    {
        [SerializeField] protected OldMaidCard[] discardThese;

        public virtual void Take(params Card[] cards)
        {
            for (int i = 0; i < discardThese.Length; ++i)
            {
                discardThese[i].CurrentCard = Card.UNASSIGNED;
            }
            // cards may not outnumber discardThese, or indexing past the array throws; slots
            // beyond cards.Length stay blank.
            for (int i = 0; i < cards.Length; ++i)
            {
                discardThese[i].CurrentCard = cards[i];
            }
        }

        public virtual void DoDiscard()
        {
            for (int i = 0; i < discardThese.Length; ++i)
            {
                discardThese[i].CurrentCard = Card.UNASSIGNED;
            }
        }
    }
}
