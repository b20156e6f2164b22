/*
 * Holds the scene's cards, the lookup from card values to sprites, and the dealer. Dealing runs
 * through the dealer, and each DropCard call activates the next card in the cards array, counted
 * by cardIndex.
 */
using System.Collections;
using System.Linq;
using InControl;
using NaughtyAttributes;
using UnityEngine;

namespace NorlaNia
{
    public class OldestMaidHelper : MonoBehaviour
    {
        [System.Serializable]
        public class CardSpriteMapping
        {
            public OldestMaidCardValue value;
            public Sprite sprite;
        }

        [SerializeField] private OldestMaidDealer dealer = default;
        [SerializeField] private GameObject candle = default;
        [SerializeField] private GameObject candleOverlayOff = default;
        [SerializeField] private GameObject candleOverlayOn = default;

        [SerializeField] private OldestMaidCard[] cards = default;
        /// <summary>
        /// The defaults list all 13 values without sprites; sprites are set in the Inspector, and
        /// an entry without one gives null from GetSpriteFor.
        /// </summary>
        [SerializeField] private CardSpriteMapping[] spriteMappings = new CardSpriteMapping[]
        {
            new CardSpriteMapping { value = OldestMaidCardValue.Brumation },
            new CardSpriteMapping { value = OldestMaidCardValue.Camouflage },
            new CardSpriteMapping { value = OldestMaidCardValue.Coldblood },
            new CardSpriteMapping { value = OldestMaidCardValue.Dinosaur },
            new CardSpriteMapping { value = OldestMaidCardValue.Hatchling },
            new CardSpriteMapping { value = OldestMaidCardValue.Infrasound },
            new CardSpriteMapping { value = OldestMaidCardValue.Keystone },
            new CardSpriteMapping { value = OldestMaidCardValue.Landlocked },
            new CardSpriteMapping { value = OldestMaidCardValue.Oldcrone },
            new CardSpriteMapping { value = OldestMaidCardValue.Opportunity },
            new CardSpriteMapping { value = OldestMaidCardValue.Packhunters },
            new CardSpriteMapping { value = OldestMaidCardValue.Waterlogged },
            new CardSpriteMapping { value = OldestMaidCardValue.Wrestle }
        };

        private int cardIndex;

        private void Awake()
        {
        }

        /// <summary>
        /// Matches by enum name, so the string must equal the value's name exactly, case included;
        /// no match gives null.
        /// </summary>
        public Sprite GetSpriteFor(string value) =>
            spriteMappings.FirstOrDefault(m => m.value.ToString() == value)?.sprite;

        public Sprite GetSpriteFor(OldestMaidCardValue value) =>
            spriteMappings.FirstOrDefault(m => m.value == value)?.sprite;

        /// <summary>
        /// Activates cards in array order; since cardIndex is never reset, calls beyond
        /// cards.Length throw.
        /// </summary>
        public void DropCard()
        {
            cards[cardIndex].gameObject.SetActive(true);
            cardIndex++;
        }

        public IEnumerator Deal() => dealer.Deal();
    }
}
