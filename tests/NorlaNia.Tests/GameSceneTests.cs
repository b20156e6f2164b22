/*
 * Drives the game scene through whole runs and checks what the player would see and what gets
 * saved. Each fact boots to the menu, registers the scenes it needs with a callback that builds
 * objects into them, and loads one through the state machine. It then steps frames or feeds mouse
 * and key input through StandIn. Afterwards it reads the shared singletons (scene, data store,
 * cursor, camera) to check buttons, the clock, saved variables, flowchart block counts, animator
 * flags and reported achievements. Registration must come before the Load that uses it. Clicks in
 * the world land at y = 0, where Clickable places its objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fungus;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using Xunit;
using ZalnoFen;
using ZalnoFen.Serialization;

namespace NorlaNia.Tests
{
    /// <summary>
    /// Each fact starts from TestScenes.BootToMenu and registers its own scenes. It keeps the
    /// objects its callbacks build in locals, which are assigned when the scene is set up.
    /// </summary>
    public class GameSceneTests : StandInTest
    {
        // A command that keeps its block executing, as a line waiting to be read does.
        class Hold : Command
        {
            /// <summary>
            /// Doing nothing and never calling Continue leaves the block running until it is
            /// stopped, so the flowchart keeps reporting an executing block.
            /// </summary>
            public override void OnEnter() { }
        }

        /// <summary>
        /// True only once the machine has settled in the game state and the current scene singleton
        /// names the wanted scene. Checking the name keeps a wait from passing on the scene that
        /// was current before the change.
        /// </summary>
        static bool InGame(NorlaNiaStateMachine machine, string scene)
        {
            // The Unity bool conversion on Instance is false for both null and a destroyed scene
            // object.
            return machine.State is NorlaNiaGameState && !machine.IsTransitioning && NorlaNiaGameScene.Instance && NorlaNiaGameScene.Instance.SceneName == scene;
        }

        static void Load(NorlaNiaStateMachine machine, string scene)
        {
            // The test fails with the scene name in the message if InGame does not hold within the
            // RunUntil limit of 20.
            machine.TransitionToScene(scene);
            Assert.True(StandIn.RunUntil(() => InGame(machine, scene), 20f), "not in " + scene);
        }

        static GameObject Button(NorlaNiaGameScene scene, string field)
        {
            // Transform.Find looks up the named child. A missing name gives null, and reading
            // gameObject from it throws, which fails the calling test.
            return scene.transform.Find(field).gameObject;
        }

        // A scene object with a collider, its serialized fields set before it wakes.
        static T Clickable<T>(string name, float x, params object[] fields) where T : Component
        {
            // Fields come in name/value pairs, so an odd count throws on the last read. For
            // example, ("Bench", 2f, "cursorOverride", CursorTypes.Magnifier) sets one field on an
            // object at x = 2.
            var go = new GameObject(name);
            // The object stays inactive while the collider, component and fields are added, so the
            // component's Awake and OnEnable run only at SetActive(true), with every field already
            // in place.
            go.SetActive(false);
            go.transform.position = new Vector3(x, 0f, 0f);
            go.AddComponent<BoxCollider2D>();
            var component = go.AddComponent<T>();
            for (int i = 0; i < fields.Length; i += 2)
            {
                StandIn.SetField(component, (string)fields[i], fields[i + 1]);
            }
            go.SetActive(true);
            return component;
        }

        static void ClickWorld(float x)
        {
            // The pointer is set in world space on the y = 0 line where Clickable puts its
            // objects.
            StandIn.MouseWorld(new Vector2(x, 0f));
            StandIn.PressKey(KeyCode.Mouse0);
            // Assertions after a click read state three frames after the press.
            StandIn.Step();
            StandIn.Step();
            StandIn.Step();
        }

        // An animator moving between two looping states on a bool, as the scene's controllers do.
        static Animator ShowHide(GameObject go, string param, string hidden, string shown, float length = 0.25f)
        {
            // The bool parameter alone decides the state: If moves hidden to shown when it is
            // true, and IfNot moves back when it is false. Tests read the bool to see what was
            // asked for.
            var animator = go.AddComponent<Animator>();
            var controller = new AnimatorController();
            controller.AddParameter(param, AnimatorControllerParameterType.Bool);
            var hide = controller.AddState(hidden, length, true);
            var show = controller.AddState(shown, length, true);
            hide.AddTransition(show).AddCondition(AnimatorConditionMode.If, 0, param);
            show.AddTransition(hide).AddCondition(AnimatorConditionMode.IfNot, 0, param);
            animator.runtimeAnimatorController = controller;
            return animator;
        }

        // Spans the parent's height between two fractions of its width.
        static void Stretch(GameObject go, float left, float right)
        {
            // Anchoring from (left, 0) to (right, 1) with a zero size makes the rect fill exactly
            // that slice of its parent. For example, Stretch(go, 0.75f, 1f) covers the right
            // quarter, so a point at 0.9 of the width lands in it when the parent fills the
            // screen.
            var rect = go.GetComponent<RectTransform>();
            (rect.anchorMin, rect.anchorMax, rect.sizeDelta) = (new Vector2(left, 0f), new Vector2(right, 1f), Vector2.zero);
        }

        static PhoneBehaviour Phone(NorlaNiaGameScene scene)
        {
            // The phone gets a CanvasGroup and an "Open" bool animator, and is then stored in the
            // scene's "phone" field. Tests read that bool to see whether the scene opened it.
            var go = new GameObject("Phone");
            go.AddComponent<CanvasGroup>();
            ShowHide(go, "Open", "Wait", "Open", 100f);
            var phone = go.AddComponent<PhoneBehaviour>();
            StandIn.SetField(scene, "phone", phone);
            return phone;
        }

        [Fact]
        public void SteamRefusesAtBootAndAchievementsGoToTheSocialPlatformOnlyWhenOneIsActive()
        {
            var machine = TestScenes.BootToMenu();
            Assert.Contains(StandIn.Log, line => line.Contains("SteamAPI_Init() failed"));
            Assert.False(SteamManager.Initialized);
            Assert.Null(Social.Active);
            Assert.True(SaveDepot.Instance.Initialized);
            TestScenes.RegisterGameScene("LocationPark", SceneType.Environment, (scene, flowchart) =>
            {
                var unlock = TestScenes.AddCommand<UnlockAchievementCommand>(flowchart);
                unlock.achievementId = "MetTheDog";
                TestScenes.AddBlock(flowchart, "Cheevo", unlock);
            });
            Load(machine, "LocationPark");
            var chart = NorlaNiaGameScene.Instance.Flowchart;

            chart.ExecuteBlock("Cheevo");
            // A single step is enough for the block to run once and end: nothing keeps it
            // executing while no platform is set.
            StandIn.Step();
            Assert.Equal(1, chart.FindBlock("Cheevo").ExecutionCount);
            Assert.False(chart.HasExecutingBlocks());
            Assert.DoesNotContain(StandIn.Log, line => line.StartsWith("Unlocking Achievement"));

            var platform = new RecordingPlatform();
            Social.Active = platform;
            // No frame is stepped between this call and the checks below, so the MetTheDog report
            // is made during the calls themselves.
            chart.ExecuteBlock("Cheevo");
            var store = NorlaNiaDataStore.Instance;
            foreach (var game in new[] { "SlickMickey", "OldMaid", "OlderMaid", "Ouija", "MatchInheritance", "ArtDealer" })
            {
                store.MarkGameWon(game);
            }
            // After these six wins only the direct unlock has been reported, so these wins on
            // their own complete no set.
            Assert.Equal(new[] { "MetTheDog:100" }, platform.Reported);
            // In the expected list below, OldestMaid adds one AllCards report, and Instagram adds
            // another AllCards report followed by AllArts.
            store.MarkGameWon("OldestMaid");
            store.MarkGameWon("Instagram");
            // A later win asks for the card set again (commented as meant).
            Assert.Equal(new[] { "MetTheDog:100", "AllCards:100", "AllCards:100", "AllArts:100" }, platform.Reported);
        }

        [Fact]
        public void RunShowsTheLocationButtonsSavesStartsTheScriptAndReturnsToTheContainingScene()
        {
            var machine = TestScenes.BootToMenu();
            NorlaNiaDataStore.Instance.InitializeNewGame();
            NorlaNiaGameUIBridge bridge = null;
            TestScenes.RegisterGameScene("LocationTown");
            TestScenes.RegisterGameScene("LocationPark", SceneType.Environment, (scene, flowchart) =>
            {
                // A public ducksFed integer on the flowchart named as serializationFlowchart is
                // the value expected to come back on the second park load.
                var ducks = flowchart.gameObject.AddComponent<IntegerVariable>();
                ducks.Key = "ducksFed";
                ducks.Scope = VariableScope.Public;
                StandIn.SetField(scene, "serializationFlowchart", flowchart);
                StandIn.SetField(scene, "containingSceneName", "LocationTown");
                StandIn.SetField(scene, "gravity", new Vector2(0f, -3f));
                // The callback runs on each park setup, so bridge refers to the UI of the park
                // loaded most recently.
                bridge = new GameObject("GameUI", typeof(RectTransform), typeof(Canvas)).AddComponent<NorlaNiaGameUIBridge>();
            }).trollyDestination = true;

            Load(machine, "LocationPark");
            var park = NorlaNiaGameScene.Instance;
            // An Environment scene shows back, map, watch and suitcase, and hides the win and lose
            // buttons.
            Assert.Equal(new[] { true, true, true, true, false, false },
                new[] { "backButtonRoot", "mapButtonRoot", "watchButtonRoot", "suitcaseButtonRoot", "winGameButtonRoot", "loseGameButtonRoot" }.Select(b => Button(park, b).activeSelf));
            Assert.Equal(new Vector2(0f, -3f), Physics2D.gravity);
            Assert.Equal(1, park.Flowchart.FindBlock("Start").ExecutionCount);
            Assert.Equal("LocationPark", SaveDepot.Instance.GetScenePath());

            // Saving 3 before leaving is what the later reload checks. The second
            // ReturnToContainingScene arrives while the first change is still running and only
            // logs a refusal.
            park.Flowchart.SetIntegerVariable("ducksFed", 3);
            park.SerializeIfNeeded();
            park.ReturnToContainingScene();
            park.ReturnToContainingScene();
            Assert.Contains(StandIn.Log, line => line.EndsWith("Refusing soft scene change while doing one!"));
            Assert.True(StandIn.RunUntil(() => InGame(machine, "LocationTown"), 20f));
            // The town was registered with default settings and shows neither back nor map.
            Assert.False(Button(NorlaNiaGameScene.Instance, "backButtonRoot").activeSelf);
            Assert.False(Button(NorlaNiaGameScene.Instance, "mapButtonRoot").activeSelf);

            Load(machine, "LocationPark");
            Assert.Equal(3, NorlaNiaGameScene.Instance.Flowchart.GetIntegerVariable("ducksFed"));
            // The bridge's canvas draws with the game camera, and its HideCursor reaches the
            // shared CursorManager.
            Assert.Same(NorlaNiaGameCamera.Instance.Camera, bridge.GetComponent<Canvas>().worldCamera);
            bridge.HideCursor();
            Assert.False(CursorManager.Instance.Visible);

            bridge.GameOverToMainMenu();
            Assert.True(StandIn.RunUntil(() => machine.State is NorlaNiaMainMenu && !machine.IsTransitioning, 20f));
            Assert.Equal(2, NorlaNiaDataStore.Instance.GetPlaythrough());
        }

        [Fact]
        public void RunSetsButtonsClockAndRetriesPerSceneKindAndStartsLuaOrFsmWithoutAFlowchart()
        {
            var machine = TestScenes.BootToMenu();
            var store = NorlaNiaDataStore.Instance;
            store.InitializeNewGame();
            PlayMakerFSM fsm = null;
            TestScenes.RegisterGameScene("KnifeGame", SceneType.Game);
            TestScenes.RegisterGameScene("Puzzle", SceneType.Game);
            TestScenes.RegisterGameScene("LocationSubwayCar", SceneType.SubwayCar);
            TestScenes.RegisterGameScene("LocationIntro", SceneType.Intro, (scene, flowchart) =>
            {
                var lua = new GameObject("Lua").AddComponent<LuaScript>();
                StandIn.SetField(lua, "luaScript", "introStarted = true");
                StandIn.SetField(lua, "runAsCoroutine", false);
                StandIn.SetField(scene, "flowchart", null);
                StandIn.SetField(scene, "luaScript", lua);
                Button(scene, "watchButtonRoot").SetActive(false);
            });
            TestScenes.RegisterGameScene("Ending-PartyScene", SceneType.Ending, (scene, flowchart) =>
            {
                // The FSM moves from Idle to Party only on "Go", and overrideStartEventName makes
                // the scene send that event.
                fsm = new GameObject("Fsm").AddComponent<PlayMakerFSM>();
                fsm.Fsm.AddState("Idle");
                fsm.Fsm.AddState("Party");
                fsm.Fsm.AddTransition("Idle", "Go", "Party");
                StandIn.SetField(scene, "flowchart", null);
                StandIn.SetField(scene, "fsm", fsm);
                StandIn.SetField(scene, "overrideStartEventName", "Go");
            });
            // Minutes are zero-padded but hours are not, so 9 hours and 0 minutes reads "9:00".
            string Clock() => store.Time.hours + ":" + store.Time.minutes.ToString("00");

            Load(machine, "KnifeGame");
            var game = NorlaNiaGameScene.Instance;
            // A Game scene hides watch, suitcase and back.
            Assert.Equal((2, "8:30"), (NorlaNiaGameScene.RetriesLeft, Clock()));
            Assert.False(Button(game, "watchButtonRoot").activeSelf || Button(game, "suitcaseButtonRoot").activeSelf || Button(game, "backButtonRoot").activeSelf);
            Load(machine, "KnifeGame");
            // Loading the same game again takes a retry and moves the clock 15 minutes.
            Assert.Equal((1, "8:45"), (NorlaNiaGameScene.RetriesLeft, Clock()));
            Load(machine, "Puzzle");
            // Moving to a different game still takes a retry but leaves the clock alone. At zero
            // retries this Puzzle load shows the back button.
            Assert.Equal((0, "8:45"), (NorlaNiaGameScene.RetriesLeft, Clock()));
            Assert.True(Button(NorlaNiaGameScene.Instance, "backButtonRoot").activeSelf);
            Load(machine, "LocationSubwayCar");
            // The subway car moves the clock to 9:00 and shows the watch.
            Assert.Equal("9:00", Clock());
            Assert.True(Button(NorlaNiaGameScene.Instance, "watchButtonRoot").activeSelf);

            Load(machine, "LocationIntro");
            // The watch button that the callback hid stays hidden for the Intro scene.
            Assert.False(Button(NorlaNiaGameScene.Instance, "watchButtonRoot").activeSelf);
            Assert.True(LuaEnvironment.GetLua().Interpreter.Globals.Get("introStarted").Boolean);
            Load(machine, "Ending-PartyScene");
            Assert.False(Button(NorlaNiaGameScene.Instance, "backButtonRoot").activeSelf);
            Assert.Equal("Party", fsm.ActiveStateName);
            // The ending scene hides back and leaves the clock at 9:00.
            Assert.Equal("9:00", Clock());
        }

        [Fact]
        public void RunOpensThePhoneForAtMostOneTextByPriority()
        {
            var machine = TestScenes.BootToMenu();
            var store = NorlaNiaDataStore.Instance;
            store.InitializeNewGame();
            PhoneBehaviour phone = null;
            foreach (var location in new[] { "LocationArcade", "LocationBarOutdoors" })
            {
                // No data store of their own: the scene falls back to the global one.
                TestScenes.RegisterGameScene(location, SceneType.Environment, (scene, flowchart) => { phone = Phone(scene); StandIn.SetField(scene, "dataStore", null); });
            }
            var sequences = new[] { ShyTexterSequence.ArcadeFirstTime, ShyTexterSequence.FourPuzzlePieces, ShyTexterSequence.NoNanaRue, ShyTexterSequence.PostNanaRue, ShyTexterSequence.FirstVisitBarExt, ShyTexterSequence.CheckOutThatPuzzle };
            // Counts how many of the six tracked sequences the store marks as seen.
            int Seen() => sequences.Count(s => store.SawShyTexterSequence(s));
            // Each entry opens the phone once: the reminder, or the next unseen sequence, which is then seen.
            void Enter(string scene, int hours, int minutes, ShyTexterSequence expected, int seen)
            {
                store.DebugSetTime(hours, minutes);
                Load(machine, scene);
                Assert.True(phone.GetComponent<Animator>().GetBool("Open"), "phone shut in " + scene + " at " + hours);
                // NONE accepts any outcome. Otherwise the expected sequence must now be marked as
                // seen.
                Assert.True(expected == ShyTexterSequence.NONE || store.SawShyTexterSequence(expected), expected + " not shown");
                Assert.Equal(seen, Seen());
                Assert.Equal(1, NorlaNiaGameScene.Instance.Flowchart.FindBlock("Start").ExecutionCount);
            }
            // Marking four pieces before any entry is what lets FourPuzzlePieces come up on the
            // third arcade visit.
            foreach (var piece in new[] { 1, 2, 3, 4 })
            {
                store.MarkFoundPuzzlePiece(piece);
            }

            // At 9:50 the phone opens with nothing new seen. At 8:00 the first arcade text shows,
            // and at 14:00 the next two come one per entry, so the count climbs 0, 1, 2, 3.
            Enter("LocationArcade", 9, 50, ShyTexterSequence.NONE, 0);
            Enter("LocationArcade", 8, 0, ShyTexterSequence.ArcadeFirstTime, 1);
            Enter("LocationArcade", 14, 0, ShyTexterSequence.FourPuzzlePieces, 2);
            Enter("LocationArcade", 14, 0, ShyTexterSequence.NoNanaRue, 3);
            // Winning OldMaid comes before the bar entries that expect PostNanaRue.
            store.MarkGameWon("OldMaid");
            Enter("LocationBarOutdoors", 18, 0, ShyTexterSequence.PostNanaRue, 4);
            Enter("LocationBarOutdoors", 18, 0, ShyTexterSequence.FirstVisitBarExt, 5);
            // With Terry primed, the entry opens the phone and marks no new text, and the store
            // clears the primed flag. The next entry then shows CheckOutThatPuzzle for a count of
            // 6.
            store.MarkTerryPrimed(true);
            Enter("LocationBarOutdoors", 18, 0, ShyTexterSequence.NONE, 5);
            Assert.False(store.TerryPrimed());
            Enter("LocationBarOutdoors", 18, 0, ShyTexterSequence.CheckOutThatPuzzle, 6);
            store.DebugSetTime(8, 0);
            // Once every listed text is seen, an 8:00 arcade entry leaves the phone shut.
            Load(machine, "LocationArcade");
            Assert.False(phone.GetComponent<Animator>().GetBool("Open"));

            // A location with no scene data, run by an FSM: the reminder, then its FSM starts. The demo's end clears the stores.
            PlayMakerFSM fsm = null;
            // Taking the market out of AllScenes and then copying that list into the machine's
            // allScenes leaves it in neither list, yet it still loads.
            NorlaNiaStart.GlobalUIScene.AllScenes.Remove(TestScenes.RegisterGameScene("LocationMarket", SceneType.Environment, (scene, flowchart) =>
            {
                phone = Phone(scene);
                fsm = new GameObject("Fsm").AddComponent<PlayMakerFSM>();
                fsm.Fsm.AddState("Idle");
                fsm.Fsm.AddState("Market");
                // No start event is overridden, so the scene sends DefaultStartEventName, which
                // moves the FSM to Market.
                fsm.Fsm.AddTransition("Idle", NorlaNiaGameScene.DefaultStartEventName, "Market");
                StandIn.SetField(scene, "flowchart", null);
                StandIn.SetField(scene, "fsm", fsm);
                StandIn.SetField(scene, "dataStore", null);
            }));
            StandIn.SetField(machine, "allScenes", NorlaNiaStart.GlobalUIScene.AllScenes.ToArray());
            store.DebugSetTime(9, 50);
            Load(machine, "LocationMarket");
            Assert.True(phone.GetComponent<Animator>().GetBool("Open"));
            Assert.Equal("Market", fsm.ActiveStateName);
            // After the demo ends and the game is back at the menu, no sequence counts as seen.
            NorlaNiaGameScene.Instance.DemoComplete();
            Assert.True(StandIn.RunUntil(() => machine.State is NorlaNiaMainMenu && !machine.IsTransitioning, 20f));
            Assert.Equal(0, Seen());
        }

        [Fact]
        public void CursorIconFollowsWhatIsUnderThePointer()
        {
            var machine = TestScenes.BootToMenu();
            TestScenes.RegisterGameScene("LocationPark", SceneType.Environment, (scene, flowchart) =>
            {
                Clickable<EnvironmentNPCFocusBehaviour>("Npc", -4f);
                Clickable<EnvironmentLocalTransition>("Gate", -2f);
                Clickable<EnvironmentSBGBlocker>("Blocker", 0f);
                // Only the bench overrides its cursor, to Magnifier.
                Clickable<EnvironmentIncidentalAction>("Bench", 2f, "cursorOverride", CursorTypes.Magnifier);
                Clickable<EnvironmentPuzzleAction>("Splat", 4f);
            });
            TestScenes.RegisterGameScene("KnifeGame", SceneType.Game, (scene, flowchart) =>
            {
                Clickable<GameCursorTrigger>("Drawer", -2f, "cursor", CursorTypes.Pen);
                // A bare collider with no cursor behaviour on it, used for the knife check.
                Clickable<BoxCollider2D>("Table", 2f);
            });
            Load(machine, "LocationPark");
            var cursor = CursorManager.Instance;
            var animator = cursor.transform.Find("CursorImage").GetComponent<Animator>();
            string[] flags = { "MAGNIFIER", "PEN", "POINT", "TALK", "WALKING", "KNIFE", "KNIFEVALID" };
            string Over(float x)
            {
                StandIn.MouseWorld(new Vector2(x, 0f));
                StandIn.Step();
                return string.Join(",", flags.Where(f => animator.GetBool(f)));
            }

            // Npc gives TALK, Gate WALKING, and Blocker nothing. The bench uses its override, the
            // puzzle splat also gives MAGNIFIER, and empty space at x = 6 shows no flag.
            Assert.Equal(new[] { "TALK", "WALKING", "", "MAGNIFIER", "MAGNIFIER", "" }, new[] { -4f, -2f, 0f, 2f, 4f, 6f }.Select(Over));

            var hinted = new GameObject("Hinted", typeof(RectTransform));
            StandIn.SetField(hinted.AddComponent<CursorHint>(), "cursor", CursorTypes.Point);
            // A selected UI object with a CursorHint outranks the world object under the pointer:
            // over the Npc the cursor shows POINT, not TALK.
            EventSystem.current.SetSelectedGameObject(hinted);
            Assert.Equal("POINT", Over(-4f));
            // Clearing the selection keeps the hint from colouring the later KnifeGame checks.
            EventSystem.current.SetSelectedGameObject(null);

            Load(machine, "KnifeGame");
            cursor.Knife = cursor.KnifeValid = true;
            // Over the Drawer its Pen trigger wins even with the knife flags set. Over the bare
            // Table both knife flags show.
            Assert.Equal(new[] { "PEN", "KNIFE,KNIFEVALID" }, new[] { -2f, 2f }.Select(Over));
        }

        [Fact]
        public void ClickingSceneObjectsDoesTheirActions()
        {
            var machine = TestScenes.BootToMenu();
            NorlaNiaDataStore.Instance.InitializeNewGame();
            CanvasGroup character = null;
            Animator swing = null;
            AudioSource creak = null;
            GameObject plane = null;
            TestScenes.RegisterGameScene("LocationTown");
            TestScenes.RegisterGameScene("LocationPark", SceneType.Environment, (scene, flowchart) =>
            {
                var poke = TestScenes.AddBlock(flowchart, "Poke");
                var talk = TestScenes.AddBlock(flowchart, "Talk");
                // "Check" runs on the message "CheckComplete", and it is expected to have run once
                // after the Demo click.
                TestScenes.OnMessage(TestScenes.AddBlock(flowchart, "Check"), "CheckComplete");
                Clickable<EnvironmentFungusExecuteBlock>("Sign", -4f, "flowchart", flowchart, "blockName", "Poke");
                character = new GameObject("Character").AddComponent<CanvasGroup>();
                character.gameObject.SetActive(false);
                // needsInterstitialFade makes the click first show the character canvas partly
                // faded. Talk runs only after the fade reaches full alpha.
                Clickable<EnvironmentNPCFocusBehaviour>("Npc", -2f, "targetFlowchart", flowchart, "targetBlock", talk, "characterCanvasGroup", character, "needsInterstitialFade", true);
                var bench = Clickable<EnvironmentIncidentalAction>("Swing", 0f);
                swing = bench.gameObject.AddComponent<Animator>();
                var controller = new AnimatorController();
                controller.AddParameter("Play", AnimatorControllerParameterType.Trigger);
                var wait = controller.AddState("WAIT", 1f, true);
                // PLAY is added second, so states[1] is PLAY. The trigger moves WAIT to PLAY, and
                // PLAY has its own transition back to WAIT.
                controller.AddState("PLAY", 1f).AddTransition(wait, true);
                wait.AddTransition(controller.layers[0].states[1]).AddCondition(AnimatorConditionMode.If, 0, "Play");
                swing.runtimeAnimatorController = controller;
                creak = bench.gameObject.AddComponent<AudioSource>();
                creak.playOnAwake = false;
                creak.clip = AudioClip.Create("Creak", 44100, 1, 44100, false);
                StandIn.SetField(bench, "animator", swing);
                StandIn.SetField(bench, "audioSource", creak);
                // The creak starts half a second after the swing's animation: it is silent right
                // after the click and playing after RunFor(0.5).
                StandIn.SetField(bench, "delayAudioBy", 0.5f);
                var splatRoot = new GameObject("Splat", typeof(RectTransform)).AddComponent<PuzzleGetSplat>();
                StandIn.SetField(splatRoot, "dataStore", NorlaNiaDataStore.Instance);
                // The splat object gets its data store, a destination and an inactive Image
                // template before the piece at x = 2 is clicked.
                StandIn.SetField(splatRoot, "destination", new GameObject("Dest", typeof(RectTransform)).GetComponent<RectTransform>());
                var template = new GameObject("SplatTemplate", typeof(RectTransform));
                template.AddComponent<Image>();
                template.SetActive(false);
                StandIn.SetField(splatRoot, "splatTemplate", template);
                Clickable<EnvironmentPuzzleAction>("Piece", 2f, "puzzlePieceID", 7);
                plane = new GameObject("PlaneDisplay");
                // The plane slides its display to x = 10 over one second of runTime. The wait
                // below allows up to 3 for it.
                Clickable<EnvironmentPlaneIncidental>("Plane", 4f, "display", plane, "runTime", 1f, "endX", 10f);
                Clickable<EnvironmentDemoCheckClick>("Demo", 6f, "flowchart", flowchart);
                Clickable<EnvironmentLocalTransition>("Gate", 8f, "targetSceneName", "LocationTown");
            });
            Load(machine, "LocationPark");
            var chart = NorlaNiaGameScene.Instance.Flowchart;
            int Ran(string block) => chart.FindBlock(block).ExecutionCount;

            ClickWorld(-4f);
            Assert.Equal(1, Ran("Poke"));
            ClickWorld(-2f);
            Assert.True(character.gameObject.activeSelf && character.alpha < 1f);
            Assert.Equal(0, Ran("Talk"));
            StandIn.RunFor(0.5f);
            // Half a second after the click the fade has finished, and Talk has run exactly once.
            Assert.Equal((1f, 1), (character.alpha, Ran("Talk")));
            ClickWorld(0f);
            Assert.Equal((true, false), (swing.GetCurrentAnimatorStateInfo(0).IsName("PLAY"), creak.isPlaying));
            StandIn.RunFor(0.5f);
            Assert.True(creak.isPlaying);
            ClickWorld(2f);
            Assert.True(NorlaNiaDataStore.Instance.FoundPuzzlePiece(7));
            // Marking the piece happens on the click, but the collider switches off later, so this
            // waits for it.
            Assert.True(StandIn.RunUntil(() => !GameObject.Find("Piece").GetComponent<Collider2D>().enabled, 5f));
            ClickWorld(4f);
            Assert.True(StandIn.RunUntil(() => plane.transform.localPosition.x == 10f, 3f));
            ClickWorld(6f);
            Assert.Equal(1, Ran("Check"));
            ClickWorld(8f);
            // The gate starts a soft scene change right away, and the town arrives after more
            // frames.
            Assert.True(NorlaNiaGameScene.Instance.DoingSoftSceneChange);
            Assert.True(StandIn.RunUntil(() => InGame(machine, "LocationTown"), 20f));
        }

        [Fact]
        public void NothingIsClickedWhileSomethingElseIsBusy()
        {
            var machine = TestScenes.BootToMenu();
            MapBehaviour map = null;
            NorlaNiaGameUIBridge bridge = null;
            PhoneBehaviour phone = null;
            TestScenes.RegisterGameScene("LocationTown");
            TestScenes.RegisterGameScene("LocationPark", SceneType.Environment, (scene, flowchart) =>
            {
                phone = Phone(scene);
                bridge = new GameObject("GameUI").AddComponent<NorlaNiaGameUIBridge>();
                TestScenes.AddBlock(flowchart, "Poke");
                // Busy holds on a Hold command and stays executing until StopAllBlocks.
                TestScenes.AddBlock(flowchart, "Busy", TestScenes.AddCommand<Hold>(flowchart));
                Clickable<EnvironmentFungusExecuteBlock>("Sign", 0f, "flowchart", flowchart, "blockName", "Poke");
                var mapObject = new GameObject("Map");
                ShowHide(mapObject, "shown", "Hidden", "Shown");
                map = mapObject.AddComponent<MapBehaviour>();
                StandIn.SetField(map, "dataStore", NorlaNiaDataStore.Instance);
                StandIn.SetField(map, "ninthStreetPiece", new GameObject("Ninth").AddComponent<Image>());
                StandIn.SetField(map, "ninthStreetIndicatorRoot", new GameObject("NinthRoot"));
                StandIn.SetField(map, "indicators", new MapLocationIndicator[0]);
            });
            Load(machine, "LocationPark");
            var chart = NorlaNiaGameScene.Instance.Flowchart;

            chart.ExecuteBlock("Busy");
            ClickWorld(0f);
            chart.StopAllBlocks();
            map.Show();
            // One frame passes after Show before the click.
            StandIn.Step();
            ClickWorld(0f);
            map.Hide();
            phone.Open();
            ClickWorld(0f);
            phone.Close();
            bridge.ShowOptions();
            Assert.True(StandIn.RunUntil(() => machine.State is NorlaNiaOptionsState && !machine.IsTransitioning, 10f));
            ClickWorld(0f);
            Assert.Equal(0, chart.FindBlock("Poke").ExecutionCount);
            var camera = NorlaNiaGameCamera.Instance;
            // While options are up, the game camera renders to the screen with every layer and
            // with its post effect turned off.
            Assert.True(camera.Camera.targetTexture == null && camera.Camera.cullingMask == -1 && !camera.GetComponent<UnityStandardAssets.ImageEffects.PostEffectsBase>().enabled);

            machine.OptionsState.BackingClicked();
            Assert.True(StandIn.RunUntil(() => InGame(machine, "LocationPark"), 10f));
            ClickWorld(0f);
            Assert.Equal(1, chart.FindBlock("Poke").ExecutionCount);
            // A click right after the soft scene change starts is ignored, and Poke stays at one
            // run.
            NorlaNiaGameScene.Instance.DoSoftSceneChange("LocationTown");
            ClickWorld(0f);
            Assert.Equal(1, chart.FindBlock("Poke").ExecutionCount);
            Assert.True(StandIn.RunUntil(() => InGame(machine, "LocationTown"), 20f));
        }

        [Fact]
        public void MapClickTravelsBySubwayToTheChosenLocation()
        {
            var machine = TestScenes.BootToMenu();
            var store = NorlaNiaDataStore.Instance;
            store.InitializeNewGame();
            NorlaNiaGameUIBridge bridge = null;
            MapBehaviour map = null;
            MapLocationIndicator here = null, town = null;
            PlayMakerFSM watcher = null;
            GameObject[] riders = null;
            Animator train = null;
            TestScenes.RegisterGameScene("LocationTown");
            TestScenes.RegisterGameScene("LocationPark", SceneType.Environment, (scene, flowchart) =>
            {
                var canvas = new GameObject("GameUI", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
                var mapObject = new GameObject("Map", typeof(RectTransform));
                // The map fills the canvas, and each indicator takes a quarter of its width. Park
                // spans 0 to 0.25 and Town spans 0.75 to 1, so screen x at 0.1 and 0.9 of the
                // width hit Park and Town.
                mapObject.transform.SetParent(canvas.transform, false);
                Stretch(mapObject, 0f, 1f);
                ShowHide(mapObject, "shown", "Hidden", "Shown");
                map = mapObject.AddComponent<MapBehaviour>();
                MapLocationIndicator Indicator(string name, float left, string target, params string[] locations)
                {
                    var go = new GameObject(name, typeof(RectTransform), typeof(CanvasGroup), typeof(Image));
                    go.transform.SetParent(mapObject.transform, false);
                    Stretch(go, left, left + 0.25f);
                    var indicator = go.AddComponent<MapLocationIndicator>();
                    StandIn.SetField(indicator, "targetSceneName", target);
                    StandIn.SetField(indicator, "locationSceneNames", locations);
                    return indicator;
                }
                // Park lists itself among its location scenes. It shows at full alpha while the
                // map opens in the park, and Town shows at zero.
                here = Indicator("Park", 0f, "LocationPark", "LocationPark");
                town = Indicator("Town", 0.75f, "LocationTown");
                StandIn.SetField(map, "dataStore", store);
                StandIn.SetField(map, "ninthStreetPiece", new GameObject("Ninth").AddComponent<Image>());
                StandIn.SetField(map, "ninthStreetIndicatorRoot", new GameObject("NinthRoot"));
                StandIn.SetField(map, "indicators", new[] { here, town });
                bridge = canvas.AddComponent<NorlaNiaGameUIBridge>();
                StandIn.SetField(bridge, "map", map);
                var bench = new GameObject("Bench");
                bench.SetActive(false);
                watcher = bench.AddComponent<PlayMakerFSM>();
                watcher.FsmName = "Sit";
                watcher.FsmVariables.Add(new FsmBool("canSit"));
                var parkWatcher = bench.AddComponent<ParkMapWatcher>();
                StandIn.SetField(parkWatcher, "fsmName", "Sit");
                StandIn.SetField(parkWatcher, "booleanVarName", "canSit");
                // The bench stays inactive until the FSM and watcher are both added with their
                // names set. The canSit bool reads true with the map closed and false once it is
                // shown.
                bench.SetActive(true);
            });
            TestScenes.RegisterGameScene("LocationSubwayCar", SceneType.SubwayCar, (scene, flowchart) =>
            {
                riders = new[] { "Granny", "Busker", "Kid", "Maid" }.Select(n => { var go = new GameObject(n); go.SetActive(false); return go; }).ToArray();
                var ride = new GameObject("Subway");
                ride.SetActive(false);
                var subway = ride.AddComponent<SubwayEnvironment>();
                StandIn.SetField(subway, "normalEnvironmentRoot", new GameObject("Day"));
                StandIn.SetField(subway, "nightEnvironmentRoot", new GameObject("Night"));
                StandIn.SetField(subway, "conductorTriggerRoot", new GameObject("Conductor"));
                StandIn.SetField(subway, "dataStore", store);
                // Builds a rider entry from an index into riders and the indices of compatible
                // riders.
                SubwayEnvironment.NpcDO Npc(int i, params int[] with) => new SubwayEnvironment.NpcDO { root = riders[i], compatibleNpcs = with.Select(w => riders[w]).ToArray() };
                // Each of the first three riders lists the other two as compatible, and the maid
                // lists only the first.
                StandIn.SetField(subway, "npcs", new[] { Npc(0, 1, 2), Npc(1, 0, 2), Npc(2, 0, 1) });
                StandIn.SetField(subway, "maids", new[] { Npc(3, 0) });
                // A spawn range of exactly 3 fixes the rider count that is checked after boarding.
                StandIn.SetField(subway, "spawnCount", new Vector2Int(3, 3));
                StandIn.SetField(subway, "rideDurationTime", new Vector2(1f, 2f));
                train = ride.AddComponent<Animator>();
                var controller = new AnimatorController();
                controller.AddParameter("trainTime", AnimatorControllerParameterType.Float);
                var writer = ScriptableObject.CreateInstance<TrainTimeWriter>();
                writer.floatParamName = "trainTime";
                // The looping Rolling state carries the TrainTimeWriter, which is expected to
                // write into trainTime between 0.01 and 1 half a second into the ride.
                controller.AddState("Rolling", 0.8f, true).behaviours.Add(writer);
                train.runtimeAnimatorController = controller;
                ride.SetActive(true);
            });
            Load(machine, "LocationPark");
            StandIn.Step();
            Assert.True(watcher.FsmVariables.GetFsmBool("canSit").Value);

            bridge.ShowMap();
            StandIn.Step();
            Assert.True(map.Shown);
            Assert.Equal((1f, 0f), (here.GetComponent<CanvasGroup>().alpha, town.GetComponent<CanvasGroup>().alpha));
            Assert.False(watcher.FsmVariables.GetFsmBool("canSit").Value);
            StandIn.MouseMove(new Vector3(Screen.width * 0.9f, Screen.height * 0.5f, 0f));
            StandIn.Step();
            // Hovering moves the highlight: Park drops to zero alpha and Town rises to one.
            Assert.Equal((0f, 1f), (here.GetComponent<CanvasGroup>().alpha, town.GetComponent<CanvasGroup>().alpha));
            // Clicking the indicator for the scene already loaded sets no long travel destination.
            StandIn.Click(new Vector3(Screen.width * 0.1f, Screen.height * 0.5f, 0f));
            StandIn.RunFor(0.1f);
            Assert.Null(machine.LongTravelDestination);
            StandIn.Click(new Vector3(Screen.width * 0.9f, Screen.height * 0.5f, 0f));

            Assert.True(StandIn.RunUntil(() => InGame(machine, "LocationSubwayCar"), 20f));
            // Three riders board, and the maid stays hidden.
            Assert.Equal(3, riders.Count(r => r.activeSelf));
            Assert.False(riders[3].activeSelf);
            StandIn.RunFor(0.5f);
            Assert.InRange(train.GetFloat("trainTime"), 0.01f, 1f);
            Assert.True(StandIn.RunUntil(() => InGame(machine, "LocationTown"), 20f));
            Assert.Null(machine.LongTravelDestination);
            // After the subway ride to the town, the clock's minutes read 15.
            Assert.Equal(15, store.Time.minutes);
        }

        [Fact]
        public void WatchShowsTheTimeInTwelveHourFormAndAsksForCheckWatch()
        {
            var machine = TestScenes.BootToMenu();
            var store = NorlaNiaDataStore.Instance;
            store.InitializeNewGame();
            store.DebugSetTime(13, 5);
            var platform = new RecordingPlatform();
            Social.Active = platform;
            NorlaNiaGameUIBridge bridge = null;
            WatchBehaviour watch = null;
            Image[][] digits = null;
            TestScenes.RegisterGameScene("LocationPark", SceneType.Environment, (scene, flowchart) =>
            {
                var canvas = new GameObject("GameUI", typeof(RectTransform));
                canvas.AddComponent<Canvas>();
                var watchObject = new GameObject("Watch", typeof(RectTransform));
                watchObject.transform.SetParent(canvas.transform, false);
                ShowHide(watchObject, "Visible", "Wait", "Hold");
                watch = watchObject.AddComponent<WatchBehaviour>();
                digits = new[] { "hourHigh", "hourLow", "minuteHigh", "minuteLow" }.Select(field =>
                {
                    var digit = new GameObject(field, typeof(RectTransform));
                    // The digit stays inactive until its numeral images are set, so WatchNumeral
                    // wakes with all ten in place.
                    digit.SetActive(false);
                    var numeral = digit.AddComponent<WatchNumeral>();
                    var images = Enumerable.Range(0, 10).Select(n => new GameObject(n.ToString(), typeof(RectTransform)).AddComponent<Image>()).ToArray();
                    StandIn.SetField(numeral, "orderedNumerals", images);
                    digit.SetActive(true);
                    StandIn.SetField(watch, field, numeral);
                    return images;
                }).ToArray();
                StandIn.SetField(watch, "dataStore", store);
                bridge = canvas.AddComponent<NorlaNiaGameUIBridge>();
                StandIn.SetField(bridge, "watch", watch);
            });
            Load(machine, "LocationPark");
            // For each digit, the index of its active image, or -1 when none is active. 13:05
            // reads "-1,1,0,5": the hour is shown as 1, and the leading hour digit is blank.
            string Shown() => string.Join(",", digits.Select(images => Array.FindIndex(images, i => i.gameObject.activeSelf)));

            bridge.ShowWatch();
            Assert.True(StandIn.RunUntil(() => !watch.Animating, 5f));
            Assert.True(watch.Visible);
            Assert.Equal("-1,1,0,5", Shown());
            // The report comes from showing the watch. The platform was set before the scene
            // loaded.
            Assert.Equal(new[] { "CheckWatch:100" }, platform.Reported);
            watch.Dismiss();
            Assert.True(StandIn.RunUntil(() => watch.Hidden && !watch.Animating, 5f));
            store.DebugSetTime(0, 40);
            bridge.ShowWatch();
            // Only one step passes before this read. At 0:40 the hour shows as 12, giving
            // "1,2,4,0".
            StandIn.Step();
            Assert.Equal("1,2,4,0", Shown());
        }
    }
}
