/*
 * Manages one hand of slot components in a pairs-matching card game. It finds matching pairs,
 * pushes a card into the first free slot and deals arrays of cards into the slots. Pack plays
 * Stack (cards move to a shared point and the remaining cards are copied, compacted, into a
 * scratch buffer), then deals, resets the slot displays and plays Fan to spread them again.
 * OldMaidYourHand pulls a pair, empties both slots and repacks to close the gaps. OldMaidCardPair
 * holds two slots, with NoPairs as a shared empty instance.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using UnityEngine;

namespace NorlaNia {
public class OldMaidHand : MonoBehaviour {

    [SerializeField]
    protected OldMaidGameHelper gameHelper;
    [SerializeField]
    protected OldMaidCard[] cardSlots;
    [SerializeField]
    protected OldMaidCardDiscarder discarder;
    [SerializeField]
    protected OldMaidHand opponentHand;

    /// <summary>
    /// Awake sizes this to the slot count. The getter creates it if it is read before Awake runs.
    /// </summary>
    protected Card[] scratch;
    protected Card[] Scratch {
        get {
            if (scratch == null) {
                return scratch = new Card[cardSlots.Length];
            }
            return scratch;
        }
    }

    private List<Coroutine> coroutines = new List<Coroutine>();

    public bool RemovedPair { get; protected set; }
    /// <summary>
    /// Scans all slot pairs on each access.
    /// </summary>
    public bool HasPair { get { return FindPair().Valid; } }
    public int NumCards {
        get { return cardSlots.Where(c => c.CurrentCard != Card.UNASSIGNED).Count(); }
    }

    void Awake() {
        scratch = new Card[cardSlots.Length];
    }

    /// <summary>
    /// Not an iterator, so the slot is chosen at the call. It returns that slot's Push enumerator,
    /// or null when every slot is filled.
    /// </summary>
    public IEnumerator DoPush(Card value)
    {
        var target = GetNextEmptyCardSpot();
        if (!target) {
            Debug.LogWarning("No empty card slots found to push into, sorry!");
            return null;
        }
        return target.Push(value);
    }

    public virtual OldMaidCard PickRandomCard() {
        // Returns null when no slot holds a card.
        return cardSlots.Where(c => c.CurrentCard != Card.UNASSIGNED).Shuffle().FirstOrDefault();
    }

    public virtual OldMaidCard GetNextEmptyCardSpot() {
        return cardSlots.Where(c => c.CurrentCard == Card.UNASSIGNED).FirstOrDefault();
    }

    public virtual IEnumerator RemoveFirstValidPair() {
        var pair = FindPair();
        // A reference comparison, which works because FindPair returns this exact shared instance
        // when nothing matches. Both pulls start before either is awaited, so they animate at the
        // same time.
        if (pair == OldMaidCardPair.NoPairs) {
            yield break;
        }
        var firstPull = StartCoroutine(pair.Item1.PullAsPair());
        var secondPull = StartCoroutine(pair.Item2.PullAsPair());
        yield return firstPull;
        yield return secondPull;
    }

    /// <summary>
    /// Returns the first match in slot order, checking slot i against every later slot j.
    /// </summary>
    public OldMaidCardPair FindPair()
    {
        for (int i = 0; i < cardSlots.Length - 1; i++) {
            for (int j = i+1; j < cardSlots.Length; j++) {
                if (CardUtils.IsPair(cardSlots[i].CurrentCard, cardSlots[j].CurrentCard)) {
                    return new OldMaidCardPair(cardSlots[i], cardSlots[j]);
                }
            }
        }
        return OldMaidCardPair.NoPairs;
    }

    public void Deal()
    {
        Deal(Scratch);
    }

    /// <summary>
    /// Slots past the end of cards are set to UNASSIGNED. Example: with 5 slots and 3 cards, slots
    /// 3 and 4 are cleared. Cards beyond the slot count are logged and dropped.
    /// </summary>
    public void Deal(Card[] cards)
    {
        if (cards.Length > cardSlots.Length) {
            Debug.LogError("Tried to deal more cards than we have space for?! Trying anyway...");
        }
        for (int i = 0; i < cardSlots.Length; i++) {
            cardSlots[i].CurrentCard = (i < cards.Length ? cards[i] : Card.UNASSIGNED);
        }
    }

    public void StopAllAnimators() {
        foreach (var slot in cardSlots) {
            slot.StopAnimation();
        }
    }

    public void ResetAllDisplayTransforms() {
        StopAllAnimators();
        foreach (var slot in cardSlots) {
            slot.ResetDisplay();
        }
    }

    /// <summary>
    /// Cards are animated to the shared point only when the hand holds more than one card. Filled
    /// slots are copied to the front of Scratch in order; for example, cards in slots 0, 2 and 3
    /// end up in Scratch entries 0 to 2.
    /// </summary>
    public IEnumerator Stack() {
        coroutines.Clear();
        var packPosition = Vector3.zero;
        var packRotation = Vector3.zero;
        Scratch.Fill(Card.UNASSIGNED);
        var scratchIdx = 0;
        for (int i = 0; i < cardSlots.Length; i++) {
            if (cardSlots[i].CurrentCard != Card.UNASSIGNED) {
                if (NumCards > 1) {
                    coroutines.Add(StartCoroutine(cardSlots[i].MoveToPackCoords(packPosition, packRotation, 0.333f)));
                }
                Scratch[scratchIdx] = cardSlots[i].CurrentCard;
                scratchIdx++;
            } else {
                if (NumCards > 1) {
                    cardSlots[i].MoveToPackCoords(packPosition, packRotation, 0f);
                }
            }
        }
        // The moves were started together above and run at the same time; this waits for each of
        // them.
        foreach (var co in coroutines) {
            yield return co;
        }
    }

    public IEnumerator Fan() {
        // With fewer than two cards there is nothing to spread out.
        if (NumCards < 2) { yield break; }
        coroutines.Clear();
        foreach (var slot in cardSlots) {
            if (slot.CurrentCard != Card.UNASSIGNED) {
                coroutines.Add(StartCoroutine(slot.RestoreInitialTransformAsync(0.333f)));
            } else {
                slot.RestoreInitialTransformImmediate();
            }
        }
        foreach (var co in coroutines) {
            yield return co;
        }
    }

    /// <summary>
    /// Deals back the compacted cards that Stack gathered into Scratch. PackForMaid instead deals
    /// the hand that is passed in.
    /// </summary>
    public IEnumerator Pack() {
        return Pack(() => Deal(Scratch));
    }

    public IEnumerator PackForMaid(Card[] theirHand) {
        return Pack(() => Deal(theirHand));
    }

    /// <summary>
    /// The order matters. onStacked runs after Stack has filled Scratch, and the displays are reset
    /// after dealing so that Fan starts from default transforms. A 0.25 s pause separates each
    /// step.
    /// </summary>
    IEnumerator Pack(System.Action onStacked = null) {
        Debug.Log($"{this.name} Pack running!");
        yield return StartCoroutine(Stack());
        yield return new WaitForSeconds(0.25f);
        if (onStacked != null) {
            onStacked();
        }
        ResetAllDisplayTransforms();
        yield return new WaitForSeconds(0.25f);
        yield return StartCoroutine(Fan());
        yield return new WaitForSeconds(0.25f);
    }

}
public class OldMaidCardPair : System.Tuple<OldMaidCard, OldMaidCard>
{
    /// <summary>
    /// False only for a pair holding a null slot, which the private constructor used by NoPairs
    /// produces.
    /// </summary>
    public bool Valid {
        get {
            return Item1 != null && Item2 != null;
        }
    }
    private OldMaidCardPair() : base(null, null)
    {}
    public OldMaidCardPair(OldMaidCard item1, OldMaidCard item2) : base(item1, item2)
    {}
    public static readonly OldMaidCardPair NoPairs = new OldMaidCardPair();
}
public class OldMaidHerself : MonoBehaviour {
    [SerializeField]
    private OldMaidGameHelper helper;
    public void OnSelectPoint() {
        helper.OnSelectPoint();
    }
    public void GrabDiscard() {

    }
}
public class OldMaidYourHand : OldMaidHand {
    /// <summary>
    /// Unlike the base version, this records RemovedPair as false when no pair exists. The pair's
    /// slots are emptied after both pulls finish, and then Pack moves the remaining cards up to
    /// close the gap.
    /// </summary>
    public override IEnumerator RemoveFirstValidPair() {
        var pair = FindPair();
        if (!pair.Valid) {
            RemovedPair = false;
            yield break;
        }
        var card1 = pair.Item1;
        var card2 = pair.Item2;
        var firstPull = StartCoroutine(card1.Pull());
        var secondPull = StartCoroutine(card2.Pull());
        yield return firstPull;
        yield return secondPull;
        card1.CurrentCard = Card.UNASSIGNED;
        card2.CurrentCard = Card.UNASSIGNED;
        yield return StartCoroutine(Pack());
    }
}
public class OldMaidYourHandDiscarder : OldMaidCardDiscarder {

}
}
