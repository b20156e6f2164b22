/*
 * Builds each UI piece of the game in code (postcard, phone, acquired modal, notepad, curtains,
 * special background, panner, video player, round indicator and strike marks) and drives it
 * through its Fungus command or its button. Each test steps frames with StandIn and then checks
 * animator states, visibility, time scale, saved flags and which scene is loaded. Scene-based
 * tests call Boot, which registers one builder per scene, loads GlobalUI, loads the first scene
 * additively and waits for the state machine to settle. The builders assign locals captured by the
 * test (card, fc, phone), so after a scene change or reload those locals point at the new scene's
 * objects. Make sets a component's serialized fields while its object is inactive, so Awake and
 * OnEnable already see them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Fungus;
using NorlaNia;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityStandardAssets.ImageEffects;
using ZalnoFen;
using ZalnoFen.Serialization;
using Xunit;
using static NorlaNia.Tests.TestScenes;
using ACM = UnityEngine.AnimatorConditionMode;
using PT = UnityEngine.AnimatorControllerParameterType;

namespace NorlaNia.Tests;

/// <summary>
/// Issue 8: postcards, notepad, phone, modals, special backgrounds, video, round indicator and
/// the game's own Fungus commands, each driven from its command in a block or its button.
/// </summary>
public class GameUITests : StandInTest
{
    // ---- scene building helpers (as the scene asset would hold the objects) ----

    /// <summary>Adds T with its serialized fields set before Awake, as scene loading does.</summary>
    static T Make<T>(GameObject go, params object[] kv) where T : Component
    {
        // Keep the caller's active flag, so objects deliberately built inactive (the phone, the
        // camera, the video) are still inactive afterwards.
        bool was = go.activeSelf;
        // Unity defers Awake on components of an inactive GameObject until it is activated, so the
        // fields set below are in place before Awake runs.
        go.SetActive(false);
        // If the object already carries a T, that component's fields are set instead of a second
        // one being added; the arguments alternate field name and value at every call site here.
        var c = go.GetComponent<T>() ?? go.AddComponent<T>();
        Set(c, kv);
        // Reactivating an object that was active runs Awake and OnEnable now; an object that was
        // inactive waits for the caller's own SetActive(true).
        go.SetActive(was);
        return c;
    }

    /// <summary>
    /// UI objects get a RectTransform at creation, so the layout values the tests read, such as
    /// anchoredPosition, exist from the start.
    /// </summary>
    static GameObject UI(string name, Transform parent = null)
    {
        var go = new GameObject(name, typeof(RectTransform));
        // worldPositionStays is false, so the child keeps its local values instead of being offset
        // to hold its world position under the new parent.
        if (parent) go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>
    /// Each call makes a distinct 8x8 sprite with a centred pivot; the tests compare these sprites
    /// by reference to tell which one a component chose.
    /// </summary>
    static Sprite NewSprite() => Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.one / 2);

    /// <summary>Wait --bool--> Enter --> shown (held), and back through Exit to Wait.</summary>
    static Animator ShowHide(GameObject go, string param, string shown) => Anim(go, c =>
    {
        // One bool drives both directions: true leads from Wait into the shown state, and false
        // leads back out through Exit.
        c.AddParameter(param, PT.Bool);
        var wait = c.AddState("Wait", 1f, true);
        var enter = c.AddState("Enter", 0.5f);
        var show = c.AddState(shown, 1f, true);
        var exit = c.AddState("Exit", 0.5f);
        // Only Wait checks the bool going true and only the shown state checks it going false, so
        // a change made during Enter or Exit takes effect once that half-second state has
        // finished.
        wait.AddTransition(enter).AddCondition(ACM.If, 0, param);
        // Enter and Exit leave through transitions that have no condition, so the object settles
        // in the shown state or back in Wait on its own.
        enter.AddTransition(show, true);
        show.AddTransition(exit).AddCondition(ACM.IfNot, 0, param);
        exit.AddTransition(wait, true);
    });

    /// <summary>
    /// A bare Flowchart on its own GameObject; the blocks and commands below are added as
    /// components on that same object.
    /// </summary>
    static Flowchart NewFlowchart() => new GameObject("Flowchart").AddComponent<Flowchart>();

    /// <summary>
    /// Blocks are components on the flowchart's GameObject, so fc.FindBlock can find them by the
    /// BlockName set here. Commands run in the order they are passed.
    /// </summary>
    static Block AddBlock(Flowchart fc, string name, params Command[] cmds)
    {
        var b = fc.gameObject.AddComponent<Block>();
        b.BlockName = name;
        // The same command component can be listed only after it exists, which is why Cmd calls
        // are nested inside AddBlock calls.
        b.CommandList.AddRange(cmds);
        return b;
    }

    /// <summary>
    /// A command created here is in no block until it is listed in AddBlock. This lets the last
    /// test create one command ahead of time and append it to two different blocks.
    /// </summary>
    static T Cmd<T>(Flowchart fc, params object[] kv) where T : Command
    {
        var c = fc.gameObject.AddComponent<T>();
        Set(c, kv);
        return c;
    }

    /// <summary>
    /// Fungus raises ExecutionCount when a block starts, so this is true as soon as the block has
    /// begun, even while it is still running.
    /// </summary>
    static bool Ran(Block b) => b.ExecutionCount > 0;

    // ---- the game world: GlobalUI from the start's builder, plus scenes built here ----

    static SceneData Data(string name, SceneType type)
    {
        // The asset's name is the key under which Boot registers the scene's builder. Front and
        // tutorial postcard sprites are filled in so that no scene entry lacks its postcard art.
        var d = ScriptableObject.CreateInstance<SceneData>();
        d.name = name;
        d.sceneType = type;
        d.postcardSpriteFront = NewSprite();
        d.postcardSpriteTutorial = new[] { NewSprite() };
        return d;
    }

    /// <summary>Registers GlobalUI and the given scenes, loads GlobalUI with the first scene as the
    /// scene play starts from, and runs until the game state has started it.</summary>
    static void Boot(Action<NorlaNiaDataStore> setup, params (string name, SceneType type, Action build)[] scenes)
    {
        // AllScenes is static, so it is cleared first to drop the scenes of an earlier test; it
        // then holds exactly the scenes given, in the order given.
        NorlaNiaStart.GlobalUIScene.AllScenes.Clear();
        foreach (var sc in scenes)
        {
            NorlaNiaStart.GlobalUIScene.AllScenes.Add(Data(sc.name, sc.type));
            var build = sc.build;
            // The builder runs on every load of that scene, so a reload such as a game retry
            // creates new objects and reassigns the test's captured locals.
            StandIn.RegisterScene(sc.name, _ => build());
        }
        // GlobalUI is registered only after AllScenes holds every scene of this test.
        NorlaNiaStart.GlobalUIScene.Register();
        StandIn.LoadSceneNow(NorlaNiaStart.GlobalUIScene.Name);
        // setup runs after GlobalUI has made the data store and before the first scene loads, so a
        // time set with DebugSetTime is already in place when that scene is entered.
        setup?.Invoke(NorlaNiaDataStore.Instance);
        // The first scene is loaded additively, next to GlobalUI, and becomes the scene play
        // starts from.
        StandIn.LoadSceneNow(scenes[0].name, UnityEngine.SceneManagement.LoadSceneMode.Additive);
        // Up to ten seconds of stepped time are allowed for the entry to finish; if it does not,
        // the test fails before its own steps begin.
        Assert.True(StandIn.RunUntil(() => NorlaNiaStateMachine.Instance.InGameSceneState && !NorlaNiaStateMachine.Instance.IsTransitioning, 10));
    }

    /// <summary>
    /// Needs the scene root's name to match and the state machine to have settled, so a scene that
    /// has loaded but is still in transition does not count yet.
    /// </summary>
    static bool InScene(string name) =>
        NorlaNiaGameScene.Instance && NorlaNiaGameScene.Instance.SceneName == name
        && NorlaNiaStateMachine.Instance.InGameSceneState && !NorlaNiaStateMachine.Instance.IsTransitioning;

    /// <summary>The scene root every location and game has, with its button roots.</summary>
    static NorlaNiaGameScene SceneRoot(string containing = null, PhoneBehaviour phone = null)
    {
        var go = new GameObject("GameScene");
        // Each button root is created as a child of the scene root, with the name of its role.
        GameObject R(string n) { var r = new GameObject(n); r.transform.SetParent(go.transform); return r; }
        // containingSceneName is the scene a game returns to when it is won (LocationBar for the
        // claw machine) and is null for a location. phone is passed only where a test uses the
        // phone.
        return Make<NorlaNiaGameScene>(go, "allButtonsRoot", R("Buttons"), "backButtonRoot", R("Back"), "suitcaseButtonRoot", R("Suitcase"),
            "watchButtonRoot", R("Watch"), "mapButtonRoot", R("Map"), "winGameButtonRoot", R("Win"), "loseGameButtonRoot", R("Lose"),
            "containingSceneName", containing, "phone", phone, "dataStore", NorlaNiaDataStore.Instance);
    }

    /// <summary>The postcard prefab: its animator runs offer, flip, blur hold, win and lose cards.</summary>
    static PostcardBehaviour NewPostcard()
    {
        var go = UI("Postcard");
        // The RawImage on the root is the backing that the postcard draws behind itself.
        go.AddComponent<RawImage>();
        Anim(go, c =>
        {
            // There is one trigger per button or result, plus the SpecialGame bool, which sends
            // Play down a different exit.
            foreach (var t in new[] { "PlayPrompt", "Play", "Pass", "YouWin", "YouLose" }) c.AddParameter(t, PT.Trigger);
            c.AddParameter("SpecialGame", PT.Bool);
            var wait = c.AddState("Wait");
            var prompt = c.AddState("Prompt", 0.5f, true);
            var rotate = c.AddState("Rotate", 0.5f);
            // After the flip, HoldBlur loops until something else moves the card on. The first
            // test waits for this state before the card goes to the game.
            var hold = c.AddState("HoldBlur", 1f, true);
            var special = c.AddState("SpecialGameExit", 0.5f);
            var specialDone = c.AddState("SpecialGameExitDone", 1f, true);
            var close = c.AddState("Close", 0.3f);
            var win = c.AddState("Win", 0.5f, true);
            var lose = c.AddState("Lose", 0.5f, true);
            var replay = c.AddState("LossReplayReady", 1f, true);
            // From Wait, the card can open as an offer (Prompt) or straight into a result (Win or
            // Lose).
            wait.AddTransition(prompt).AddCondition(ACM.If, 0, "PlayPrompt");
            wait.AddTransition(win).AddCondition(ACM.If, 0, "YouWin");
            wait.AddTransition(lose).AddCondition(ACM.If, 0, "YouLose");
            // This transition is added before the plain Play transition, so when SpecialGame is
            // set, Play follows it into SpecialGameExit instead of Rotate.
            var toSpecial = prompt.AddTransition(special);
            toSpecial.AddCondition(ACM.If, 0, "Play");
            toSpecial.AddCondition(ACM.If, 0, "SpecialGame");
            prompt.AddTransition(rotate).AddCondition(ACM.If, 0, "Play");
            // An animation event named RotateHalfway is placed at 0.5 into Rotate, and the
            // behaviour receives it under that name.
            rotate.AddEvent(0.5f, "RotateHalfway");
            rotate.AddTransition(hold, true);
            special.AddTransition(specialDone, true);
            // From Lose, Play leads to LossReplayReady, the retry path. From Win, no Play
            // transition is added.
            lose.AddTransition(replay).AddCondition(ACM.If, 0, "Play");
            // Pass closes the card from Prompt, Win or Lose alike, and Close returns to Wait by
            // itself.
            foreach (var st in new[] { prompt, win, lose }) st.AddTransition(close).AddCondition(ACM.If, 0, "Pass");
            close.AddTransition(wait, true);
        });
        // Img and Btn make children of the postcard. Each button gets an Image so it has a graphic
        // to show.
        Image Img(string n) => UI(n, go.transform).AddComponent<Image>();
        Button Btn(string n) { var b = UI(n, go.transform).AddComponent<Button>(); b.gameObject.AddComponent<Image>(); return b; }
        // The tests later look up the children LossRetry and Pass by name; those are the objects
        // passed here as lossRetryButton and passButton.
        var postcard = Make<PostcardBehaviour>(go, "shadowImage", Img("Shadow"), "postcardImage", Img("Front"), "medalImage", Img("Medal"),
            "playButton", Btn("Play"), "passButton", Btn("Pass"), "winNextButton", Btn("WinNext"), "lossPassButton", Btn("LossPass"),
            "lossRetryButton", Btn("LossRetry"), "dataStore", NorlaNiaDataStore.Instance);
        return postcard;
    }

    /// <summary>
    /// Only layer 0 is checked. During a transition the current state is still the one being left,
    /// so waiting for a state's name waits until the card has arrived there.
    /// </summary>
    static bool CardIn(PostcardBehaviour p, string state) => p.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(state);

    // ---- J24 postcard ----

    [Fact]
    public void PostcardOffersTheGamePlaysItThenLostRetriesAndWonReturns()
    {
        // Whichever builder ran last sets these. After the move to ClawMachine, they hold that
        // scene's card and flowchart.
        PostcardBehaviour card = null;
        Flowchart fc = null;
        Boot(null, ("LocationBar", SceneType.Environment, () =>
            {
                SceneRoot();
                card = NewPostcard();
                fc = NewFlowchart();
                AddBlock(fc, "Passed");
                // Passed is added on the line above, so FindBlock returns it and the offer command
                // holds that block as its reject block.
                AddBlock(fc, "Offer", Cmd<ShowGamePostcardCommand>(fc, "sceneName", "ClawMachine", "rejectBlock", fc.FindBlock("Passed")));
            }),
            ("ClawMachine", SceneType.Game, () =>
            {
                SceneRoot("LocationBar");
                card = NewPostcard();
                fc = NewFlowchart();
                AddBlock(fc, "Next");
                AddBlock(fc, "Lost", Cmd<ShowLostGameCommand>(fc, "passBlock", fc.FindBlock("Next")));
                AddBlock(fc, "Won", Cmd<ShowWonGameCommand>(fc));
            }));
        var store = NorlaNiaDataStore.Instance;
        // Baseline for the time checks. Entering the game adds MinutesPerGame, and each retry adds
        // MinutesPerReplay on top.
        int minutes = store.Time.TotalMinutes;

        // Pass dismisses the offer into the reject block.
        fc.ExecuteBlock("Offer");
        // The offer has opened once the card reaches Prompt; its mode is checked as Play before
        // Pass is clicked.
        Assert.True(StandIn.RunUntil(() => CardIn(card, "Prompt"), 2));
        Assert.Equal(PostcardBehaviour.PostcardMode.Play, card.Mode);
        // The click handlers are called directly rather than through the buttons' onClick.
        card.PassClicked();
        // Pass ends in the reject block given to the offer command.
        Assert.True(StandIn.RunUntil(() => Ran(fc.FindBlock("Passed")), 2));
        Assert.False(card.Visible);

        // Play flips the card and, once it holds the blur, goes to the game.
        fc.ExecuteBlock("Offer");
        Assert.True(StandIn.RunUntil(() => CardIn(card, "Prompt"), 2));
        card.PlayClicked();
        // Play flips the card and then loads ClawMachine.
        Assert.True(StandIn.RunUntil(() => InScene("ClawMachine"), 10));
        // Entering the game unloads the location instead of stacking the game on top of it.
        Assert.False(UnityEngine.SceneManagement.SceneManager.GetSceneByName("LocationBar").isLoaded);
        // A fresh game starts with the full RetryAttemptCount. RetriesLeft is static, so it lasts
        // across the reloads that follow.
        Assert.Equal(NorlaNiaGameScene.RetryAttemptCount, NorlaNiaGameScene.RetriesLeft);
        Assert.Equal(minutes + NorlaNiaGameScene.MinutesPerGame, store.Time.TotalMinutes);

        // Lost: retry reloads the same game, costing a retry and 15 minutes.
        fc.ExecuteBlock("Lost");
        Assert.True(StandIn.RunUntil(() => CardIn(card, "Lose"), 2));
        // On the first loss the retry button is shown, because a retry is left and there is enough
        // time before the next event.
        Assert.True(card.transform.Find("LossRetry").gameObject.activeSelf);
        card.LoseRetryClicked();
        // The old root is taken before any frames are stepped, so the wait below can only end on
        // the reloaded scene's new root.
        var old = NorlaNiaGameScene.Instance;
        Assert.True(StandIn.RunUntil(() => NorlaNiaGameScene.Instance != old && InScene("ClawMachine"), 10));
        // The next test starts with 2 retries left, and one retry here leaves 1.
        Assert.Equal(1, NorlaNiaGameScene.RetriesLeft);
        Assert.Equal(minutes + NorlaNiaGameScene.MinutesPerGame + NorlaNiaGameScene.MinutesPerReplay, store.Time.TotalMinutes);

        // Lost then pass: complete but not won, and the pass block runs.
        fc.ExecuteBlock("Lost");
        // Second loss in the same game. This time Pass is taken instead of retry.
        Assert.True(StandIn.RunUntil(() => CardIn(card, "Lose"), 2));
        card.LosePassClicked();
        // The pass block given to the lost command runs.
        Assert.True(StandIn.RunUntil(() => Ran(fc.FindBlock("Next")), 2));
        Assert.True(store.GameIsComplete("ClawMachine"));
        Assert.False(store.GameWon("ClawMachine"));

        // Won with no next block: marked won and complete, back to the containing scene.
        fc.ExecuteBlock("Won");
        Assert.True(StandIn.RunUntil(() => CardIn(card, "Win"), 2));
        // The won command has no next block, so the next click falls back to the scene root's
        // containingSceneName.
        card.WinNextClicked();
        // The game counts as won right after the click, before the scene change back has finished.
        Assert.True(store.GameWon("ClawMachine"));
        Assert.True(StandIn.RunUntil(() => InScene("LocationBar"), 10));
    }

    [Fact]
    public void LostCardOffersRetryOnlyWhileRetriesAndHalfAnHourRemain()
    {
        PostcardBehaviour card = null;
        Flowchart fc = null;
        // The clock is set to 8:00 before the game starts. Entering costs MinutesPerGame, which
        // puts play at the 8:30 noted below.
        Boot(s => s.DebugSetTime(8, 0), ("ClawMachine", SceneType.Game, () =>
            {
                SceneRoot("LocationBar");
                card = NewPostcard();
                fc = NewFlowchart();
                // AddBlock returns the new Pass block inline, so passBlock refers to it without a
                // second lookup.
                AddBlock(fc, "Lost", Cmd<ShowLostGameCommand>(fc, "passBlock", AddBlock(fc, "Pass")));
            }),
            ("LocationBar", SceneType.Environment, () => SceneRoot()));
        var store = NorlaNiaDataStore.Instance;
        bool LoseOffersRetry()
        {
            fc.ExecuteBlock("Lost");
            Assert.True(StandIn.RunUntil(() => CardIn(card, "Lose"), 2));
            bool retry = card.transform.Find("LossRetry").gameObject.activeSelf;
            card.WonWithFungusCallback(fc, "Pass"); // refused while a card is up
            // The refused win callback leaves the card in Lose mode.
            Assert.Equal(PostcardBehaviour.PostcardMode.Lose, card.Mode);
            card.LosePassClicked();
            Assert.True(StandIn.RunUntil(() => !card.Visible && !fc.HasExecutingBlocks(), 2));
            return retry;
        }

        Assert.Equal(2, NorlaNiaGameScene.RetriesLeft); // 8:30 after entering, 90 minutes to the next event
        Assert.True(LoseOffersRetry());
        // RetriesLeft is a settable static, so the count can be forced without playing more
        // losses.
        NorlaNiaGameScene.RetriesLeft = 0;
        Assert.False(LoseOffersRetry());
        NorlaNiaGameScene.RetriesLeft = 2;
        Assert.False(LoseOffersRetry()); // once hidden, retry stays off on this card

        // The old card keeps retry off once it has been hidden, so the time checks below each use
        // a fresh card.
        card = NewPostcard();
        // The 8:30 start plus 90 minutes puts the next event at 10:00. From 9:31, 29 minutes
        // remain and retry is off; from 9:30, 30 remain and retry is on, so exactly half an hour
        // is enough.
        store.DebugSetTime(9, 31);
        Assert.False(LoseOffersRetry()); // 29 minutes left
        card = NewPostcard();
        store.DebugSetTime(9, 30);
        Assert.True(LoseOffersRetry());

        // An offer for a scene the state machine does not know is refused.
        card.ShowWithFungusCallback("Nowhere", fc, null, "Pass");
        // Half a second is long enough for a card to have appeared if the offer had been accepted.
        StandIn.RunFor(0.5f);
        Assert.False(card.Visible);
    }

    // ---- J26 phone ----

    static PhoneTextMessageState.Message Text(string content, bool sent = false) =>
        new PhoneTextMessageState.Message { content = content, type = sent ? PhoneTextMessageState.MessageType.Send : PhoneTextMessageState.MessageType.Receive };

    /// <summary>The phone prefab: open/close animator, the conversation list and the bubble prefabs.</summary>
    static PhoneBehaviour NewPhone(params object[] messageSets)
    {
        // The phone is inactive while it is built and is activated last, so every component's
        // Awake sees its fields.
        var go = UI("Phone");
        go.SetActive(false);
        go.AddComponent<CanvasGroup>();
        ShowHide(go, "Open", "Open");
        var prefabs = UI("Prefabs", go.transform);
        // Each bubble prefab holds its component and backing image on the outer object, and the
        // text, picture or typing dots on an inner child named child.
        GameObject Bubble<T>(string n, string child, params object[] kv) where T : PhoneTextMessage
        {
            var b = UI(n, prefabs.transform);
            b.AddComponent<VerticalLayoutGroup>();
            b.AddComponent<LayoutElement>().minHeight = 40;
            b.AddComponent<CanvasGroup>();
            var inner = UI(child, b.transform);
            inner.AddComponent<LayoutElement>();
            inner.AddComponent<CanvasGroup>();
            // Any fields passed as kv come first, followed by the backing image that every kind of
            // bubble has.
            var args = new List<object>(kv) { "backingContent", b.AddComponent<Image>() };
            // Plain text bubbles get textContent and image bubbles get image. Both typing and
            // image bubbles get dotsGroup, taken from the inner CanvasGroup.
            if (typeof(T) == typeof(PhoneTextMessage)) args.AddRange(new object[] { "textContent", inner.AddComponent<Text>() });
            if (typeof(T) == typeof(PhoneTextMessageImage)) args.AddRange(new object[] { "image", inner.AddComponent<Image>() });
            if (typeof(T) != typeof(PhoneTextMessage)) args.AddRange(new object[] { "dotsGroup", inner.GetComponent<CanvasGroup>() });
            Make<T>(b, args.ToArray());
            return b;
        }
        var textsGo = UI("Texts", go.transform);
        // Texts, where the messages appear, starts inactive under the phone.
        textsGo.SetActive(false);
        var content = UI("Content", textsGo.transform);
        var audio = go.AddComponent<AudioSource>();
        // messageSets alternates a serialized message-list name with its array. The bubble
        // prefabs, header, shared AudioSource and two clips follow; each clip is 4410 mono samples
        // at 44100 Hz, which is 0.1 s.
        var args2 = new List<object>(messageSets)
        {
            "receivedTextPrefab", Bubble<PhoneTextMessage>("Received", "Text"), "sentTextPrefab", Bubble<PhoneTextMessage>("Sent", "Text"),
            "receivedTypingPrefab", Bubble<PhoneTextMessageTyping>("ReceivedTyping", "Dots"), "sentTypingPrefab", Bubble<PhoneTextMessageTyping>("SentTyping", "Dots"),
            "receivedImagePrefab", Bubble<PhoneTextMessageImage>("ReceivedImage", "Picture"),
            "contentRoot", content.transform, "headerText", UI("Header", textsGo.transform).AddComponent<Text>(), "audioSource", audio,
            "sendClip", AudioClip.Create("Send", 4410, 1, 44100, false), "receiveClip", AudioClip.Create("Receive", 4410, 1, 44100, false)
        };
        // The text state and the phone refer to each other, so the phone is set on texts once both
        // exist.
        var texts = Make<PhoneTextMessageState>(textsGo, args2.ToArray());
        var phone = Make<PhoneBehaviour>(go, "texts", texts, "audioSource", audio);
        Set(texts, "phone", phone);
        go.SetActive(true);
        return phone;
    }

    /// <summary>
    /// Counts the bubbles under Texts/Content. A typing bubble that is replaced by its message
    /// leaves the count unchanged, as the phone test checks.
    /// </summary>
    static int Bubbles(PhoneBehaviour phone) => phone.transform.Find("Texts/Content").childCount;

    /// <summary>
    /// A mouse press followed by 0.1 s of frames, so the phone has handled the click before the
    /// next assertion.
    /// </summary>
    static void ClickOnce()
    {
        StandIn.PressKey(KeyCode.Mouse0);
        StandIn.RunFor(0.1f);
    }

    [Fact]
    public void PhonePlaysShyTexterOnEntryMessageByMessageAndTerryOnRequest()
    {
        PhoneBehaviour phone = null;
        var picture = NewSprite();
        Boot(null, ("LocationBarOutdoors", SceneType.Environment, () =>
        {
            // Two conversations are set: firstVisitBarExtMessages, which plays on entering this
            // location, and terryMessages, which plays on request. In between sit typing dots (0.5
            // s), a picture and a 0.5 s pause.
            phone = NewPhone("firstVisitBarExtMessages", new[]
            {
                Text("u there?"),
                new PhoneTextMessageState.Message { type = PhoneTextMessageState.MessageType.Receive, isTypingAnimation = true, waitTime = 0.5f },
                new PhoneTextMessageState.Message { type = PhoneTextMessageState.MessageType.Receive, sprite = picture },
                new PhoneTextMessageState.Message { justWait = true, waitTime = 0.5f },
                Text("yes", true),
            }, "terryMessages", new[] { Text("Terry here"), Text("ok", true) });
            SceneRoot(null, phone);
        }));
        var header = phone.transform.Find("Texts/Header").GetComponent<Text>();
        // The sequence is already recorded as seen once the scene is up, before its first text
        // arrives.
        Assert.True(NorlaNiaDataStore.Instance.SawShyTexterSequence(ShyTexterSequence.FirstVisitBarExt));

        // The first text arrives after two seconds and the phone opens; a click moves on.
        Assert.True(StandIn.RunUntil(() => Bubbles(phone) == 1, 5));
        Assert.Equal("u there?", phone.transform.Find("Texts/Content").GetChild(0).GetComponentInChildren<Text>().text);
        // A second of frames with no input adds nothing, because a plain message waits for a click
        // before the next one.
        StandIn.RunFor(1.1f);
        Assert.True(phone.Visible);
        Assert.Equal(1, Bubbles(phone)); // waits for the click
        ClickOnce();
        // Typing dots come and go by themselves, then the picture waits for a click.
        var content = phone.transform.Find("Texts/Content");
        // The typing message follows right after the click and moves on by itself after its
        // waitTime.
        Assert.True(StandIn.RunUntil(() => Bubbles(phone) == 2, 1));
        Assert.IsType<PhoneTextMessageTyping>(content.GetChild(1).GetComponent<PhoneTextMessage>());
        // The picture takes the typing bubble's place, so the count stays at two.
        Assert.True(StandIn.RunUntil(() => Bubbles(phone) == 2 && content.GetChild(1).GetComponent<PhoneTextMessageImage>(), 3));
        Assert.Same(picture, content.GetChild(1).Find("Picture").GetComponent<Image>().sprite);
        StandIn.RunFor(1f);
        Assert.Equal(2, Bubbles(phone));
        ClickOnce();
        StandIn.RunFor(0.3f);
        Assert.Equal(2, Bubbles(phone)); // the pause
        // The justWait step lasts 0.5 s, after which the sent reply appears.
        Assert.True(StandIn.RunUntil(() => Bubbles(phone) == 3, 1));
        StandIn.RunFor(0.6f); // the bubble grows in before a click counts
        ClickOnce();
        Assert.True(StandIn.RunUntil(() => !phone.Visible, 3)); // closed after the last one

        Assert.Equal("", header.text); // the shy texter keeps the header as it was
        phone.OpenAndShowTerryText();
        // Terry's conversation adds to the same content, so the count goes from 3 to 4 and then 5,
        // and the header is set to Terry.
        Assert.True(StandIn.RunUntil(() => Bubbles(phone) == 4 && phone.Visible, 5));
        Assert.Equal("Terry", header.text);
        StandIn.RunFor(1.1f);
        ClickOnce();
        Assert.True(StandIn.RunUntil(() => Bubbles(phone) == 5, 1));
        StandIn.RunFor(0.6f);
        ClickOnce();
        Assert.True(StandIn.RunUntil(() => !phone.Visible, 3));

        // Opened after a long wait, the phone is open only once its opening clip has played.
        StandIn.RunFor(1.5f);
        bool opened = false;
        // A local coroutine turns the end of OpenAsync into a flag the test can check.
        IEnumerator Open() { yield return phone.OpenAsync(); opened = true; }
        phone.StartCoroutine(Open());
        // After one frame the opening is still under way, so the flag must still be false.
        StandIn.Step();
        Assert.False(opened);
        Assert.True(StandIn.RunUntil(() => opened, 2));
        Assert.True(phone.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Open"));
    }

    [Fact]
    public void PhoneAndSpecialPostcardRouteByTimeAndTrollyRule()
    {
        // Both special conversations end on this scene message. Which scene actually follows
        // depends on the time and the location, as the entries below check.
        var toScene = new PhoneTextMessageState.Message { targetScene = "go" };
        // Enters a location at a time of day; its special texts run up to their scene message.
        void Enter(string location, int hours, int minutes, bool texts = true)
        {
            // Each entry starts from a reset world and boots again with its own clock.
            StandIn.Reset();
            // Only the entered location gets a phone. The others are bare scene roots that the
            // routing can lead to.
            Boot(s => s.DebugSetTime(hours, minutes), (location, SceneType.Environment, () => SceneRoot(null, NewPhone(
                    "safeCodeMessages", new[] { Text("safe?"), toScene }, "mazeMessages", new[] { Text("maze?"), toScene }))),
                ("LocationIntro", SceneType.Intro, () => SceneRoot()), ("LocationPreMaze", SceneType.Environment, () => SceneRoot()),
                ("LocationSubwayCar", SceneType.SubwayCar, () => SceneRoot()), ("Shoes", SceneType.Game, () => SceneRoot()));
            // When texts is false, the test drives the postcard itself and does not wait for a
            // conversation.
            if (!texts) return;
            // The phone was created inside the builder and not captured, so it is reached through
            // PhoneBehaviour.Instance.
            Assert.True(StandIn.RunUntil(() => Bubbles(PhoneBehaviour.Instance) == 1, 5));
            StandIn.RunFor(1.1f);
            ClickOnce();
        }

        // Before 17:00 the text leads to LocationIntro; from the arcade directly.
        Enter("LocationArcade", 9, 50);
        Assert.True(StandIn.RunUntil(() => InScene("LocationIntro"), 10));
        Assert.False(NorlaNiaStateMachine.Instance.NightTrolly);

        // From 17:00 to LocationPreMaze, and from a trolly location by the night trolly.
        Enter("LocationBar", 18, 50);
        Assert.True(StandIn.RunUntil(() => InScene("LocationSubwayCar"), 10));
        Assert.True(NorlaNiaStateMachine.Instance.NightTrolly);
        Assert.Equal("LocationPreMaze", NorlaNiaStateMachine.Instance.LongTravelDestination);

        // The special postcard has no pass; play goes straight to the game from the restaurant ...
        Enter("LocationRestaurant", 12, 0, false);
        var card = NewPostcard();
        // The special-game card hides its Pass button.
        card.ShowForSpecialGame("Shoes");
        Assert.False(card.transform.Find("Pass").gameObject.activeSelf);
        // Half a second of frames gives the card time to open before Play is clicked.
        StandIn.RunFor(0.5f);
        card.PlayClicked();
        Assert.True(StandIn.RunUntil(() => InScene("Shoes"), 10));

        // ... and by the trolly from elsewhere.
        Enter("LocationBar", 12, 0, false);
        card = NewPostcard();
        card.ShowForSpecialGame("Shoes");
        StandIn.RunFor(0.5f);
        card.PlayClicked();
        // From LocationBar the special game is also reached through the subway car, with Shoes
        // kept as the destination.
        Assert.True(StandIn.RunUntil(() => InScene("LocationSubwayCar"), 10));
        Assert.Equal("Shoes", NorlaNiaStateMachine.Instance.LongTravelDestination);
    }

    // ---- J27 acquired modal ----

    /// <summary>Unscaled, as the game is paused while it shows.</summary>
    static void ModalAnimator(GameObject go) => ShowHide(go, "Visible", "Show").updateMode = AnimatorUpdateMode.UnscaledTime;

    [Fact]
    public void UnlockCommandsPauseShowTheMedalAndPieceAndOkResumes()
    {
        AcquiredModal modal = null;
        Flowchart fc = null;
        // A controller with a single looping state. The test checks that the modal puts it on the
        // medal animator for Maria.
        var mariaMedal = new AnimatorController();
        mariaMedal.AddState("Spin", 1f, true);
        Boot(null, ("LocationBar", SceneType.Environment, () =>
        {
            SceneRoot();
            var go = UI("Acquired");
            go.AddComponent<CanvasGroup>();
            var medal = UI("Medal", go.transform);
            medal.AddComponent<CanvasGroup>();
            ModalAnimator(medal);
            var medalImage = UI("MedalImage", medal.transform).AddComponent<Image>();
            var puzzle = UI("Puzzle", go.transform);
            puzzle.AddComponent<CanvasGroup>();
            ModalAnimator(puzzle);
            // Both groups start inactive, and the modal turns on only the one it is showing.
            medal.SetActive(false);
            puzzle.SetActive(false);
            modal = Make<AcquiredModal>(go, "dataStore", NorlaNiaDataStore.Instance, "renderTexture", new RenderTexture(320, 180, 0),
                "backing", UI("Backing", go.transform).AddComponent<RawImage>(), "puzzleGroup", puzzle.GetComponent<CanvasGroup>(),
                "medalGroup", medal.GetComponent<CanvasGroup>(), "medalImage", medalImage, "medalAnimator", medalImage.gameObject.AddComponent<Animator>(),
                "animatorMappings", new[] { new AcquiredModal.CharToAnimatorMapping { character = CollectibleCharacter.Maria, animatorController = mariaMedal } });
            fc = NewFlowchart();
            // The medal and then puzzle piece 3, in one block, so the second modal appears only
            // after the first has been dismissed.
            AddBlock(fc, "Found", Cmd<UnlockFamilyCommand>(fc, "familyCharacter", CollectibleCharacter.Maria), Cmd<UnlockPuzzleCommand>(fc, "puzzlePieceID", 3));
        }));
        var store = NorlaNiaDataStore.Instance;
        var block = fc.FindBlock("Found");
        var group = modal.GetComponent<CanvasGroup>();
        var medalGroup = modal.transform.Find("Medal").gameObject;
        var puzzleGroup = modal.transform.Find("Puzzle").gameObject;

        fc.ExecuteBlock("Found");
        Assert.True(StandIn.RunUntil(() => modal.Visible, 1));
        // A time scale of 0 means the game is paused while the modal is up.
        Assert.Equal(0f, Time.timeScale);
        // The portrait is already unlocked in the store while the modal is still showing.
        Assert.True(store.PortraitUnlocked(CollectibleCharacter.Maria));
        Assert.True(medalGroup.activeSelf && !puzzleGroup.activeSelf);
        Assert.Same(mariaMedal, modal.transform.Find("Medal/MedalImage").GetComponent<Animator>().runtimeAnimatorController);
        Assert.Equal(1f, group.alpha);
        Assert.True(StandIn.RunUntil(() => group.interactable, 2)); // OK is live once the medal is shown
        StandIn.RunFor(1f);
        Assert.True(block.IsExecuting() && modal.Visible); // held while paused

        modal.BadgeOKClicked();
        Assert.True(StandIn.RunUntil(() => !modal.Visible, 2));
        // OK restores a time scale of 1 and turns the medal group off again.
        Assert.Equal(1f, Time.timeScale);
        Assert.False(medalGroup.activeSelf);

        // Then the puzzle piece, the same way.
        Assert.True(StandIn.RunUntil(() => modal.Visible && group.interactable, 3));
        Assert.True(puzzleGroup.activeSelf);
        // As with the medal, the piece is recorded as found while its modal shows.
        Assert.True(store.FoundPuzzlePiece(3));
        Assert.Equal(0f, Time.timeScale);
        modal.PuzzleOKClicked();
        Assert.True(StandIn.RunUntil(() => !block.IsExecuting(), 3));
        Assert.False(modal.Visible);
        Assert.Equal(1f, Time.timeScale);

        // Found before: nothing shows and the block runs straight through.
        fc.ExecuteBlock("Found");
        // Both commands finish within a second because nothing waits for a click.
        Assert.True(StandIn.RunUntil(() => block.ExecutionCount == 2 && !block.IsExecuting(), 1));
        Assert.False(modal.Visible);
        // The portrait count stays at one: unlocking Maria again adds nothing.
        Assert.Equal(1, store.TotalPortraitsUnlocked());
    }

    // ---- J25 notepad ----

    [Fact]
    public void NotepadAsksThreeQuestionsThenNextAndCancelRunsItsBlock()
    {
        // The asked flags are checked through this SaveDepot by key; it is initialized at the
        // platform's persistent data path.
        var depot = new GameObject("SaveDepot").AddComponent<SaveDepot>();
        depot.Initialize(Application.persistentDataPath);
        var pad = UI("Notepad");
        ShowHide(pad, "Visible", "Hold");
        Button Btn(string n) { var b = UI(n, pad.transform).AddComponent<Button>(); b.gameObject.AddComponent<Image>(); return b; }
        var whom = Btn("Whom"); var pat = Btn("Pat"); var evt = Btn("Event"); var next = Btn("Next");
        Sprite clear = NewSprite(), check = NewSprite();
        var notepad = Make<NotepadBehaviour>(pad, "whomButton", whom, "patButton", pat, "eventButton", evt,
            "nextButton", next, "clearSprite", clear, "checkmarkSprite", check);
        // The listeners are added here so that the onClick.Invoke calls below reach the notepad's
        // handlers.
        whom.onClick.AddListener(notepad.WhomClicked);
        pat.onClick.AddListener(notepad.PatClicked);
        evt.onClick.AddListener(notepad.EventClicked);
        next.onClick.AddListener(notepad.NextClicked);

        var fc = NewFlowchart();
        // Each question's block goes back to the notepad, as the talk scripts do.
        var whomB = AddBlock(fc, "Whom", Cmd<RestoreNotepadCommand>(fc));
        var patB = AddBlock(fc, "Pat", Cmd<RestoreNotepadCommand>(fc));
        var evtB = AddBlock(fc, "Event", Cmd<RestoreNotepadCommand>(fc));
        var nextB = AddBlock(fc, "Next");
        var cancelB = AddBlock(fc, "Cancel");
        // The character key Bob prefixes the saved flags, such as Bob_WhomAsked. Each question
        // block, plus Next and Cancel, is given to the command.
        AddBlock(fc, "Talk", Cmd<NotepadCommand>(fc, "characterKey", "Bob", "whomBlock", whomB, "patBlock", patB,
            "eventBlock", evtB, "nextBlock", nextB, "cancelBlock", cancelB));

        fc.ExecuteBlock("Talk");
        var rect = pad.GetComponent<RectTransform>();
        // The notepad is up once its animator holds in Hold.
        Assert.True(StandIn.RunUntil(() => pad.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Hold"), 3));
        Assert.True(notepad.Visible);
        Assert.Equal(-282f, rect.anchoredPosition.y); // Next is out of view until all three are asked
        // No question has been asked yet, so the buttons show the clear sprite.
        Assert.Same(clear, whom.GetComponent<Image>().sprite);

        // Each tuple pairs a button with the block it should run and the saved key it should set.
        // The key is also the failure message.
        foreach (var (button, block, key) in new[] { (whom, whomB, "Bob_WhomAsked"), (pat, patB, "Bob_PatAsked"), (evt, evtB, "Bob_EventAsked") })
        {
            button.onClick.Invoke();
            StandIn.Step();
            button.onClick.Invoke(); // a second click during the hide runs nothing more
            Assert.True(StandIn.RunUntil(() => Ran(block) && notepad.Visible
                && pad.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Hold"), 3), key);
            // GetPersistent falls back to false, so a key that was never saved fails here.
            Assert.True(depot.GetPersistent(key, false));
        }
        // With all three asked, the buttons show the checkmark and the pad has slid to 0, which
        // brings Next into view.
        Assert.Same(check, whom.GetComponent<Image>().sprite);
        Assert.Equal(0f, rect.anchoredPosition.y);

        next.onClick.Invoke();
        Assert.True(StandIn.RunUntil(() => Ran(nextB), 3));
        Assert.False(notepad.Visible);
        // The Whom block ran only once despite the double click.
        Assert.Equal(1, whomB.ExecutionCount);

        // The backing's cancel hides the notepad and runs the cancel block.
        fc.ExecuteBlock("Talk");
        Assert.True(StandIn.RunUntil(() => pad.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Hold"), 3));
        // The handler is called directly, because no backing button is built here.
        notepad.CancelClicked();
        Assert.True(StandIn.RunUntil(() => Ran(cancelB), 3));
        Assert.False(notepad.Visible);
    }

    // ---- J28 special background, focus curtain, drop blur ----

    static NorlaNiaGameCamera NewGameCamera()
    {
        // The camera object stays inactive until all its components are added, so
        // NorlaNiaGameCamera's Awake runs after the others are in place.
        var go = new GameObject("GameCamera");
        go.SetActive(false);
        go.AddComponent<Camera>().orthographic = true;
        go.AddComponent<PostEffectsBase>();
        go.AddComponent<CameraAspectForcer>();
        var cam = go.AddComponent<NorlaNiaGameCamera>();
        go.SetActive(true);
        return cam;
    }

    [Fact]
    public void FocusCurtainAndSpecialBackgroundFadeThroughTheirCommandsAndBlurDrops()
    {
        // The camera is not kept; it only needs to exist in the scene.
        NewGameCamera();
        var buttons = Make<GlobalButtons>(UI("GlobalButtons"));
        buttons.gameObject.AddComponent<CanvasGroup>();
        var dim = UI("Dim").AddComponent<RawImage>();
        // The curtain draws through a 320x180 render texture and dims the view with the dim image.
        var curtain = Make<CloseUpCurtainBehaviour>(UI("Curtain"), "renderTex", new RenderTexture(320, 180, 0), "dimImage", dim);
        var closeup = UI("Closeup").AddComponent<CanvasGroup>();
        // The closeup starts inactive; the focus command turns it on and fades it to alpha 1.
        closeup.gameObject.SetActive(false);

        // The special background is built inactive with one sprite layer, and showing it activates
        // it.
        var sbgGo = new GameObject("SBG");
        sbgGo.SetActive(false);
        new GameObject("Layer0").AddComponent<SpriteRenderer>().transform.SetParent(sbgGo.transform);
        var sbg = Make<SpecialBGBehaviour>(sbgGo, "specialBGMaterial", new Material(Shader.Find("SpecialBG")));

        var card = UI("Postcard");
        card.AddComponent<Animator>();
        var backing = card.AddComponent<RawImage>();
        backing.material = new Material(Shader.Find("Blur"));
        // The fake blur starts at an intensity of 3, which Drop Blur fades to 0.
        var postcard = Make<PostcardBehaviour>(card, "blurIntensity", 3f);

        var fc = NewFlowchart();
        // With waitUntilFinished set, the show and hide commands hold their blocks until their
        // fades end, which the block checks below rely on.
        var show = Cmd<ShowSpecialBGCommand>(fc, "newSbgRoot", sbg, "waitUntilFinished", true);
        var hide = Cmd<HideSpecialBGCommand>(fc, "newSbgRoot", sbg, "waitUntilFinished", true);
        var focus = AddBlock(fc, "Focus", Cmd<ShowFocusCurtain>(fc, "closeup", closeup));
        var sbgBlock = AddBlock(fc, "SBG", show);
        // Unfocus runs the focus command again and then dismisses the closeup. At the end the
        // curtain is hidden.
        var unfocus = AddBlock(fc, "Unfocus", Cmd<ShowFocusCurtain>(fc, "closeup", closeup), Cmd<DismissCloseupCommand>(fc));
        var hideBlock = AddBlock(fc, "Hide", hide);
        var blur = AddBlock(fc, "Blur", Cmd<DropBlurCommand>(fc, "waitUntilFinished", true, "fadeDuration", new FloatData(0.5f)));

        fc.ExecuteBlock("Focus");
        StandIn.RunFor(0.3f);
        Assert.True(focus.IsExecuting()); // waits for the fade-in
        Assert.True(StandIn.RunUntil(() => !focus.IsExecuting(), 2));
        Assert.True(curtain.Visible && closeup.gameObject.activeSelf && dim.enabled);
        // The closeup is fully shown over the dim image, which is at half alpha.
        Assert.Equal(1f, closeup.alpha, 3);
        Assert.Equal(0.5f, dim.color.a, 3);

        // The special background fades in over the curtain, which it drops, and hides the global buttons.
        fc.ExecuteBlock("SBG");
        // The background object is active as soon as the block starts, before its fade-in ends.
        Assert.True(sbgGo.activeSelf);
        Assert.True(StandIn.RunUntil(() => !sbgBlock.IsExecuting(), 2));
        Assert.Equal(1f, sbg.Alpha, 3);
        // The background's BoxCollider2D is enabled while it shows.
        Assert.True(sbgGo.GetComponent<BoxCollider2D>().enabled);
        Assert.True(StandIn.RunUntil(() => !curtain.Visible, 2));
        Assert.False(closeup.gameObject.activeSelf);
        Assert.False(dim.enabled);
        StandIn.RunFor(0.5f);
        // The extra half second lets the global buttons finish fading to 0 behind the background.
        Assert.Equal(0f, buttons.GetComponent<CanvasGroup>().alpha, 3);

        fc.ExecuteBlock("Hide");
        Assert.True(StandIn.RunUntil(() => !hideBlock.IsExecuting(), 2));
        // Hiding the background turns its object off, and the buttons fade back to alpha 1.
        Assert.False(sbgGo.activeSelf);
        StandIn.RunFor(0.5f);
        Assert.Equal(1f, buttons.GetComponent<CanvasGroup>().alpha, 3);

        fc.ExecuteBlock("Unfocus");
        Assert.True(StandIn.RunUntil(() => !unfocus.IsExecuting(), 3));
        Assert.False(curtain.Visible);
        Assert.False(closeup.gameObject.activeSelf);

        // Drop Blur fades the postcard's fake blur out and holds the block until it is gone.
        fc.ExecuteBlock("Blur");
        StandIn.RunFor(0.25f);
        Assert.True(blur.IsExecuting());
        // A quarter second into a 0.5 s fade from 3 to 0, the intensity is near 1.5, which lies
        // well inside 0.1 to 2.9.
        Assert.InRange(postcard.BlurIntensity, 0.1f, 2.9f);
        Assert.True(StandIn.RunUntil(() => !blur.IsExecuting(), 2));
        Assert.Equal(0f, postcard.BlurIntensity);
        // The blur material's _Size follows the intensity down to 0.
        Assert.Equal(0f, backing.material.GetFloat(Shader.PropertyToID("_Size")));

        // The full-screen curtain blocks input from the start of its fade-in to the end of its fade-out.
        var fullGo = UI("FullCurtain");
        var fullGroup = fullGo.AddComponent<CanvasGroup>();
        // The group starts transparent, so the fade-in begins from alpha 0.
        fullGroup.alpha = 0;
        var full = Make<FullScreenCurtain>(fullGo, "canvasGroup", fullGroup, "image", fullGo.AddComponent<Image>());
        full.FadeIn();
        StandIn.RunFor(0.1f);
        // Input is already blocked 0.1 s into the fade-in, while alpha is still below 1.
        Assert.True(full.Blocking && full.Alpha < 1);
        full.FadeOut();
        StandIn.RunFor(0.3f);
        // 0.3 s after FadeOut the curtain still blocks; by 0.6 s it has stopped, with alpha at 0.
        Assert.True(full.Blocking);
        StandIn.RunFor(0.3f);
        Assert.False(full.Blocking);
        Assert.Equal(0f, full.Alpha);

        // Simple curtains close, hold and open again; the image blur reaches its target.
        var curtainsGo = UI("Curtains");
        // The animator comes from ShowHide, with the bool Showing and Down as the state it holds.
        var curtains = Make<SimpleCurtains>(curtainsGo, "animator", ShowHide(curtainsGo, "Showing", "Down"));
        curtains.RunSequence(0.5f);
        StandIn.RunFor(1.7f);
        // At 1.7 s the sequence is still running and the curtains are not yet down. The waits that
        // follow see them come down, go up, and the sequence end.
        Assert.True(curtains.Running && !curtains.CurtainsDown);
        Assert.True(StandIn.RunUntil(() => curtains.CurtainsDown, 0.5f));
        Assert.True(StandIn.RunUntil(() => !curtains.CurtainsDown, 1f));
        Assert.True(StandIn.RunUntil(() => !curtains.Running, 1.5f));
        var blurImage = UI("Blurred").AddComponent<Image>();
        blurImage.material = new Material(Shader.Find("Blur"));
        bool blurred = false;
        // The blur target is 4, with 0.5 as the second argument and a callback that sets the flag.
        // The result is read through BlurBehaviour.SizePropertyId.
        blurImage.gameObject.AddComponent<ImageBlurBehaviour>().Blur(4f, 0.5f, () => blurred = true);
        Assert.True(StandIn.RunUntil(() => blurred, 1));
        Assert.Equal(4f, blurImage.material.GetFloat(BlurBehaviour.SizePropertyId));
    }

    [Fact]
    public void PannerMovesInsideItsBoundsAndReportsTheHeldDrag()
    {
        // Tagging it MainCamera lets Camera.main find it, for turning mouse positions into world
        // points.
        var camGo = new GameObject("Main Camera") { tag = "MainCamera" };
        var cam = camGo.AddComponent<Camera>();
        cam.orthographic = true;
        cam.orthographicSize = 5;
        camGo.transform.position = new Vector3(0, 0, -10);
        var hallway = new GameObject("Hallway");
        var go = new GameObject("Panner");
        // A 4x4 collider around the origin, where the mouse is pressed below.
        go.AddComponent<BoxCollider2D>().size = new Vector2(4, 4);
        // The bounds let x run from 0 to 3 while keeping y at almost 0.
        var panner = Make<ClickDragPanner>(go, "moveThis", hallway, "bounds", new Rect(0, 0, 3, 0.001f));
        NewFlowchart();
        // The counters and the last progress value record every event the panner raises.
        int starts = 0, holds = 0, stops = 0;
        float progress = -1;
        panner.StartDrag += () => starts++;
        panner.DragHold += () => holds++;
        panner.StopDrag += () => stops++;
        // Only the first argument of Progress is kept.
        panner.Progress += (p, d) => progress = p;

        StandIn.MouseWorld(new Vector2(0, 0));
        StandIn.Step();
        StandIn.MouseDown();
        StandIn.RunFor(0.2f);
        Assert.Equal(1, starts);
        // After 0.2 s of holding without moving, the drag has started once and the hold event has
        // fired 10 to 12 times.
        Assert.InRange(holds, 10, 12); // held, not moved
        StandIn.MouseWorld(new Vector2(-1, 0));
        StandIn.RunFor(0.1f);
        // Moving the mouse to -1 moves the hallway to +1, and progress is 1 divided by the bounds
        // width of 3.
        Assert.Equal(1f, hallway.transform.localPosition.x, 3); // the hallway moves against the mouse
        Assert.Equal(1 / 3f, progress, 3);
        StandIn.MouseWorld(new Vector2(-5, 0));
        StandIn.RunFor(0.1f);
        // The mouse at -5 would put the hallway at 5; it is held at the bound of 3, so progress is
        // 3/3 = 1.
        Assert.Equal(3f, hallway.transform.localPosition.x, 3); // clamped to the bounds
        Assert.Equal(1f, progress, 3);
        StandIn.MouseUp();
        StandIn.RunFor(0.1f);
        // The hold count is snapshotted after release and compared 0.2 s later; the stop event has
        // fired once.
        int held = holds;
        StandIn.RunFor(0.2f);
        Assert.Equal(held, holds);
        Assert.Equal(1, stops);
    }

    // ---- J29 video ----

    [Fact]
    public void VideoRunsFrameTimedBlocksPausesResumesAndFinishes()
    {
        var go = UI("Video");
        // The video object stays inactive until GameVideoPlayer's fields are set.
        go.SetActive(false);
        go.AddComponent<AudioSource>();
        go.AddComponent<RawImage>();
        var video = go.AddComponent<VideoPlayer>();
        // At 30 frames per second, the callbacks at frames 15 and 45 fall at 0.5 s and 1.5 s of
        // the two-second clip.
        video.clip = new VideoClip("Cutscene", 2.0, 30);
        video.playOnAwake = false;
        var fc = NewFlowchart();
        var early = AddBlock(fc, "Early");
        var late = AddBlock(fc, "Late");
        var player = Make<GameVideoPlayer>(go, "renderTexture", new RenderTexture(320, 180, 0), "callbackFlowchart", fc,
            "callbacks", new[] { new GameVideoPlayer.CallbackData { frame = 45, blockName = "Late" }, new GameVideoPlayer.CallbackData { frame = 15, blockName = "Early" } });
        int started = 0;
        // By the end, started is 1 although the video played twice, so only one of the two play
        // paths raises this event.
        player.onPlayStarted = new UnityEngine.Events.UnityEvent();
        player.onPlayStarted.AddListener(() => started++);
        go.SetActive(true);
        // The image stays hidden until the video plays.
        Assert.False(go.GetComponent<RawImage>().enabled);

        bool finished = false;
        IEnumerator Watch() { yield return player.WaitForFinish(); finished = true; }

        player.PlayWithCallbacks();
        player.StartCoroutine(Watch());
        Assert.True(StandIn.RunUntil(() => Ran(early), 2));
        // Frames 15 to 17 allow for the frames stepped before the check.
        Assert.InRange(player.Frame, 15, 17);
        Assert.False(Ran(late));
        Assert.True(go.GetComponent<RawImage>().enabled);

        // A callback block pauses the video; later callbacks wait for the resume.
        player.StartCoroutine(player.PauseForCallback(0.25f));
        StandIn.RunFor(1f);
        Assert.True(player.Paused);
        Assert.Equal(0f, go.GetComponent<RawImage>().color.a, 3);
        Assert.False(Ran(late));
        player.StartCoroutine(player.ResumeVideo(0.25f));
        Assert.True(StandIn.RunUntil(() => Ran(late), 2));
        Assert.InRange(player.Frame, 45, 47);
        Assert.Equal(1f, go.GetComponent<RawImage>().color.a, 3);

        Assert.False(finished);
        Assert.True(StandIn.RunUntil(() => finished, 3)); // WaitForFinish returns once the video ends
        Assert.False(player.Playing);
        // When the video ends, both the image and the VideoPlayer are disabled.
        Assert.False(go.GetComponent<RawImage>().enabled || video.enabled);

        // ShowPlayDismiss fades in, plays to the end and hides everything again.
        finished = false;
        player.StartCoroutine(player.ShowPlayDismiss(true, true));
        player.StartCoroutine(Watch());
        // One second into ShowPlayDismiss, the video is playing and the image is shown.
        StandIn.RunFor(1f);
        Assert.True(player.Playing && go.GetComponent<RawImage>().enabled);
        Assert.True(StandIn.RunUntil(() => finished, 3));
        Assert.Equal(1, started);
        Assert.False(go.GetComponent<RawImage>().enabled);
        Assert.False(go.GetComponent<VideoPlayer>().enabled);
    }

    // ---- J30 round indicator and strikes ----

    [Fact]
    public void RoundIndicatorCommandWaitsForTheBannerAndStrikesMarkAndReset()
    {
        var go = UI("Round");
        go.AddComponent<CanvasGroup>();
        // Go starts a one-second Run that returns to Wait on its own.
        Anim(go, c =>
        {
            c.AddParameter("Go", PT.Trigger);
            var wait = c.AddState("Wait");
            var run = c.AddState("Run", 1f);
            wait.AddTransition(run).AddCondition(ACM.If, 0, "Go");
            run.AddTransition(wait, true);
        });
        var image = UI("Image", go.transform).AddComponent<Image>();
        Sprite ready = NewSprite(), two = NewSprite();
        var indicator = Make<RoundIndicator>(go, "image", image, "getReadySprite", ready, "roundTwoSprite", two);
        Assert.False(indicator.Visible);

        var fc = NewFlowchart();
        // The command shows the round-two banner, and the block waits while it is up.
        var block = AddBlock(fc, "Round", Cmd<ShowRoundIndicatorCommand>(fc, "phase", RoundIndicatorPhase.RoundTwo));

        fc.ExecuteBlock("Round");
        StandIn.RunFor(0.5f);
        Assert.True(indicator.Visible);
        Assert.Same(two, image.sprite);
        Assert.True(block.IsExecuting());
        Assert.True(StandIn.RunUntil(() => !block.IsExecuting(), 2));
        Assert.False(indicator.Visible);

        // With a banner already up, the command does not hang the block.
        indicator.ShowSelf(RoundIndicatorPhase.GetReady);
        Assert.Same(ready, image.sprite);
        fc.ExecuteBlock("Round");
        // The command ends within half a second and the get-ready sprite stays, so it did not
        // replace the banner already showing.
        Assert.True(StandIn.RunUntil(() => !block.IsExecuting(), 0.5f));
        Assert.Equal(2, block.ExecutionCount);
        Assert.Same(ready, image.sprite);

        var strikes = UI("Strikes");
        strikes.AddComponent<CanvasGroup>();
        var marks = new List<StrikeMark>();
        for (int i = 0; i < 3; i++)
        {
            var m = UI("Mark" + i, strikes.transform);
            m.AddComponent<CanvasGroup>();
            // Each mark has a live and a dead image as children.
            marks.Add(Make<StrikeMark>(m, "liveImage", UI("Live", m.transform).AddComponent<Image>(), "deadImage", UI("Dead", m.transform).AddComponent<Image>()));
        }
        var container = Make<StrikesContainer>(strikes, "marks", marks);
        // Marks die in order from index 0, and three calls leave all three dead.
        container.MarkNextDead();
        Assert.True(marks[0].Dead && marks[1].Live && marks[2].Live);
        container.MarkNextDead();
        container.MarkNextDead();
        Assert.True(container.AllDead && container.AllGone());
        // ResetAll brings every mark back to live.
        container.ResetAll();
        Assert.False(container.AllGone());
        Assert.True(marks.TrueForAll(m => m.Live));
    }

    // ---- J31 small commands ----

    [Fact]
    public void SmallCommandsDisableFadeMarkExhaustedAndChangeScene()
    {
        Flowchart fc = null;
        Boot(null, ("LocationBar", SceneType.Environment, () => { SceneRoot(); fc = NewFlowchart(); }),
            ("LocationRestaurant", SceneType.Environment, () => SceneRoot()));
        // Only the key that starts with Exhausted should be marked by the command; the other key
        // is there as the control.
        var exhausted = fc.gameObject.AddComponent<BooleanVariable>();
        exhausted.Key = "ExhaustedBob";
        var other = fc.gameObject.AddComponent<BooleanVariable>();
        other.Key = "TalkedToBob";
        var door = new GameObject("Door");
        door.AddComponent<BoxCollider2D>();
        var panel = UI("Panel").AddComponent<CanvasGroup>();
        panel.alpha = 0.2f;
        // after is created before the block and listed last. The panel is given its collider only
        // afterwards, so an enabled collider later shows that after has not run.
        var after = Cmd<DisableColliderCommand>(fc, "target", new GameObjectData(panel.gameObject));
        panel.gameObject.AddComponent<BoxCollider2D>();
        var block = AddBlock(fc, "Small",
            Cmd<DisableColliderCommand>(fc, "target", new GameObjectData(door)),
            Cmd<CanvasGroupFadeLean>(fc, "_targetObject", new GameObjectData(panel.gameObject), "_duration", new FloatData(0.5f), "_toAlpha", new FloatData(0.6f),
                "_absAdd", BaseLeanTweenCommand.AbsAdd.Additive),
            Cmd<SetExhaustedCommand>(fc, "boolData", new BooleanData { booleanRef = exhausted }),
            Cmd<SetExhaustedCommand>(fc, "boolData", new BooleanData { booleanRef = other }),
            Cmd<GetTutorialPhaseCommand>(fc),
            Cmd<SoftSceneChangeCommand>(fc, "targetSceneName", ""),
            after);

        fc.ExecuteBlock("Small");
        StandIn.RunFor(0.25f);
        Assert.False(door.GetComponent<BoxCollider2D>().enabled);
        Assert.InRange(panel.alpha, 0.21f, 0.79f); // waiting on the fade
        // The exhausted flag is set once the fade's wait has ended.
        Assert.True(StandIn.RunUntil(() => exhausted.Value, 1));
        Assert.Equal(0.8f, panel.alpha, 3);
        Assert.False(other.Value); // only "Exhausted..." keys are marked
        var store = NorlaNiaDataStore.Instance;
        // The marked key is kept in SaveDepot's transient ExhaustedList.
        Assert.Equal(new List<string> { "ExhaustedBob" }, SaveDepot.Instance.GetTransient<List<string>>("ExhaustedList"));
        exhausted.Value = false;
        // Clearing the variable and reloading the flowchart's variables shows that the mark is
        // restored from that list.
        store.LoadFungusVariables(fc, true); // the mark comes back with the scene's variables
        Assert.True(exhausted.Value);
        // An empty scene name holds the block there.
        StandIn.RunFor(0.5f);
        Assert.True(block.IsExecuting());
        // The panel's collider is still enabled, because the block never gets past the empty scene
        // change.
        Assert.True(panel.GetComponent<BoxCollider2D>().enabled);

        // A scene change stops the rest of the block and goes to the scene.
        block.Stop();
        // Leave appends the same after command behind a real scene change, and its collider check
        // shows that after never runs.
        AddBlock(fc, "Leave", Cmd<SoftSceneChangeCommand>(fc, "targetSceneName", "LocationRestaurant"), after);
        fc.ExecuteBlock("Leave");
        StandIn.RunFor(0.1f);
        Assert.True(panel.GetComponent<BoxCollider2D>().enabled);
        // The restaurant is entered through the state machine like any other scene change.
        Assert.True(StandIn.RunUntil(() => InScene("LocationRestaurant"), 10));
    }
}
