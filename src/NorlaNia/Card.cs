using System.Linq;

namespace NorlaNia
{
    /// <summary>
    /// A playing card: the suit in the low three bits, the rank (the sprite index within the suit)
    /// above them.
    /// </summary>
    public enum Card
    {
        UNASSIGNED = 0,
        Joker = 0x7
    }

    public enum CardSuit
    {
        NONE,
        Clubs,
        Diamonds,
        Hearts,
        Spades
    }

    public static class CardUtils
    {
        // Ranks by sprite index: ace, two to ten, jack, queen, king.
        private const int RankCount = 13;

        public static Card[] ClubCards { get { return Suit(CardSuit.Clubs, 0, RankCount); } }
        public static Card[] DiamondCards { get { return Suit(CardSuit.Diamonds, 0, RankCount); } }
        public static Card[] HeartCards { get { return Suit(CardSuit.Hearts, 0, RankCount); } }
        public static Card[] SpadeCards { get { return Suit(CardSuit.Spades, 0, RankCount); } }

        public static Card[] ClubNumberCards { get { return Suit(CardSuit.Clubs, 1, 9); } }
        public static Card[] DiamondNumberCards { get { return Suit(CardSuit.Diamonds, 1, 9); } }
        public static Card[] HeartNumberCards { get { return Suit(CardSuit.Hearts, 1, 9); } }
        public static Card[] SpadeNumberCards { get { return Suit(CardSuit.Spades, 1, 9); } }

        /// <summary>
        /// Two real cards of the same rank; empty slots and the joker never pair.
        /// </summary>
        public static bool IsPair(Card a, Card b)
        {
            if (a == Card.UNASSIGNED || b == Card.UNASSIGNED || a == Card.Joker || b == Card.Joker)
            {
                return false;
            }
            return ((int)a >> 3) == ((int)b >> 3);
        }

        private static Card[] Suit(CardSuit suit, int firstRank, int count)
        {
            return Enumerable.Range(firstRank, count).Select(rank => (Card)((rank << 3) | (int)suit)).ToArray();
        }
    }
}
