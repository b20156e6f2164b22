/*
 * Runs an Old Maid round against a character. It deals both hands and keeps the opponent's cards
 * as a plain list, while OldMaidHand objects display them. Each turn is a coroutine that waits on
 * clicks, Animator states and Animation clips before updating the lists and starting Fungus
 * flowchart blocks. WaitForPlayerPick is the player's draw and RunOldMaidPicks the opponent's, and
 * WaitForFlowchartDone can wait out the blocks they start. A PlayMakerFSM state name decides whose
 * turn it is, and the win and loss checks read the card counts of both hands.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fungus;
using NorlaNia.FSMActions.ArraySet;
using UnityEngine;

namespace NorlaNia
{
    public enum AnimPlaybackState
    {
        NONE,
        PLAYING,
        DONE
    }

    public class OldMaidGameHelper : MonoBehaviour
    {
        /// <summary>
        /// Animator layer indexes; the turn code watches LHandLayer to follow the opponent's hand
        /// animation.
        /// </summary>
        public const int FaceLayer = 0;
        public const int RHandLayer = 1;
        public const int LHandLayer = 2;
        public const int CardLayer = 3;

        [SerializeField] private Flowchart flowchart = default;

        [SerializeField] private Sprite cardBack = default;
        [SerializeField] private Sprite[] spadeSprites = default;
        [SerializeField] private Sprite[] heartsSprites = default;
        [SerializeField] private Sprite[] clubsSprites = default;
        [SerializeField] private Sprite[] diamondsSprites = default;
        [SerializeField] private Sprite jokerSprite = default;

        /// <summary>
        /// The opponent's actual cards; theirHandObj only displays them, and is re-dealt or
        /// re-packed from this list.
        /// </summary>
        private List<Card> theirHand = new List<Card>();
        [SerializeField] private bool onlyNumberCards = true;
        [SerializeField] private OldMaidHand theirHandObj = default;
        [SerializeField] private OldMaidHand yourHand = default;
        [SerializeField] private Animator oldMaidAnimator = default;
        [SerializeField] private GameObject[] oldMaidCardRoots = default;
        private SpriteRenderer[] oldMaidCardRenderers;

        /// <summary>
        /// -1 means no card chosen yet; WaitForPlayerPick polls until CardSelected replaces it.
        /// </summary>
        private int selectedIdx = -1;
        [SerializeField] private PlayMakerFSM gameFSM = default;
        /// <summary>
        /// Set by OnSelectPoint; RunOldMaidPicks waits on it before pulling your card.
        /// </summary>
        private bool selectPointed;

        /// <summary>
        /// Built once from each root's first child SpriteRenderer, in the same order as
        /// oldMaidCardRoots, so one index addresses both.
        /// </summary>
        private SpriteRenderer[] OldMaidCardRenderers => oldMaidCardRenderers ?? (oldMaidCardRenderers = oldMaidCardRoots.Select(c => c.GetComponentInChildren<SpriteRenderer>()).ToArray());
        public Sprite CardBack => cardBack;

        public bool IsYourTurn => gameFSM.ActiveStateName == "YourTurn";
        /// <summary>
        /// The game ends when one card is left across both hands; e.g. your 0 plus their 1 is a
        /// win, and your 1 plus their 0 is a loss.
        /// </summary>
        public bool GameOver => yourHand.NumCards + theirHand.Count == 1;
        public bool GameIsOver() => GameOver;
        public bool YouWin => GameOver && theirHand.Count == 1;
        public bool YouDidWin() => YouWin;
        public bool YouLost => GameOver && !YouWin;
        public bool YouDidLose() => YouLost;

        public void OnSelectPoint()
        {
            selectPointed = true;
        }

        public void GrabDiscard()
        {

        }

        public void CardSelected(int idx)
        {
            Debug.Log("CardSelected " + idx);
            // Accepts only an index of a slot that holds a card.
            if (idx < theirHand.Count)
            {
                Debug.Log("Accepting CardSelected " + idx + " vs " + theirHand.Count);
                // Any accepted value ends the wait loop in WaitForPlayerPick.
                selectedIdx = idx;
            }
        }

        IEnumerable DistributeTheirHand()
        {
            yield break;
        }

        public IEnumerator WaitForPlayerPick()
        {
            // Redraws the opponent's hand from the current list before the player picks.
            theirHandObj.Deal(theirHand.ToArray());

            selectedIdx = -1;
            while (selectedIdx == -1)
            {
                yield return null;
            }
            // Copied so that a later CardSelected during the animation can't change which slot is
            // animated.
            int idx = selectedIdx;
            Animation anim;
            SpriteRenderer renderer;

            anim = oldMaidCardRoots[idx].GetComponent<Animation>();
            renderer = OldMaidCardRenderers[idx];

            anim.Play(OldMaidCard.AnimClipName);
            while (anim.IsPlaying(OldMaidCard.AnimClipName))
            {
                yield return null;
            }
            renderer.enabled = false;

            // The clicked slot only picks which card animates; the value is taken from the freshly
            // shuffled list, so it is random whichever slot was clicked.
            theirHand.ShuffleList();
            Card cardValue = theirHand.Pop();

            yield return yourHand.DoPush(cardValue);

            if (cardValue == Card.Joker)
            {
                // If the player received the Joker, run the matching flowchart block.
                flowchart.ExecuteBlock("OldMaid-YouPickMaid");
            }
            else
            {
                // Otherwise we just iterate one more time.
                yield return yourHand.RemoveFirstValidPair();

                // Packing runs as its own coroutine alongside the flowchart block, and the turn
                // ends only once it finishes.
                var packTask = StartCoroutine(yourHand.Pack());
                flowchart.ExecuteBlock("OldMaid-YouMissMaid");

                yield return packTask;
            }
        }

        public IEnumerator RunOldMaidPicks()
        {

            // The value and slot index are read now, because Pull clears the card before theirHand
            // receives it.
            OldMaidCard yourCard = yourHand.PickRandomCard();
            Card cardValue = yourCard.CurrentCard;
            int idx = yourCard.Index;

            selectPointed = false;
            // Waiting first until the left-hand layer leaves Idle shows the trigger was taken;
            // waiting only for Idle would pass before the transition starts.
            oldMaidAnimator.SetInteger("PickIdx", idx);
            oldMaidAnimator.SetTrigger("Pick");
            while (oldMaidAnimator.GetCurrentAnimatorStateInfo(LHandLayer).IsName("Idle"))
            {
                yield return null;
            }
            // The card leaves your hand only after OnSelectPoint has been called.
            while (!selectPointed)
            {
                yield return null;
            }

            yield return yourCard.Pull();
            // Waits for the hand to return to Idle so AddCard isn't set while the pick animation
            // still runs.
            while (!oldMaidAnimator.GetCurrentAnimatorStateInfo(LHandLayer).IsName("Idle"))
            {
                yield return null;
            }

            oldMaidAnimator.SetTrigger("AddCard");
            while (oldMaidAnimator.GetCurrentAnimatorStateInfo(LHandLayer).IsName("Idle"))
            {
                yield return null;
            }
            // Leaving Idle and then leaving AddCard brackets the whole add animation.
            while (oldMaidAnimator.GetCurrentAnimatorStateInfo(LHandLayer).IsName("AddCard"))
            {
                yield return null;
            }

            // The list changes only after the add animation, so PackForMaid below sees the new
            // card.
            theirHand.Add(cardValue);

            if (cardValue == Card.Joker)
            {
                flowchart.ExecuteBlock("OldMaid-MissesPair");
            }
            else
            {
                // Removes pairs from the whole list, including any pair the new card forms.
                FindPairFromCurrentList(cardValue);

                flowchart.ExecuteBlock("OldMaid-FindsPair");

                oldMaidAnimator.SetTrigger("RemoveCard");
                while (oldMaidAnimator.GetCurrentAnimatorStateInfo(LHandLayer).IsName("Idle"))
                {
                    yield return null;
                }
                // Waits until the remove animation has started and then returned to Idle.
                while (!oldMaidAnimator.GetCurrentAnimatorStateInfo(LHandLayer).IsName("Idle"))
                {
                    yield return null;
                }
            }

            // Passes a copy of the list.
            yield return StartCoroutine(theirHandObj.PackForMaid(theirHand.ToArray()));
        }

        private void FindPairFromCurrentList(Card next)
        {
            // Checks every pair with i < j; removing j before i keeps index i valid, because j > i
            // means the first removal doesn't shift it.
            for (int i = 0; i < theirHand.Count - 1; ++i)
            {
                for (int j = i + 1; j < theirHand.Count; ++j)
                {
                    if (CardUtils.IsPair(theirHand[i], theirHand[j]))
                    {
                        theirHand.RemoveAt(j);
                        theirHand.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Yields every frame until no block of the flowchart is executing.
        /// </summary>
        public IEnumerator WaitForFlowchartDone()
        {
            while (flowchart.HasExecutingBlocks())
            {
                yield return null;
            }
        }

        public void LeaveToTrolleyDestination()
        {
            // The scene changes only when a destination was stored; otherwise a warning is logged
            // and the scene stays.
            if (!string.IsNullOrEmpty(NorlaNiaStateMachine.Instance.LongTravelDestination))
            {
                NorlaNiaGameScene.Instance.DoSoftSceneChange(
                    NorlaNiaStateMachine.Instance.LongTravelDestination,
                    false);
            }
            else
            {
                Debug.LogWarning("No long travel destination scene to return to!!");
            }
        }

        public void Deal(int dealThisMany)
        {
            // Four suit arrays, limited to number cards when onlyNumberCards is set.
            Card[][] cardPool = new Card[][]
                {
                    onlyNumberCards ? CardUtils.ClubNumberCards : CardUtils.ClubCards,
                    onlyNumberCards ? CardUtils.DiamondNumberCards : CardUtils.DiamondCards,
                    onlyNumberCards ? CardUtils.HeartNumberCards : CardUtils.HeartCards,
                    onlyNumberCards ? CardUtils.SpadeNumberCards : CardUtils.SpadeCards
                };
            Card[] deal = new Card[dealThisMany];
            // The opponent gets one extra slot for the Joker.
            Card[] them = new Card[dealThisMany + 1];
            Card[] suitCards;
            int i;
            for (i = 0; i < dealThisMany; ++i)
            {
                // Each round reorders the suits and takes the (i+1)th card from the end of
                // whichever suits land first and second. E.g. with 3 to deal, the rounds take the
                // last, second-last and third-last card, so neither hand gets the same card twice.
                // dealThisMany must not exceed a suit's length.
                cardPool.ShuffleInPlace();
                suitCards = cardPool[0];
                deal[i] = suitCards[suitCards.Length - (i + 1)];
                suitCards = cardPool[1];
                them[i] = suitCards[suitCards.Length - (i + 1)];
            }
            // After the loop, i equals dealThisMany, which is the last index of them.
            them[i] = Card.Joker;
            // Shuffled so the slot order doesn't follow the dealing rounds.
            deal.ShuffleInPlace();
            them.ShuffleInPlace();

            yourHand.Deal(deal);
            // Appends to theirHand rather than replacing it.
            theirHand.AddRange(them);
        }

        public Sprite GetSpriteFor(Card card)
        {
            if (card == Card.Joker)
            {
                return jokerSprite;
            }
            // A card value packs its suit in the low three bits and the sprite index above them;
            // e.g. 26 gives suit 26 & 7 = 2 and index 26 >> 3 = 3.
            CardSuit suit = (CardSuit)((int)card & 0x7);
            Sprite[] sprites = GetSpritesForSuit(suit);
            // A suit without a sprite array gives null, which the card's setter logs.
            if (sprites == null)
            {
                return null;
            }
            int idx = (int)card >> 3;
            return sprites[idx];
        }

        private Sprite[] GetSpritesForSuit(CardSuit suit)
        {
            switch (suit)
            {
                case CardSuit.Clubs: return clubsSprites;
                case CardSuit.Diamonds: return diamondsSprites;
                case CardSuit.Hearts: return heartsSprites;
                case CardSuit.Spades: return spadeSprites;
                default: return null;
            }
        }
    }
}
