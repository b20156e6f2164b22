/*
 * Plays each card and puzzle minigame inside scenes built in code. Each test makes an inactive
 * root, adds the game's components, and fills their fields with Set, given as name and value
 * pairs. It then activates the root so the components wake with their wiring in place. PlayMaker
 * FSMs are assembled from named states whose one action calls a helper, waits on a coroutine or
 * branches. They are linked by "From EVENT To" strings, and animator controllers are built from
 * similar transition strings. StandIn steps frames, moves the mouse and presses keys, and Until
 * fails a test whose condition does not come true in time. The last test registers scene builders
 * and travels between games through the state machine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fungus;
using HutongGames.PlayMaker;
using UnityEngine;
using ZalnoFen.Serialization;
using NorlaNiaStart;
using Xunit;
using static NorlaNia.Tests.TestScenes;
using Image = UnityEngine.UI.Image;
using Object = UnityEngine.Object;

namespace NorlaNia.Tests;

/// <summary>Old Maid, Oldest Maid, Slick Mickey, Shoes, Knife, Puzzle, Safe code. Scenes, FSMs, flowcharts and animator
/// controllers are built here; FSM states play the FSM's part (Call, Co: Call Method, Start Coroutine).</summary>
public class CardAndPuzzleGameTests : StandInTest
{
    /// <summary>
    /// Runs its action and finishes at once. When a state's actions are finished PlayMaker sends
    /// FINISHED, which is the event most Link strings follow.
    /// </summary>
    class Call : FsmStateAction { public Action Act; public override void OnEnter() { Act(); Finish(); } }

    /// <summary>
    /// Keeps a state open until a coroutine ends, so the FSM moves on only when the game routine it
    /// wraps is done.
    /// </summary>
    class Co : FsmStateAction
    {
        public MonoBehaviour On; public Func<IEnumerator> Routine;
        public override void OnEnter() { On.StartCoroutine(Wrap()); }
        /// <summary>
        /// Yielding the inner enumerator runs it as a nested coroutine to its end before Finish, so
        /// FINISHED cannot come early.
        /// </summary>
        IEnumerator Wrap() { yield return Routine(); Finish(); }
    }

    /// <summary>
    /// Sends the Then event when the condition holds and otherwise finishes. FINISHED is therefore
    /// the else path, and a state never does both.
    /// </summary>
    class Branch : FsmStateAction
    {
        public Func<bool> If; public string Then;
        public override void OnEnter() { if (If()) Fsm.SendEvent(Then); else Finish(); }
    }

    /// <summary>
    /// A Fungus command that calls its action and continues the block straight away, so a block
    /// built with one runs the action and is done.
    /// </summary>
    class Invoke : Command { public Action Act; public override void OnEnter() { Act(); Continue(); } }

    /// <summary>A command that holds its block until stopped.</summary>
    class Hold : Command { public override void OnEnter() { } }

    /// <summary>Counts the entries to and exits from an animator state.</summary>
    public class Seen : StateMachineBehaviour
    {
        /// <summary>
        /// Each Seen belongs to the one state Watch added it to, so these counts cover entries to
        /// and exits from that state alone.
        /// </summary>
        public int Entered, Exited;
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) => Entered++;
        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) => Exited++;
    }

    static GameObject Go(string name, GameObject parent, params Type[] components) => Go(name, parent, Vector3.zero, components);

    /// <summary>
    /// The object is parented with worldPositionStays false, then placed at the local position, and
    /// each component type is added in the order given. With a null parent it becomes a scene root
    /// at that position.
    /// </summary>
    static GameObject Go(string name, GameObject parent, Vector3 at, params Type[] components)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = at;
        foreach (var t in components) go.AddComponent(t);
        return go;
    }

    static T Go<T>(string name, GameObject parent, params Type[] also) where T : Component => Go<T>(name, parent, Vector3.zero, also);

    /// <summary>
    /// T is taken from the added components if one of them is T, and added otherwise, so listing T
    /// in also never gives a second copy.
    /// </summary>
    static T Go<T>(string name, GameObject parent, Vector3 at, params Type[] also) where T : Component
    {
        var go = Go(name, parent, at, also);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    /// <summary>An inactive root: objects wake when it is activated, after their fields are set.</summary>
    static GameObject Scene() { var root = new GameObject("Scene"); root.SetActive(false); return root; }

    /// <summary>States with their action (or none); the first is the start state.</summary>
    static Fsm States(PlayMakerFSM fsm, params (string name, FsmStateAction action)[] states)
    {
        // A null action gives the state an empty action list. Every such state in these tests has
        // no FINISHED link and waits for a named event such as OPEN, FIRE or GAMESTARTED.
        foreach (var (name, action) in states) fsm.Fsm.AddState(name, action == null ? new FsmStateAction[0] : new[] { action });
        return fsm.Fsm;
    }

    /// <summary>The FSM's transitions, each "From EVENT To".</summary>
    static void Link(Fsm f, params string[] transitions)
    {
        // Each string splits on single spaces into from, event and to, so names must not contain
        // spaces. A string with fewer than three parts makes t[2] throw.
        foreach (var t in transitions.Select(x => x.Split(' '))) f.AddTransition(t[0], t[1], t[2]);
    }

    /// <summary>
    /// The block is a component on the flowchart's own object. When given an action, its only
    /// command is an Invoke, so running the block calls the action once.
    /// </summary>
    static Block AddBlock(Flowchart flowchart, string name, Action act = null)
    {
        var block = flowchart.gameObject.AddComponent<Block>();
        block.BlockName = name;
        if (act != null) block.CommandList.Add(new Invoke { Act = act });
        return block;
    }

    /// <summary>
    /// Executions of the named block so far. The tests compare this count before and after clicks
    /// or completions to see whether a block ran.
    /// </summary>
    static int Ran(Flowchart flowchart, string block) => flowchart.FindBlock(block).ExecutionCount;

    /// <summary>
    /// A blank 8 by 8 sprite. The tests compare only sprite names, so the name is all that matters.
    /// </summary>
    static Sprite Spr(string name) { var s = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.zero); s.name = name; return s; }

    /// <summary>
    /// The camera is tagged MainCamera so that Camera.main finds it, and is orthographic at z =
    /// -10, in front of the objects at z = 0.
    /// </summary>
    static Camera MainCamera(GameObject parent)
    {
        var cam = Go("Main Camera", parent, new Vector3(0, 0, -10), typeof(Camera)).GetComponent<Camera>();
        cam.tag = "MainCamera";
        cam.orthographic = true;
        return cam;
    }

    static void Until(Func<bool> done, float seconds) => Assert.True(StandIn.RunUntil(done, seconds));

    static void Until(PlayMakerFSM fsm, string state, float seconds) => Until(() => At(fsm, state), seconds);

    /// <summary>
    /// The press is followed by three frames, so code reacting to the click has run before the
    /// caller checks its effects.
    /// </summary>
    static void Click(Vector2 world)
    {
        StandIn.MouseWorld(world);
        StandIn.PressKey(KeyCode.Mouse0);
        for (int i = 0; i < 3; i++) StandIn.Step();
    }

    /// <summary>
    /// An existing state is returned as it is, keeping its length and loop. That is why tests set
    /// length or loop on a state after Tr has already created it with 0.5 s.
    /// </summary>
    static AnimatorState State(AnimatorController c, string name, float length = 0.5f, bool loop = false, int layer = 0) =>
        c.layers[layer].states.FirstOrDefault(s => s.name == name) ?? c.AddState(name, length, loop, layer);

    /// <summary>Transitions "From Cond To": on a trigger, a bool with "?" in front, or at exit time with "-".</summary>
    static AnimatorController Tr(AnimatorController c, params string[] transitions) => Tr(c, 0, transitions);

    /// <summary>
    /// For example, "Idle Deal Dealing" creates both states, adds a Trigger Deal and makes an If
    /// transition. "?SafeOpened" adds a Bool SafeOpened instead, and "Dealing - Complete" adds an
    /// exit-time transition with no condition.
    /// </summary>
    static AnimatorController Tr(AnimatorController c, int layer, params string[] transitions)
    {
        foreach (var t in transitions.Select(x => x.Split(' ')))
        {
            var a = State(c, t[0], 0.5f, false, layer);
            var b = State(c, t[2], 0.5f, false, layer);
            if (t[1] == "-") { a.AddTransition(b, true); continue; }
            var p = t[1].TrimStart('?');
            // t[1] equals the trimmed name only when there was no "?", so a plain name becomes a
            // Trigger and a "?" name a Bool. A parameter that already exists keeps its type.
            if (c.parameters.All(x => x.name != p)) c.AddParameter(p, t[1] == p ? AnimatorControllerParameterType.Trigger : AnimatorControllerParameterType.Bool);
            a.AddTransition(b).AddCondition(AnimatorConditionMode.If, 0, p);
        }
        return c;
    }

    static Animator AnimatorOn(GameObject go, AnimatorController c)
    {
        // An Animator already on the object is reused, so calling this twice swaps the controller
        // rather than adding a second Animator.
        var a = go.GetComponent<Animator>() ?? go.AddComponent<Animator>();
        a.runtimeAnimatorController = c;
        return a;
    }

    /// <summary>
    /// A new Seen is created for each call. If Tr has not made the state yet it is created here
    /// with length 0, and a later Tr finds it by name and keeps that length.
    /// </summary>
    static Seen Watch(AnimatorController c, string state, int layer = 0)
    {
        var seen = ScriptableObject.CreateInstance<Seen>();
        State(c, state, 0, false, layer).behaviours.Add(seen);
        return seen;
    }

    static bool At(PlayMakerFSM fsm, string state) => fsm.ActiveStateName == state;

    static bool In(Animator a, string state, int layer = 0) => a.GetCurrentAnimatorStateInfo(layer).IsName(state);

    /// <summary>
    /// The save depot is created and initialised on persistentDataPath before the store is made.
    /// The puzzle test reads SaveDepot.Instance afterwards to see what the store persisted.
    /// </summary>
    static NorlaNiaDataStore Store()
    {
        new GameObject("Platform").AddComponent<SaveDepot>().Initialize(Application.persistentDataPath);
        return new GameObject("DataStore").AddComponent<NorlaNiaDataStore>();
    }

    // Old Maid (J32)

    class OldMaidTable
    {
        public GameObject Scene;
        public OldMaidGameHelper Helper;
        public OldMaidYourHand Yours;
        public OldMaidHand Theirs;
        public OldMaidCard[] YourSlots, TheirSlots;
        /// <summary>
        /// Each outcome block logs its name with the AddCard exit count at the moment it ran. That
        /// lets a test tell whether her AddCard animation had already finished.
        /// </summary>
        public Seen AddCard;
        public readonly List<(string block, int addCards)> Blocks = new List<(string, int)>();
    }

    /// <summary>
    /// Card objects are spaced half a unit apart on x under the hand. Each carries both clips
    /// OldMaidCard plays by name, and the whole array becomes the hand's slots. faceDown goes to
    /// showCardBack.
    /// </summary>
    static OldMaidCard[] Slots(OldMaidHand hand, int count, OldMaidGameHelper helper, bool faceDown)
    {
        var slots = Enumerable.Range(0, count).Select(i =>
        {
            var go = Go("Card" + i, hand.gameObject, new Vector3(i * 0.5f, 0, 0), typeof(SpriteRenderer), typeof(BoxCollider2D));
            var anim = go.AddComponent<Animation>();
            anim.AddClip(new AnimationClip(OldMaidCard.AnimClipName, 0.3f), OldMaidCard.AnimClipName);
            anim.AddClip(new AnimationClip(OldMaidCard.HighlightClipName, 0.3f), OldMaidCard.HighlightClipName);
            var card = go.AddComponent<OldMaidCard>();
            // Each card gets its renderer, the game helper, its face-down flag and the hand that
            // owns it, so a card can report back to both.
            Set(card, "spriteRenderer", go.GetComponent<SpriteRenderer>(), "gameHelper", helper, "showCardBack", faceDown, "hand", hand);
            return card;
        }).ToArray();
        Set(hand, "cardSlots", slots, "gameHelper", helper);
        return slots;
    }

    /// <summary>Both hands, the maid's animator (layer 2: Idle, Pick with its select-point event, AddCard, RemoveCard),
    /// the sprites and the outcome blocks.</summary>
    static OldMaidTable OldMaid(int slots, bool theirsFaceDown = true)
    {
        var t = new OldMaidTable { Scene = Scene() };
        var flowchart = Go<Flowchart>("Flowchart", t.Scene);
        t.Helper = Go<OldMaidGameHelper>("OldMaidGame", t.Scene);
        t.Yours = Go<OldMaidYourHand>("YourHand", t.Scene, new Vector3(0, -3, 0));
        t.Theirs = Go<OldMaidHand>("TheirHand", t.Scene, new Vector3(0, 3, 0));
        t.YourSlots = Slots(t.Yours, slots, t.Helper, false);
        t.TheirSlots = Slots(t.Theirs, slots, t.Helper, theirsFaceDown);

        // The controller has three layers, the two added ones named RHand and LHand, each with a
        // looping one-second Idle.
        var c = new AnimatorController();
        c.AddLayer("RHand");
        c.AddLayer("LHand");
        for (int layer = 0; layer < 3; layer++) State(c, "Idle", 1f, true, layer);
        c.AddParameter("PickIdx", AnimatorControllerParameterType.Int);
        // Only layer 2 gets the moves. For example, s = "Pick" adds "Idle Pick Pick", a Trigger
        // Pick from Idle, and "Pick - Idle", a return at exit time.
        foreach (var s in new[] { "Pick", "AddCard", "RemoveCard" }) Tr(c, 2, $"Idle {s} {s}", $"{s} - Idle");
        // The Pick state carries the OnSelectPoint event, and OldMaidHerself sits on the
        // animator's object, where Unity delivers animation events.
        State(c, "Pick", 0, false, 2).AddEvent(0.5f, "OnSelectPoint");
        t.AddCard = Watch(c, "AddCard", 2);
        var maid = Go("OldMaid", t.Scene);
        Set(maid.AddComponent<OldMaidHerself>(), "helper", t.Helper);

        // foreach gives each lambda its own b, so every block logs its own name rather than the
        // last one in the list.
        foreach (var b in new[] { "OldMaid-YouPickMaid", "OldMaid-YouMissMaid", "OldMaid-MissesPair", "OldMaid-FindsPair" })
            AddBlock(flowchart, b, () => t.Blocks.Add((b, t.AddCard.Exited)));
        // Thirteen sprites per suit are named suit plus index 0 to 12, for example Clubs4. The
        // field names differ from the suit names, as in spade against Spades.
        foreach (var (field, suit) in new[] { ("clubs", "Clubs"), ("diamonds", "Diamonds"), ("hearts", "Hearts"), ("spade", "Spades") })
            Set(t.Helper, field + "Sprites", Enumerable.Range(0, 13).Select(i => Spr(suit + i)).ToArray());
        Set(t.Helper, "flowchart", flowchart, "cardBack", Spr("Back"), "jokerSprite", Spr("Joker"), "yourHand", t.Yours, "theirHandObj", t.Theirs,
            "oldMaidAnimator", AnimatorOn(maid, c), "oldMaidCardRoots", t.TheirSlots.Select(s => s.gameObject).ToArray());
        return t;
    }

    /// <summary>
    /// Only enabled renderers with a sprite count, in slot order, so the length is the number of
    /// visible cards in that hand.
    /// </summary>
    static string[] Shown(OldMaidCard[] slots) => slots.Where(s => s.Display.enabled && s.Display.sprite != null).Select(s => s.Display.sprite.name).ToArray();

    /// <summary>
    /// Leading characters from the suit letters are trimmed. "Hearts4" gives "4", while "Joker" and
    /// "Back" are unchanged because J and capital B are not in the set.
    /// </summary>
    static string Rank(string sprite) => sprite.TrimStart("ClubsDiamondsHeartsSpades".ToCharArray());

    [Fact]
    public void OldMaidFsmPlaysTurnsUntilOneCardIsLeftAndTheHolderOfTheJokerLoses()
    {
        // Six slots per hand is enough for a four-card deal plus the joker on her side.
        var t = OldMaid(6);
        var fsm = t.Helper.gameObject.AddComponent<PlayMakerFSM>();
        Set(t.Helper, "gameFSM", fsm);
        // The FSM deals, waits for your pick and then your flowchart, and checks for game over. It
        // then runs her picks and checks again. GameOver goes to Won when YouDidWin holds and
        // otherwise finishes into Lost.
        var f = States(fsm, ("Deal", new Call { Act = () => t.Helper.Deal(4) }),
            ("YourTurn", new Co { On = t.Helper, Routine = t.Helper.WaitForPlayerPick }),
            ("YourFlowchart", new Co { On = t.Helper, Routine = t.Helper.WaitForFlowchartDone }),
            ("CheckAfterYou", new Branch { If = t.Helper.GameIsOver, Then = "OVER" }),
            ("TheirTurn", new Co { On = t.Helper, Routine = t.Helper.RunOldMaidPicks }),
            ("CheckAfterThem", new Branch { If = t.Helper.GameIsOver, Then = "OVER" }),
            ("GameOver", new Branch { If = t.Helper.YouDidWin, Then = "WON" }), ("Won", null), ("Lost", null));
        Link(f, "Deal FINISHED YourTurn", "YourTurn FINISHED YourFlowchart", "YourFlowchart FINISHED CheckAfterYou",
            "CheckAfterYou FINISHED TheirTurn", "TheirTurn FINISHED CheckAfterThem", "CheckAfterThem FINISHED YourTurn",
            "CheckAfterYou OVER GameOver", "CheckAfterThem OVER GameOver", "GameOver WON Won",
            "GameOver FINISHED Lost");
        // All fields are set before activation, so the helper, hands and FSM wake fully wired, and
        // one step later the deal has been shown.
        t.Scene.SetActive(true);
        StandIn.Step();

        // The deal: four number cards face up for you, four cards and the joker face down for her.
        Assert.All(Shown(t.YourSlots), s => Assert.InRange(int.Parse(Rank(s)), 1, 9));
        Assert.Equal(4, Shown(t.YourSlots).Length);
        Assert.True(t.Helper.IsYourTurn);
        Assert.Equal(Enumerable.Repeat("Back", 5), Shown(t.TheirSlots));

        int turns = 0;
        while (!At(fsm, "Won") && !At(fsm, "Lost"))
        {
            // Capping the loop at 60 turns makes a game that never ends fail with a message
            // instead of hanging.
            Assert.True(++turns < 60, "the game does not end");
            Until(() => t.Helper.IsYourTurn || At(fsm, "Won") || At(fsm, "Lost"), 20f);
            // Her picks can end the game while this waits. Whether it is Won or Lost is then
            // checked after the loop.
            if (!t.Helper.IsYourTurn) break;
            int yoursBefore = t.Yours.NumCards, blocksBefore = t.Blocks.Count;
            StandIn.RunFor(0.2f);
            // You take her last visible card. For example, with five shown the index is 4, which
            // stays in range while she holds any card.
            t.Helper.CardSelected(Shown(t.TheirSlots).Length - 1);
            Until(() => !t.Helper.IsYourTurn, 20f);
            // Your pick: the joker stays in your hand, any other card goes out with its partner.
            var picked = t.Blocks[blocksBefore].block;
            Assert.Contains(picked, new[] { "OldMaid-YouPickMaid", "OldMaid-YouMissMaid" });
            Assert.Equal(picked == "OldMaid-YouPickMaid" ? yoursBefore + 1 : yoursBefore - 1, t.Yours.NumCards);
        }

        // Her picks ran their block only once the card was added after her AddCard animation.
        var theirPicks = t.Blocks.Where(x => x.block == "OldMaid-FindsPair" || x.block == "OldMaid-MissesPair").ToList();
        // Her nth pick must log n AddCard exits. For example, three picks must log 1, 2 and 3, so
        // no block ran before its own animation had ended.
        Assert.Equal(Enumerable.Range(1, theirPicks.Count), theirPicks.Select(x => x.addCards));

        // One card is left: the joker. Whoever holds it loses.
        Assert.True(t.Helper.GameIsOver());
        // Exactly one card is left across both hands. When the FSM is in Lost that card is the
        // Joker in your slots, and otherwise your slots are empty.
        Assert.Equal(1, t.Yours.NumCards + Shown(t.TheirSlots).Length);
        Assert.Equal(fsm.ActiveStateName == "Lost", t.Helper.YouDidLose());
        Assert.Equal(fsm.ActiveStateName == "Lost" ? new[] { "Joker" } : new string[0], Shown(t.YourSlots));
    }

    [Fact]
    public void OldMaidDealPairsEveryCardAcrossTheHandsAndOnlyRealCardsOfOneRankPair()
    {
        // Eleven slots and a face-up deal let her ten cards be read by sprite name.
        var t = OldMaid(11, theirsFaceDown: false);
        t.Scene.SetActive(true);

        // All nine number ranks to each side, each once per hand in another suit; the joker to her.
        t.Helper.Deal(9);
        t.Helper.StartCoroutine(t.Helper.WaitForPlayerPick());
        StandIn.Step();
        var yours = Shown(t.YourSlots);
        var theirs = Shown(t.TheirSlots);
        Assert.Equal(10, theirs.Length);
        Assert.Contains("Joker", theirs);
        // Both hands hold the same ranks once sorted, so every one of your cards has a partner on
        // her side.
        Assert.Equal(yours.Select(Rank).OrderBy(r => r), theirs.Where(s => s != "Joker").Select(Rank).OrderBy(r => r));
        // No sprite name appears in both hands, so each pair is split across two suits.
        Assert.Empty(yours.Intersect(theirs));
        Assert.False(t.Helper.GameIsOver());

        // Empty slots and the joker never pair; two cards of one rank leave together, the rest packed.
        Card Of(int rank, CardSuit suit) => (Card)((rank << 3) | (int)suit);
        t.Yours.Deal(new[] { Card.UNASSIGNED, Card.Joker, Of(4, CardSuit.Clubs), Card.UNASSIGNED, Of(6, CardSuit.Spades), Of(4, CardSuit.Hearts) });
        // The two UNASSIGNED slots show nothing, so six dealt entries give four visible names in
        // deal order.
        Assert.Equal(new[] { "Joker", "Clubs4", "Spades6", "Hearts4" }, Shown(t.YourSlots));
        var pair = t.Yours.FindPair();
        // The fours in Card2 and Card5 pair. The joker in Card1 is skipped even though it comes
        // earlier.
        Assert.Equal(new[] { "Card2", "Card5" }, new[] { pair.Item1.name, pair.Item2.name });
        t.Yours.StartCoroutine(t.Yours.RemoveFirstValidPair());
        StandIn.RunFor(3f);
        // After the pair leaves, the joker and the six are packed into the first two slots in
        // their old order.
        Assert.Equal(new[] { "Joker", "Spades6" }, t.YourSlots.Take(2).Select(s => s.Display.sprite.name));
        Assert.False(t.Yours.HasPair);
    }

    // Oldest Maid (J33)

    [Fact]
    public void OldestMaidCandleStartsTheDealAndAClickedCardGoesToTheFsmWhichRevealsItInFocus()
    {
        var scene = Scene();
        MainCamera(scene);
        var helper = Go<OldestMaidHelper>("OldestMaidGame", scene);
        var fsm = helper.gameObject.AddComponent<PlayMakerFSM>();
        // The click writes these two FSM variables. The asserts read them, and the Reveal state
        // turns pickedCard back into the card.
        var clicked = fsm.FsmVariables.Add(new FsmEnum("clickedCardPosition"));
        var picked = fsm.FsmVariables.Add(new FsmObject("pickedCard"));
        // The candle sits at (-5, 3) with a collider. Clicking it moves the FSM from WaitForCandle
        // to Deal, the step only GAMESTARTED links.
        Set(Go<OldestMaidCandle>("Candle", scene, new Vector3(-5, 3, 0), typeof(BoxCollider2D)), "gameFSM", fsm);

        // The dealer's animation drops the three cards by its events, then rests in Complete.
        var deal = Tr(new AnimatorController(), "Idle Deal Dealing", "Dealing - Complete");
        // Length is set after Tr because State keeps the 0.5 s that Tr gave Dealing. The three
        // DropCard events then fall within its one second.
        State(deal, "Dealing").length = 1f;
        foreach (var at in new[] { 0.2f, 0.5f, 0.8f }) State(deal, "Dealing").AddEvent(at, "DropCard");
        var dealer = AnimatorOn(Go("Dealer", scene), deal).gameObject.AddComponent<OldestMaidDealer>();
        Set(dealer, "helper", helper);

        // A card flips from its back onto the face whose trigger was set.
        var face = Tr(new AnimatorController(), "BACK-Hold Flip BACK");
        foreach (var v in Enum.GetNames(typeof(OldestMaidCardValue))) Tr(face, $"BACK {v} {v}");
        // Cards stand at x = 3i - 3, giving -3, 0 and 3. The one at index 1 is at the origin,
        // where the second Click lands.
        var cards = Enum.GetValues<OldestMaidCardPosition>().Select((p, i) =>
        {
            var card = AnimatorOn(Go("Card" + p, scene, new Vector3(i * 3 - 3, 0, 0), typeof(BoxCollider2D)), face).gameObject.AddComponent<OldestMaidCard>();
            Set(card, "gameFSM", fsm, "position", p);
            return card;
        }).ToArray();
        var panelGo = Go("FocusPanel", scene, typeof(Image), typeof(ImageBlurBehaviour));
        var panel = panelGo.AddComponent<OldestMaidCardFocusPanel>();
        var cardImage = Go<Image>("Card", panelGo);
        Set(panel, "cardImage", cardImage);
        // The panel starts inactive, so its being active later shows that the reveal opened it.
        panelGo.SetActive(false);
        Set(helper, "dealer", dealer, "cards", cards,
            "spriteMappings", Enum.GetValues<OldestMaidCardValue>()
                .Select(v => new OldestMaidHelper.CardSpriteMapping { value = v, sprite = Spr(v.ToString()) }).ToArray());

        // The FSM: wait for the candle, deal, wait for a card, reveal the one picked and focus it.
        var f = States(fsm, ("WaitForCandle", null), ("Deal", new Co { On = helper, Routine = helper.Deal }), ("Pick", null),
            ("Reveal", new Co { On = helper, Routine = () => Reveal((OldestMaidCard)picked.Value, OldestMaidCardValue.Keystone) }),
            ("Focus", null));
        Link(f, "WaitForCandle GAMESTARTED Deal", "Deal FINISHED Pick", "Pick FIRE Reveal", "Reveal FINISHED Focus");
        // The Reveal state always asks for Keystone. It flips the picked card to that face and
        // then shows the matching sprite from the helper in the panel.
        IEnumerator Reveal(OldestMaidCard card, OldestMaidCardValue value)
        {
            yield return card.PickWithValue(value);
            yield return panel.ShowWithSprite(helper.GetSpriteFor(value.ToString()));
        }
        scene.SetActive(true);
        StandIn.Step();
        // Before the candle is clicked, no card is shown.
        Assert.All(cards, c => Assert.False(c.gameObject.activeSelf));

        Click(new Vector2(-5, 3));
        // Deal is reached within Click's three frames, and the dealer's events take up to a second
        // more before Pick.
        Assert.Equal("Deal", fsm.ActiveStateName);
        Until(fsm, "Pick", 5f);
        Assert.All(cards, c => Assert.True(c.gameObject.activeSelf));

        Click(new Vector2(0, 0));
        Assert.Equal(OldestMaidCardPosition.Middle, clicked.Value);
        Assert.Same(cards[1], picked.Value);
        Until(fsm, "Focus", 5f);
        Assert.True(In(cards[1].GetComponent<Animator>(), "Keystone"));
        Assert.True(cards[1].Picked && !cards[1].GetComponent<BoxCollider2D>().enabled && panelGo.activeSelf);
        Assert.Equal("Keystone", cardImage.sprite.name);
        Assert.Equal(1f, panel.ImageAlpha, 3);

        // A picked card is not picked again; the panel hides after its fade.
        cards[1].StartCoroutine(cards[1].PickWithValue(OldestMaidCardValue.Dinosaur));
        StandIn.RunFor(1f);
        // The second PickWithValue leaves the card in Keystone after a full second, so it never
        // moved toward Dinosaur.
        Assert.True(In(cards[1].GetComponent<Animator>(), "Keystone"));
        helper.StartCoroutine(panel.Hide());
        StandIn.RunFor(0.5f);
        Assert.False(panelGo.activeSelf);
        // After Hide the panel's image alpha is back to 0 as well as the panel being inactive.
        Assert.Equal(0f, panel.ImageAlpha, 3);
    }

    // Slick Mickey (J34)

    [Fact]
    public void SlickMickeyShuffleDealsTheCardsHoverSetsMickeysMoodAndAClickRunsItsZonesBlock()
    {
        var scene = Scene();
        MainCamera(scene);
        var flowchart = Go<Flowchart>("Flowchart", scene);
        var helper = Go<SlickMickeyHelper>("SlickMickeyGame", scene);
        // Both outcome blocks call DisableAllColliders, so whichever card is clicked first disarms
        // all three.
        AddBlock(flowchart, "Mickey-YouWin", helper.DisableAllColliders);
        AddBlock(flowchart, "Mickey-YouLose", helper.DisableAllColliders);

        // Mickey's shuffle: the start cards go, the cards under them appear, then he waits.
        var shuffle = Tr(new AnimatorController(), "Shuffle - Waiting");
        State(shuffle, "Shuffle").length = 1f;
        State(shuffle, "Shuffle").AddEvent(0.2f, "HideStartCards");
        State(shuffle, "Shuffle").AddEvent(0.6f, "ShowUnderCards");
        State(shuffle, "Waiting").loop = true;
        // No transition reads these bools, so they are added by hand. Hover reads them back to see
        // Mickey's mood.
        foreach (var b in new[] { "HoveringQueen", "HoveringNotQueen" }) shuffle.AddParameter(b, AnimatorControllerParameterType.Bool);
        var mickeyAnimator = AnimatorOn(Go("Mickey", scene), shuffle);
        var mickey = mickeyAnimator.gameObject.AddComponent<SlickMickeyHimself>();
        Set(mickey, "gameHelper", helper);
        var startCards = Go("StartCards", scene);

        // Each card has a click zone with the default box and a wider 2 by 3 hover zone one unit
        // deeper. The card starts inactive so the shuffle's ShowUnderCards can be seen showing it.
        SlickMickeyCard Card(string name, float x, bool queen, string block)
        {
            var go = Go(name, scene, new Vector3(x, 0, 0));
            var card = go.AddComponent<SlickMickeyCard>();
            var click = Go<SlickMickeyClickZone>("Click", go, typeof(BoxCollider2D));
            var hover = Go<SlickMickeyHoverZone>("Hover", go, new Vector3(0, 0, 1), typeof(BoxCollider2D));
            hover.GetComponent<BoxCollider2D>().size = new Vector2(2, 3);
            Set(click, "card", card, "helper", helper, "isQueen", queen, "flowchartBlockName", block);
            Set(hover, "card", card, "helper", helper, "isQueen", queen);
            Set(card, "clickCollider", click.GetComponent<Collider2D>(), "hoverCollider", hover.GetComponent<Collider2D>());
            go.SetActive(false);
            return card;
        }
        // Only the middle card at x = 0 is the queen and runs Mickey-YouWin, while the cards at -3
        // and 3 run Mickey-YouLose.
        var left = Card("Left", -3, false, "Mickey-YouLose");
        var queenCard = Card("Queen", 0, true, "Mickey-YouWin");
        var right = Card("Right", 3, false, "Mickey-YouLose");
        Set(helper, "flowchart", flowchart, "leftCard", left, "rightCard", right, "queenCard", queenCard, "startCards", startCards, "mickey", mickey);

        var fsm = helper.gameObject.AddComponent<PlayMakerFSM>();
        // Pick arms the colliders only after Mickey's shuffle coroutine ends, so clicks during the
        // shuffle have nothing to hit.
        States(fsm, ("Shuffle", new Co { On = mickey, Routine = mickey.WaitForShuffleComplete }), ("Pick", new Call { Act = helper.EnableAllColliders }));
        Link(fsm.Fsm, "Shuffle FINISHED Pick");
        scene.SetActive(true);
        StandIn.Step();
        Assert.True(startCards.activeSelf && !queenCard.gameObject.activeSelf);

        Until(fsm, "Pick", 3f);
        Assert.False(startCards.activeSelf);
        Assert.True(left.gameObject.activeSelf && queenCard.gameObject.activeSelf && right.gameObject.activeSelf);

        // Hovering the queen (its click zone or the zone round it), another card, nothing.
        string Hover(float x, float y)
        {
            StandIn.MouseWorld(new Vector2(x, y));
            StandIn.Step();
            return (mickeyAnimator.GetBool("HoveringQueen") ? "Queen" : "") + (mickeyAnimator.GetBool("HoveringNotQueen") ? "NotQueen" : "");
        }
        Assert.Equal("Queen", Hover(0, 0));
        // (0.8, 1.2) lies outside the 1 by 1 click box but inside the hover box, which reaches 1
        // on x and 1.5 on y. The hover zone alone marks the queen here.
        Assert.Equal("Queen", Hover(0.8f, 1.2f));
        Assert.Equal("NotQueen", Hover(-3, 0));
        // (0, 4) is above every zone, so both bools are cleared.
        Assert.Equal("", Hover(0, 4));

        // The queen's zone runs its block, which disarms the cards: another click does nothing.
        Click(new Vector2(0, 0));
        Assert.Equal(1, Ran(flowchart, "Mickey-YouWin"));
        Assert.False(queenCard.transform.Find("Hover").GetComponent<SlickMickeyHoverZone>().enabled);
        // The right card is disarmed too, so its block does not run. Mickey's NotQueen mood stays
        // off although the mouse is over it.
        Click(new Vector2(3, 0));
        Assert.Equal(0, Ran(flowchart, "Mickey-YouLose"));
        Assert.False(mickeyAnimator.GetBool("HoveringNotQueen"));

        // Armed again, a wrong card runs its own block.
        helper.EnableAllColliders();
        Click(new Vector2(3, 0));
        Assert.Equal(1, Ran(flowchart, "Mickey-YouLose"));
    }

    // Shoes (J35)

    class ShoeRoom
    {
        public GameObject Scene;
        public ShoesGameHelper Helper;
        public ShoesDrawerBehaviour[] Drawers;
        public Animator Pat, Player;
        public Seen PatScared, PlayerScared;
        public Dictionary<string, SpriteRenderer[]> Shelf = new Dictionary<string, SpriteRenderer[]>();
    }

    /// <summary>Drawers with a shoe root and a scare root (a scare's jump signals the reaction, then the retreat);
    /// Pat, the player and the shelf.</summary>
    static ShoeRoom Shoes(int drawers)
    {
        var r = new ShoeRoom { Scene = Scene() };
        // A drawer opens on the Open trigger and returns to Closed once its 1.5 s Open state ends.
        var drawer = Tr(new AnimatorController(), "Closed Open Open", "Open - Closed");
        State(drawer, "Open").length = 1.5f;
        var shoe = Tr(new AnimatorController(), "Hidden Open Show", "Show - Hidden");
        shoe.AddParameter("Paired", AnimatorControllerParameterType.Bool);
        // A scare jumps on Open. At 0.3 of the way through Jump it signals the reaction and at 0.6
        // it starts the retreat.
        var scare = Tr(new AnimatorController(), "Hidden Open Jump", "Jump - Hidden");
        State(scare, "Jump").length = 1f;
        State(scare, "Jump").AddEvent(0.3f, "SignalReaction");
        State(scare, "Jump").AddEvent(0.6f, "StartRetreat");

        // Pat is frightened on FoundScare and made happy by the Happy bool. The player is scared
        // on Scare, and Seen counts both frights.
        var pat = Tr(new AnimatorController(), "Idle FoundScare Fright", "Fright - Idle");
        pat.AddParameter("Happy", AnimatorControllerParameterType.Bool);
        r.PatScared = Watch(pat, "Fright");
        var player = Tr(new AnimatorController(), "Idle Scare Scared", "Scared - Idle");
        r.PlayerScared = Watch(player, "Scared");
        r.Pat = AnimatorOn(Go("Pat", r.Scene), pat);
        r.Player = AnimatorOn(Go("Player", r.Scene), player);

        // Ten drawers stand one unit apart. Each holds one child per shoe type and one per scare
        // type, named after the enum value, and ShoeIn finds them by those names.
        r.Drawers = Enumerable.Range(0, drawers).Select(i =>
        {
            var go = AnimatorOn(Go("Drawer" + i, r.Scene, new Vector3(i, 0, 0), typeof(BoxCollider2D)), drawer).gameObject;
            var d = go.AddComponent<ShoesDrawerBehaviour>();
            // Every drawer shares Pat's and the player's animators, so any scare can make both
            // react.
            Set(d, "patAnimator", r.Pat, "playerAnimator", r.Player);
            var shoes = Go("ShoeRoot", go);
            foreach (var t in Enum.GetValues<ShoesShoeType>()) Set(AnimatorOn(Go(t + "", shoes), shoe).gameObject.AddComponent<ShoesShoe>(), "shoeType", t);
            shoes.AddComponent<ShoesShoeRoot>();
            var scares = Go("ScareRoot", go);
            foreach (var t in Enum.GetValues<ShoesScareType>()) Set(AnimatorOn(Go(t + "", scares), scare).gameObject.AddComponent<ShoesScare>(), "scareType", t);
            scares.AddComponent<ShoesScareRoot>();
            return d;
        }).ToArray();

        r.Helper = Go<ShoesGameHelper>("ShoesGame", r.Scene);
        Set(r.Helper, "pat", r.Pat.gameObject, "allDrawers", r.Drawers);
        // Each shoe type gets two shelf renderers that start disabled and fully transparent. A
        // found pair has to enable them and bring alpha to 1.
        foreach (var (field, type) in new[] { ("foundFlopsDisplays", "FLOPS"), ("foundShoesDisplays", "SHOE"), ("foundSneakerDisplays", "SNEAKER") })
        {
            r.Shelf[type] = Enumerable.Range(0, 2).Select(i => Go<SpriteRenderer>(type + i, r.Scene)).ToArray();
            foreach (var sr in r.Shelf[type]) { sr.enabled = false; sr.color = new Color(1, 1, 1, 0); }
            Set(r.Helper, field, r.Shelf[type].Select(x => x.gameObject).ToArray());
        }
        return r;
    }

    /// <summary>
    /// The lookup relies on ShoesContents names matching the child names made from ShoesShoeType.
    /// </summary>
    static Animator ShoeIn(ShoesDrawerBehaviour d, ShoesContents c) => d.transform.Find("ShoeRoot/" + c).GetComponent<Animator>();

    [Fact]
    public void ShoesDrawersAreDealtAScareEndsItsRevealAtItsRetreatAndAFoundPairEndsTheRoundOnTheShelf()
    {
        var r = Shoes(10);
        var fsm = r.Helper.gameObject.AddComponent<PlayMakerFSM>();
        var opened = fsm.FsmVariables.Add(new FsmObject("drawer"));
        // Empty shows all drawers empty, and Assign deals round 1. Pick waits for OPEN, and Reveal
        // marks the opened drawer. Check goes back to Pick until RoundOver holds, and NEXT starts
        // another round.
        var f = States(fsm, ("Empty", new Co { On = r.Helper, Routine = r.Helper.ShowAllEmpty }),
            ("Assign", new Call { Act = () => r.Helper.AssignDrawers(1) }), ("Pick", null),
            ("Reveal", new Co { On = r.Helper, Routine = () => r.Helper.MarkShoeFound((ShoesDrawerBehaviour)opened.Value) }),
            ("Check", new Branch { If = () => r.Helper.RoundOver, Then = "ROUNDOVER" }), ("RoundOver", null));
        Link(f, "Empty FINISHED Assign", "Assign FINISHED Pick", "Pick OPEN Reveal", "Reveal FINISHED Check",
            "Check FINISHED Pick", "Check ROUNDOVER RoundOver", "RoundOver NEXT Empty");
        // The drawer is stored before OPEN is sent, because Reveal reads it as soon as the state
        // is entered.
        void Open(ShoesDrawerBehaviour d) { opened.Value = d; fsm.SendEvent("OPEN"); }
        r.Scene.SetActive(true);

        // All drawers show empty; the deal: two of each shoe, distinct scares, one more empty than asked.
        StandIn.Step();
        Assert.True(r.Drawers.All(d => d.Executing));
        Until(fsm, "Pick", 5f);
        // Scares are grouped under Blood so a single dictionary gives the count of every kind. The
        // deal has two each of the three shoes, empties and scares, ten in all.
        var dealt = r.Drawers.GroupBy(d => d.IsScare ? ShoesContents.Blood : d.Contents).ToDictionary(g => g.Key, g => g.Count());
        Assert.Equal(new[] { 2, 2, 2, 2, 2 }, new[] { ShoesContents.FLOPS, ShoesContents.SHOE, ShoesContents.SNEAKER, ShoesContents.Empty, ShoesContents.Blood }.Select(c => dealt[c]));
        Assert.Equal(2, r.Drawers.Where(d => d.IsScare).Select(d => d.Contents).Distinct().Count());

        // A scare: Pat and the player react, and the reveal ends when the scare retreats, before 2.2 s.
        Open(r.Drawers.First(d => d.IsScare));
        // The scare's reveal must finish and return to Pick within 1.2 s of opening.
        Until(fsm, "Pick", 1.2f);
        Assert.Equal(1, r.PatScared.Entered);
        Assert.Equal(1, r.PlayerScared.Entered);

        // A shoe, then its partner: the round is over, both show as paired and the pair goes on the shelf.
        var pair = r.Drawers.Where(d => d.Contents == ShoesContents.SHOE).ToArray();
        Open(pair[0]);
        Until(fsm, "Pick", 3f);
        // After one shoe it is not yet Paired, though Pat is already happy.
        Assert.False(ShoeIn(pair[0], ShoesContents.SHOE).GetBool("Paired"));
        Assert.True(r.Pat.GetBool("Happy"));
        Open(pair[1]);
        Until(fsm, "RoundOver", 4f);
        Assert.True(pair.All(d => d.FoundPair && ShoeIn(d, ShoesContents.SHOE).GetBool("Paired")));
        Assert.All(r.Shelf["SHOE"], sr => Assert.True(sr.enabled && sr.color.a == 1f));

        // The next round deals only the shoes not yet paired.
        fsm.SendEvent("NEXT");
        Until(fsm, "Pick", 5f);
        Assert.False(r.Helper.RoundOver);
        Assert.DoesNotContain(ShoesContents.SHOE, r.Drawers.Select(d => d.Contents));
        // The next round has four scare drawers, against two in the first.
        Assert.Equal(4, r.Drawers.Count(d => d.IsScare));
    }

    [Fact]
    public void ShoesOnlyTwoDrawersOfOneShoeMakeAPair()
    {
        var r = Shoes(10);
        r.Scene.SetActive(true);
        r.Helper.AssignDrawers(1);
        // Each mark runs on its own for 2.5 s, so one reveal ends before the next begins.
        void Mark(params ShoesDrawerBehaviour[] drawers)
        {
            foreach (var d in drawers) { r.Helper.StartCoroutine(r.Helper.MarkShoeFound(d)); StandIn.RunFor(2.5f); }
        }
        var shoes = r.Drawers.Where(d => d.Contents == ShoesContents.SHOE).ToArray();
        var flops = r.Drawers.First(d => d.Contents == ShoesContents.FLOPS);
        var empties = r.Drawers.Where(d => d.IsEmpty).ToArray();

        // The same drawer twice, another shoe between, or two empty drawers: no pair, the shelf stays empty.
        Mark(shoes[0], shoes[0], flops, shoes[1], empties[0], empties[1]);
        Assert.False(r.Helper.RoundOver);
        Assert.All(r.Shelf.Values.SelectMany(x => x), sr => Assert.False(sr.enabled));
        // With no pair found, RoundPair stays Empty.
        Assert.Equal(ShoesContents.Empty, r.Helper.RoundPair);
        // Shoe 1 was not the last drawer marked, since empties[1] was, so marking shoe 1 and then
        // shoe 0 makes the pair.
        Mark(shoes[1], shoes[0]);
        Assert.True(r.Helper.RoundOver);
        Assert.All(r.Shelf["SHOE"], sr => Assert.True(sr.enabled));

        // The shoe root shows its named child; closing a running reveal ends it.
        var root = r.Drawers[0].GetComponentInChildren<ShoesShoeRoot>();
        root.ShowFlop();
        // Only the FLOPS child is active after ShowFlop.
        Assert.Equal(new[] { "FLOPS" }, root.transform.Cast<Transform>().Where(c => c.gameObject.activeSelf).Select(c => c.name));
        r.Drawers[0].ShowNothing();
        StandIn.RunFor(0.5f);
        // Half a second into the empty show it is still running. SetClosed then stops it within
        // one step.
        Assert.True(r.Drawers[0].Executing);
        r.Drawers[0].SetClosed();
        StandIn.Step();
        Assert.False(r.Drawers[0].Executing);
    }

    // Knife (J36)

    [Fact]
    public void KnifeFsmWaitsForTheInputStateFlagsTheCursorAndPlaysTheStabsOfEachSlotLetter()
    {
        // The GlobalUI cursor: the game hands it its knife flags and shows or hides its image.
        var cursor = new GameObject("Cursor").AddComponent<CursorManager>();
        // The cursor lives outside the scene root, so it survives the scene's destruction, and its
        // image shows whether the game has it hidden.
        cursor.enabled = false;
        var cursorImage = Go<Image>("CursorImage", cursor.gameObject);
        Set(cursor, "cursorImage", cursorImage);

        var scene = Scene();
        // Bobby's intro runs into a looping input wait. The Intro state ends when
        // WaitForAbrasionInputEnter's coroutine does.
        var bobby = Tr(new AnimatorController(), "Bobby-Intro - Bobby-AbrasionInputWait");
        State(bobby, "Bobby-AbrasionInputWait").loop = true;
        var helper = Go<KnifeGameHelper>("KnifeGame", scene);
        Set(helper, "sceneAnimator", AnimatorOn(Go("Bobby", scene), bobby));

        // Each slot's knife drops on "Stab" (its drop sound cued by the animation) and holds.
        var stabs = Go<KnifeStabsRoot>("Stabs", scene);
        var drops = new Dictionary<string, Seen>();
        foreach (var slot in new[] { "A", "B", "C", "D" })
        {
            var go = Go(slot + "Stab", scene, typeof(SpriteRenderer), typeof(AudioSource));
            // 44100 samples at 44100 Hz make a one-second clip, long enough to still be playing
            // when the first slot reaches Hold.
            go.GetComponent<AudioSource>().clip = AudioClip.Create("KnifeDrop", 44100, 1, 44100, false);
            // Up goes to Drop on Stab, Drop to Hold at exit, and Hold back to Drop on Stab. Every
            // further Stab re-enters Drop, and Seen counts each entry.
            var ctl = Tr(new AnimatorController(), "Up Stab Drop", "Drop - Hold", "Hold Stab Drop");
            State(ctl, "Drop").length = 0.3f;
            State(ctl, "Drop").AddEvent(0.5f, "CueKnifeDrop");
            State(ctl, "Hold").loop = true;
            drops[slot] = Watch(ctl, "Drop");
            AnimatorOn(go, ctl).gameObject.AddComponent<KnifeGameStab>();
            // The field is the lowercase slot letter plus Root, for example aRoot for slot A.
            Set(stabs, slot.ToLowerInvariant() + "Root", go);
        }

        var fsm = helper.gameObject.AddComponent<PlayMakerFSM>();
        var target = fsm.FsmVariables.Add(new FsmString("targetSlot"));
        // Input sets the three cursor flags and stores a random slot letter. Stabs then runs
        // "ABCD" plus that letter, so for B the string is "ABCDB".
        var f = States(fsm, ("Intro", new Co { On = helper, Routine = helper.WaitForAbrasionInputEnter }),
            ("Input", new Call { Act = () => { helper.CursorVisible = false; helper.CursorKnife = true; helper.CursorKnifeValid = true; target.Value = helper.GetRandomSlotName(); } }),
            ("Stabs", new Co { On = stabs, Routine = () => stabs.RunString("ABCD" + target.Value) }), ("Done", null));
        Link(f, "Intro FINISHED Input", "Input FINISHED Stabs", "Stabs FINISHED Done");
        scene.SetActive(true);
        Until(fsm, "Stabs", 2f);
        Assert.True(CursorManager.Instance.Knife && CursorManager.Instance.KnifeValid && !CursorManager.Instance.KnifeBandaid);
        Assert.False(cursorImage.enabled);
        Assert.Contains(target.Value, new[] { "A", "B", "C", "D" });

        // The stabs play one after the other, each held before the next; the random slot is stabbed twice.
        Until(() => In(stabs.GetSlotAnimator("a"), "Hold"), 1f);
        Assert.True(stabs.GetSlot(KnifeGameSlot.A).GetComponent<AudioSource>().isPlaying);
        Assert.True(In(stabs.GetSlotAnimator(KnifeGameSlot.B), "Up"));
        Until(fsm, "Done", 5f);
        // For target B, the B slot enters Drop twice and the other three once each.
        foreach (var slot in drops) Assert.Equal(slot.Key == target.Value ? 2 : 1, slot.Value.Entered);
        // Slots are looked up by string, enum and char here, and all three find the same kind of
        // animator.
        Assert.True(In(stabs.GetSlotAnimator('D'), "Hold"));

        // Leaving the game gives the cursor back.
        Object.Destroy(scene);
        StandIn.Step();
        Assert.True(cursorImage.enabled);
    }

    // Puzzle (J37)

    class PuzzleRoom
    {
        public GameObject Scene;
        public PuzzleHelper Helper;
        public Flowchart Flowchart;
        public PuzzleRoot[] Puzzles;
        public PuzzleGamePiece[][] Pieces;
        public Transform Scroller;
    }

    /// <summary>Three puzzles side by side on the scroller, sixteen pieces each, every piece under its home.</summary>
    static PuzzleRoom PuzzleScene(NorlaNiaDataStore store)
    {
        // Puzzles are placed 15 units apart on the scroller, so moving it by -15 brings the next
        // puzzle to the origin.
        var r = new PuzzleRoom { Scene = Scene() };
        var cam = MainCamera(r.Scene);
        r.Flowchart = Go<Flowchart>("Flowchart", r.Scene);
        foreach (var b in new[] { "CompletedPuzz1", "CompletedPuzz2", "YouWin", "Exit" }) AddBlock(r.Flowchart, b);
        r.Helper = Go<PuzzleHelper>("PuzzleGame", r.Scene);
        r.Scroller = Go("Scroller", r.Scene).transform;
        var defaultSprite = Spr("PieceBack");
        r.Pieces = new PuzzleGamePiece[3][];
        r.Puzzles = Enumerable.Range(0, 3).Select(i =>
        {
            var go = Go("Puzzle" + i, r.Scroller.gameObject, new Vector3(15 * i, 0, 0));
            var puzzle = go.AddComponent<PuzzleRoot>();
            r.Pieces[i] = Enumerable.Range(0, 16).Select(k =>
            {
                // Home k sits at ((k % 4) - 1.5, (k / 4) - 1.5) scaled by 1.2. For example, k = 5
                // gives (-0.6, -0.6), and the piece is seated when its local position under the
                // home is zero.
                var home = Go("Home" + k, go, new Vector3(k % 4 - 1.5f, k / 4 - 1.5f, 0) * 1.2f);
                var pieceGo = Go("Piece", home, typeof(SpriteRenderer), typeof(PolygonCollider2D));
                Go("Mask", pieceGo, typeof(SpriteMask));
                var piece = pieceGo.AddComponent<PuzzleGamePiece>();
                // uniqueId is i * 16 + k + 1, so puzzle 0 holds ids 1 to 16 and puzzle 1 ids 17 to
                // 32. Drags are limited to ±2 on each axis.
                Set(piece, "raycastCamera", cam, "dataStore", store, "helper", r.Helper, "puzzle", puzzle, "uniqueId", i * 16 + k + 1,
                    "movementMinima", new Vector2(-2, -2), "movementMaxima", new Vector2(2, 2));
                return piece;
            }).ToArray();
            Set(puzzle, "puzzleIndex", i, "dataStore", store, "helper", r.Helper, "pieces", r.Pieces[i], "defaultSprite", defaultSprite);
            return puzzle;
        }).ToArray();
        Set(r.Helper, "flowchart", r.Flowchart, "dataStore", store, "puzzles", r.Puzzles, "scrollerRoot", r.Scroller, "buttonRoot", Go<CanvasGroup>("Buttons", r.Scene),
            "previousButton", Go<UnityEngine.UI.Button>("Previous", r.Scene),
            "nextButton", Go<UnityEngine.UI.Button>("Next", r.Scene));
        return r;
    }

    /// <summary>
    /// Vectors count as equal when they differ by less than 0.001.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-3f, expected + " != " + actual);

    /// <summary>Presses on the piece, drags it by the given world offset and lets go.</summary>
    static void Drag(PuzzleGamePiece piece, Vector3 by)
    {
        // The piece is pressed at its own world position and held for two frames. The mouse then
        // moves by the offset, and the button is released one frame later.
        var from = piece.transform.position;
        StandIn.MouseWorld(from);
        StandIn.KeyDown(KeyCode.Mouse0);
        StandIn.RunFor(2 / 60f);
        StandIn.MouseWorld(from + by);
        StandIn.Step();
        StandIn.KeyUp(KeyCode.Mouse0);
        StandIn.Step();
    }

    [Fact]
    public void PuzzleFoundPiecesShowAndTheLastPieceDroppedHomeIsSavedAndCompletesThePuzzle()
    {
        var store = Store();
        var save = SaveDepot.Instance;

        // Sixteen pieces found, fifteen placed; a seventeenth splats in from another scene.
        for (int id = 1; id <= 16; id++) store.MarkFoundPuzzlePiece(id);
        for (int id = 1; id <= 16; id++) if (id != 6) store.MarkPuzzlePlaced(id);
        var canvas = Go("GlobalUI", null);
        Go<ZalnoFen.UICameraBehaviour>("UICamera", canvas, typeof(Camera));
        var splats = Go<PuzzleGetSplat>("Splats", canvas, typeof(RectTransform));
        var template = Go("Splat", canvas, typeof(RectTransform), typeof(Image));
        template.SetActive(false);
        Set(splats, "dataStore", store, "destination", Go<RectTransform>("PuzzleButton", canvas), "splatTemplate", template);
        var bush = Go("Bush", null, new Vector3(2, 1, 0)).transform;
        // The first run for 17 starts a splat. A second run for 17 and a run for 0 both return
        // false.
        Assert.True(PuzzleGetSplat.Instance.RunFor(bush, 17));
        Assert.False(PuzzleGetSplat.Instance.RunFor(bush, 17) || PuzzleGetSplat.Instance.RunFor(bush, 0));
        // Running the splat already records id 17 as found, taking the total to 17 before any
        // animation.
        Assert.True(store.FoundPuzzlePiece(17) && store.TotalPuzzlePiecesFound() == 17);
        StandIn.Step();
        // The splat is a child of the splat root while it runs, and it is removed once it ends.
        Assert.True(splats.IsRunningFor(17) && splats.transform.childCount == 1);
        Until(() => !splats.IsRunningFor(17), 3f);
        StandIn.Step();
        Assert.Equal(0, splats.transform.childCount);

        // The first puzzle fully shown, the second with its first piece only, the third hidden.
        var r = PuzzleScene(store);
        r.Scene.SetActive(true);
        StandIn.Step();
        Assert.All(r.Pieces[0], p => Assert.True(p.gameObject.activeInHierarchy));
        // Only one of puzzle 1's ids is found, and only one piece shows: the one first in
        // GetOrderForPuzzle(1).
        Assert.Equal(new[] { NorlaNiaDataStore.GetOrderForPuzzle(1)[0] }, Enumerable.Range(0, 16).Where(k => r.Pieces[1][k].gameObject.activeSelf));
        Assert.False(r.Puzzles[2].gameObject.activeSelf);
        Assert.Equal(0f, r.Scroller.localPosition.x);

        // The last piece dragged near its home seats there, is saved, and the puzzle's block runs.
        var last = r.Pieces[0][5];
        Assert.NotEqual(Vector3.zero, last.transform.localPosition);
        // The drop lands 0.1 from home on each axis, about 0.14 away.
        Drag(last, -last.transform.localPosition + new Vector3(0.1f, 0.1f, 0));
        // The placement is saved the moment the piece is dropped, and the collider goes off so it
        // cannot be picked up again.
        Assert.True(save.HasPersistent("PuzzlePlaced_6") && store.PuzzlePiecePlaced(6));
        Assert.False(last.GetComponent<Collider2D>().enabled);
        Assert.Equal(0, Ran(r.Flowchart, "CompletedPuzz1"));
        // The completion block waits for the piece to finish sliding home, so it runs only after
        // this half second.
        StandIn.RunFor(0.5f);
        Near(Vector3.zero, last.transform.localPosition);
        Assert.Equal(1, Ran(r.Flowchart, "CompletedPuzz1"));
        Assert.Equal(0, Ran(r.Flowchart, "CompletedPuzz2") + Ran(r.Flowchart, "YouWin"));

        // Next time the scene loads, the finished puzzle's unlock is applied and the second puzzle opens.
        Object.Destroy(r.Scene);
        StandIn.Step();
        r = PuzzleScene(store);
        r.Scene.SetActive(true);
        StandIn.Step();
        Assert.True(store.DidUnlockNinthStreet() && !store.PortraitUnlocked(CollectibleCharacter.Clancy));
        // -15 puts puzzle 1 at the origin, so a finished puzzle 0 opens on the next one.
        Assert.Equal(-15f, r.Scroller.localPosition.x);
        // The completion block does not run again when the scene reloads.
        Assert.Equal(0, Ran(r.Flowchart, "CompletedPuzz1"));
    }

    [Fact]
    public void PuzzleOnlyAnUnplacedPieceDroppedNearItsHomeIsPlacedAndNotWhileTheGameIsBusy()
    {
        var store = Store();
        for (int id = 1; id <= 16; id++) store.MarkFoundPuzzlePiece(id);
        // Id 1, which is Pieces[0][0], starts placed, while the piece moved below is id 2.
        store.MarkPuzzlePlaced(1);
        var r = PuzzleScene(store);
        r.Scene.SetActive(true);
        StandIn.Step();
        var piece = r.Pieces[0][1];
        piece.transform.localPosition = new Vector3(1.5f, 1.5f, 0);

        // Dropped away from home: it stays where it was dropped, unplaced.
        Drag(piece, new Vector3(-1f, -1f, 0));
        Near(new Vector3(0.5f, 0.5f, 0), piece.transform.localPosition);
        Assert.False(piece.Placed);

        // While a block runs: no drag at all.
        AddBlock(r.Flowchart, "Busy").CommandList.Add(new Hold());
        r.Flowchart.ExecuteBlock("Busy");
        StandIn.Step();
        Drag(piece, new Vector3(-0.5f, -0.5f, 0));
        Near(new Vector3(0.5f, 0.5f, 0), piece.transform.localPosition);
        r.Flowchart.StopAllBlocks();

        // Just inside 0.33 of home: placed; the puzzle is not complete, so no block runs.
        Drag(piece, new Vector3(-0.3f, -0.3f, 0));
        StandIn.RunFor(0.5f);
        Assert.True(piece.Placed);
        Near(Vector3.zero, piece.transform.localPosition);
        Assert.Equal(0, Ran(r.Flowchart, "CompletedPuzz1"));

        // A placed piece is seated at start and cannot be picked up again.
        Assert.Equal(Vector3.zero, r.Pieces[0][0].transform.localPosition);
        Drag(r.Pieces[0][0], new Vector3(1, 1, 0));
        Assert.Equal(Vector3.zero, r.Pieces[0][0].transform.localPosition);
    }

    // Safe code (J38)

    [Fact]
    public void SafeCodeTypedDigitsGoToTheFsmTheBackdropScrollsOutAndTheRightCodeOpensTheSafe()
    {
        var scene = Scene();
        var helper = Go<SafeCodeHelper>("SafeGame", scene);
        var scrub = Go("Backdrop", scene, new Vector3(5, 0, 0));
        var inputGo = Go("Keypad", scene, typeof(AudioSource));
        var beep = inputGo.GetComponent<AudioSource>();
        beep.clip = AudioClip.Create("Beep", 4410, 1, 44100, false);
        var numerals = Enumerable.Range(0, 4).Select(i => Go<UnityEngine.UI.Text>("Numeral" + i, inputGo)).ToArray();
        var input = inputGo.AddComponent<SafeCodeInput>();
        Set(input, "beepSource", beep, "helper", helper, "numerals", numerals);
        Set(helper, "input", input, "scrubRoot", scrub.transform);

        var safeAnimator = AnimatorOn(Go("BigSafe", scene), Tr(new AnimatorController(), "Closed ?SafeOpened Opening", "Opening - Open"));
        var safeGo = safeAnimator.gameObject;
        var frame = ScriptableObject.CreateInstance<SpriteDicing.DicedSprite>();
        frame.name = "Safe-Closed-00001";
        safeGo.AddComponent<SpriteDicing.DicedSpriteRenderer>().DicedSprite = frame;
        var bigSafe = safeGo.AddComponent<SafeCodeBigSafeHelper>();
        Set(bigSafe, "goopLoopSource", safeGo.AddComponent<AudioSource>(), "latchClip", AudioClip.Create("Latch", 4410, 1, 44100, false));

        var doorGo = Go("PatDoor", scene);
        var video = doorGo.AddComponent<VideoSprite.VideoSpriteBehaviour>();
        doorGo.GetComponent<UnityEngine.Video.VideoPlayer>().clip = new UnityEngine.Video.VideoClip("PatDoor", 2.0);
        var door = doorGo.AddComponent<SafeCodePatDoor>();
        var doorSound = doorGo.AddComponent<AudioSource>();
        doorSound.clip = AudioClip.Create("Door", 44100, 1, 44100, false);
        Set(door, "videoSprite", video, "openSource", doorSound);

        // The backdrop loops while the code is typed; the right code lets it run out, then the safe and door open.
        var fsm = helper.gameObject.AddComponent<PlayMakerFSM>();
        var code = fsm.FsmVariables.Add(new FsmString("code"));
        // Intro starts the looping backdrop without waiting for it. Check stores the typed string
        // and sends RIGHT only for "4721", after which the loop is told to stop and the FSM waits
        // for the scroll to end.
        var f = States(fsm, ("Intro", new Call { Act = () => helper.StartCoroutine(helper.DoIntroSequenceLoops()) }),
            ("Input", new Co { On = input, Routine = input.WaitForInput }),
            ("Check", new Branch { If = () => (code.Value = input.GetInputString()) == "4721", Then = "RIGHT" }),
            ("RunOut", new Call { Act = () => helper.SetKeepLooping(false) }),
            ("Scroll", new Co { On = helper, Routine = helper.WaitForAnimationComplete }),
            ("Open", new Call { Act = () => { bigSafe.OpenSafe(); door.OpenTheDoor(); } }));
        Link(f, "Intro FINISHED Input", "Input FINISHED Check", "Check RIGHT RunOut", "RunOut FINISHED Scroll", "Scroll FINISHED Open");
        scene.SetActive(true);
        StandIn.Step();

        void Type(string digits)
        {
            // Alpha0 to Alpha9 are consecutive KeyCodes, so adding the digit gives its key. Two
            // steps per key give the input time to take each one.
            foreach (var d in digits) { StandIn.PressKey(KeyCode.Alpha0 + (d - '0')); StandIn.Step(); StandIn.Step(); }
        }
        Type("472");
        // Three digits fill the first three numerals and leave the fourth blank.
        Assert.Equal(new[] { "4", "7", "2", "" }, numerals.Select(n => n.text));
        Assert.True(beep.isPlaying && helper.IsAnimating());
        // While looping, the backdrop stays between LoopPoint and 0.
        Assert.InRange(helper.ScrubRootX, SafeCodeHelper.LoopPoint, 0f);
        Type("1");
        Until(fsm, "Scroll", 1f);
        Assert.Equal("4721", code.Value);
        Until(fsm, "Open", 30f);
        Assert.False(helper.IsAnimating());
        // Once the loop is released, the backdrop stops within 0.1 of twice LoopPoint.
        Assert.InRange(helper.ScrubRootX, SafeCodeHelper.LoopPoint * 2f - 0.1f, SafeCodeHelper.LoopPoint * 2f);
        StandIn.Step();
        Assert.True(safeAnimator.GetBool(SafeCodeBigSafeHelper.SafeOpenedHash));
        Assert.True(In(safeAnimator, "Opening"));
        Assert.True(doorSound.isPlaying && video.Playing);
    }

    // Leaving Slick Mickey and Old Maid

    /// <summary>A game scene as the state machine loads it, with what the test adds.</summary>
    static void GameScene(string name, SceneType type, Action<GameObject> add = null)
    {
        // The SceneData goes into the shared list, and the machine gets a fresh array so it can
        // find the new name.
        var data = ScriptableObject.CreateInstance<SceneData>();
        data.name = name;
        data.sceneType = type;
        GlobalUIScene.AllScenes.Add(data);
        Set(NorlaNiaStateMachine.Instance, "allScenes", GlobalUIScene.AllScenes.ToArray());
        StandIn.RegisterScene(name, scene =>
        {
            // The builder makes a tagged main camera with the camera components the game expects.
            // The root carries a NorlaNiaGameScene whose button roots, flowchart and data store
            // are set, and add then puts the game's components under it.
            var cam = new GameObject("Main Camera", typeof(Camera), typeof(UnityStandardAssets.ImageEffects.PostEffectsBase), typeof(ZalnoFen.CameraAspectForcer), typeof(NorlaNiaGameCamera));
            cam.tag = "MainCamera";
            var root = new GameObject(name + "Root");
            var gameScene = root.AddComponent<NorlaNiaGameScene>();
            foreach (var field in new[] { "allButtonsRoot", "backButtonRoot", "suitcaseButtonRoot", "watchButtonRoot", "mapButtonRoot", "winGameButtonRoot", "loseGameButtonRoot" })
                Set(gameScene, field, Go(field, root));
            Set(gameScene, "flowchart", new GameObject("Flowchart").AddComponent<Flowchart>(), "dataStore", root.AddComponent<NorlaNiaDataStore>());
            add?.Invoke(root);
        });
    }

    [Fact]
    public void SlickMickeyReturnsWhereItWasEnteredFromAndOldMaidLeavesForTheTrolleysDestination()
    {
        // The scene count is saved so the five scenes added below can be removed at the end and
        // leave the shared list as it was.
        int known = GlobalUIScene.AllScenes.Count;
        GlobalUIScene.Register();
        StandIn.LoadSceneNow(GlobalUIScene.Name);
        var machine = NorlaNiaStateMachine.Instance;
        Until(() => machine.State is NorlaNiaMainMenu && !machine.IsTransitioning, 60f);
        bool InGame(string scene) => machine.State is NorlaNiaGameState && !machine.IsTransitioning && NorlaNiaGameScene.Instance && NorlaNiaGameScene.Instance.SceneName == scene;
        foreach (var n in new[] { "LocationIntro", "LocationPark" }) GameScene(n, SceneType.Environment);
        GameScene("LocationSubwayCar", SceneType.SubwayCar);
        GameScene("SlickMickey", SceneType.Game, root =>
        {
            var mickey = Go<SlickMickeyHimself>("Mickey", root, typeof(Animator));
            Set(Go<SlickMickeyHelper>("SlickMickeyGame", root), "mickey", mickey);
        });
        GameScene("OldMaid", SceneType.Game, root => Go<OldMaidGameHelper>("OldMaidGame", root));

        machine.TransitionToScene("LocationIntro");
        Until(() => InGame("LocationIntro"), 20f);
        // A soft change from LocationIntro enters SlickMickey, and SelectReturnScene goes back to
        // the scene it was entered from.
        NorlaNiaGameScene.Instance.DoSoftSceneChange("SlickMickey");
        Until(() => InGame("SlickMickey"), 20f);
        Object.FindObjectOfType<SlickMickeyHelper>().SelectReturnScene();
        Until(() => InGame("LocationIntro"), 20f);

        // Long travel passes through the subway car scene. OldMaid is entered from there and
        // leaves to LocationPark, the destination of the travel.
        machine.DoLongTravelScene("LocationPark");
        Until(() => InGame("LocationSubwayCar"), 30f);
        NorlaNiaGameScene.Instance.DoSoftSceneChange("OldMaid");
        Until(() => InGame("OldMaid"), 20f);
        Object.FindObjectOfType<OldMaidGameHelper>().LeaveToTrolleyDestination();
        Until(() => InGame("LocationPark"), 30f);
        // Two environments, the subway car and two games make the five scenes removed here.
        GlobalUIScene.AllScenes.RemoveRange(known, 5);
    }
}
