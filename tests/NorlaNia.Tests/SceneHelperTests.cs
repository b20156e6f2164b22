/*
 * Drives the game's scene helpers and smaller behaviours by building each scene's objects in code,
 * advancing the StandIn frame loop, and asserting on the state that results. The shared builders
 * create components with their serialized fields written while the object is inactive. They also
 * register game scenes that each hold a NorlaNiaGameScene, and boot GlobalUI through to the main
 * menu. The scene tests then move NorlaNiaStateMachine between scenes with GoTo or
 * TransitionToScene and poll with RunUntil under a time limit. Within a test the order matters:
 * scenes and their SceneData must be registered before BootToMenu builds GlobalUI, and
 * NorlaNiaDataStore.Instance carries playthrough and unlock state from one transition to the next.
 */
using System;
using System.Collections;
using System.Linq;
using NorlaNia;
using NorlaNiaStart;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityStandardAssets.ImageEffects;
using Xunit;
using ZalnoFen;
using ZalnoFen.Audio;

namespace NorlaNia.Tests
{
    /// <summary>
    /// Jobs J51 (scene helpers: ending, intro, credits, hallway, essay viewer, character creator,
    /// maze, ouija, subway) and J52 (the remaining behaviours).
    /// </summary>
    public class SceneHelperTests : StandInTest
    {
        // ---- shared builders ----

        /// <summary>Adds T to a new object with its serialized fields set before Awake, as scene loading does.</summary>
        static T Make<T>(string name, params object[] fields) where T : Component
        {
            // The object starts inactive so that AddComponent does not run Awake yet. The fields
            // are written first, and SetActive(true) then runs Awake and OnEnable with them
            // already in place, as a loaded scene's components hold their serialized values.
            var go = new GameObject(name);
            go.SetActive(false);
            var c = go.AddComponent<T>();
            // fields is read as name/value pairs: index i is the field name, cast to string, and i
            // + 1 is its value. An odd count therefore makes the last read fall past the end of
            // the array.
            for (int i = 0; i < fields.Length; i += 2)
                StandIn.SetField(c, (string)fields[i], fields[i + 1]);
            go.SetActive(true);
            return c;
        }

        static GameObject Obj(string name, bool active = true)
        {
            var go = new GameObject(name);
            // Objects built inactive here stay off until the code under test switches them, so an
            // assertion on activeSelf shows exactly what that code turned on.
            go.SetActive(active);
            return go;
        }

        static T Ui<T>(string name) where T : Component
        {
            // The RectTransform type is passed to the constructor so it takes the place of the
            // plain Transform before the UI component is added, and the Canvas, Image, CanvasGroup
            // or layout component is laid out against it.
            return new GameObject(name, typeof(RectTransform)).AddComponent<T>();
        }

        static NorlaNiaStateMachine Machine => NorlaNiaStateMachine.Instance;

        /// <summary>Scene data the state machine knows; added before GlobalUI is built.</summary>
        static void Known(string scene, SceneType type)
        {
            // The asset's name is the scene name the state machine looks up, and its sceneType
            // (Game, Ending or SubwayCar in these tests) is stored with it.
            var data = ScriptableObject.CreateInstance<SceneData>();
            data.name = scene;
            data.sceneType = type;
            // A scene added to AllScenes counts only if this runs before BootToMenu builds
            // GlobalUI, which is why every Known call in a test comes before the boot.
            GlobalUIScene.AllScenes.Add(data);
        }

        /// <summary>A game scene as each scene holds one: the NorlaNiaGameScene with its button roots.</summary>
        static void RegisterGameScene(string scene, SceneType type, Action build = null)
        {
            Known(scene, type);
            // The lambda runs on every load of the scene, so its objects are rebuilt each visit.
            // Captured variables such as the ending's e are reassigned by the build callback and
            // always point at the copy from the latest load.
            StandIn.RegisterScene(scene, s =>
            {
                // Each of the seven button-root names gets its own new GameObject, interleaved as
                // name, object pairs for Make, and the shared data store is appended as the final
                // pair.
                var fields = new[] { "allButtonsRoot", "backButtonRoot", "suitcaseButtonRoot", "watchButtonRoot", "mapButtonRoot", "winGameButtonRoot", "loseGameButtonRoot" }
                    .SelectMany(f => new object[] { f, Obj(f) }).Concat(new object[] { "dataStore", NorlaNiaDataStore.Instance }).ToArray();
                Make<NorlaNiaGameScene>("GameScene", fields);
                // build runs only after the NorlaNiaGameScene exists, so helpers created inside it
                // already have the scene object present when their own Awake runs.
                build?.Invoke();
            });
        }

        /// <summary>Boots GlobalUI as the start does, through the ident to the main menu.</summary>
        static void BootToMenu()
        {
            // Registering makes GlobalUI loadable by name, and loading it at once starts the state
            // machine.
            GlobalUIScene.Register();
            StandIn.LoadSceneNow(GlobalUIScene.Name);
            // The wait ends only when the state is the main menu, no transition is running and
            // Program reports the menu as shown. Sixty seconds of simulated time is the limit for
            // getting through the ident.
            Assert.True(StandIn.RunUntil(() => Machine && Machine.State is NorlaNiaMainMenu && !Machine.IsTransitioning
                && Program.IsMenuShown(Machine.MainMenuState), 60f));
        }

        /// <summary>
        /// A scene counts as reached only when the current GameScene lives in a scene of that name
        /// and the machine is in a game state with no transition pending. A scene that is still
        /// loading under the curtain does not pass.
        /// </summary>
        static bool InScene(string scene) => GameScene.Instance && GameScene.Instance.gameObject.scene.name == scene
            && Machine.State is NorlaNiaGameState && !Machine.IsTransitioning;

        static void GoTo(string scene)
        {
            Machine.TransitionToScene(scene);
            // On a timeout, the assertion message carries the last eight StandIn log lines, which
            // shows where the transition stopped.
            Assert.True(StandIn.RunUntil(() => InScene(scene), 30f), "did not reach " + scene + ": " + string.Join("\n", StandIn.Log.TakeLast(8)));
        }

        // ---- J51: ending ----

        class Ending
        {
            /// <summary>
            /// Handles to the party scene's parts. BuildEnding fills a new set each time the scene
            /// loads, and the tests read activeSelf, alpha and interactable from them.
            /// </summary>
            public EndingSceneHelper helper;
            public GameObject congrats, family, wallpaper, knife, maria, debug;
            public CanvasGroup next;
        }

        static Ending BuildEnding()
        {
            var e = new Ending();
            // The game camera carries the post effect, the aspect forcer and NorlaNiaGameCamera
            // together, so the helper finds a complete camera in the scene.
            var cam = new GameObject("GameCamera");
            cam.AddComponent<Camera>();
            cam.AddComponent<PostEffectsBase>();
            cam.AddComponent<CameraAspectForcer>();
            cam.AddComponent<NorlaNiaGameCamera>();

            var video = new GameObject("VideoPlayer", typeof(RectTransform));
            // The video object stays inactive while its parts are added. GameVideoPlayer therefore
            // wakes with the RawImage, the AudioSource, the two-second MazeEnd clip and its
            // onPlayStarted event already present.
            video.SetActive(false);
            video.AddComponent<RawImage>();
            // With playOnAwake off, the audio source stays silent until playback is started by
            // other code.
            video.AddComponent<AudioSource>().playOnAwake = false;
            video.AddComponent<VideoPlayer>().clip = new VideoClip("MazeEnd", 2f);
            var player = video.AddComponent<GameVideoPlayer>();
            StandIn.SetField(player, "onPlayStarted", new UnityEvent());
            video.SetActive(true);

            var plug = Make<ConductorProxyPlug>("BGM");
            // Each EndingCharacter is tied to one collectible. The tests read the activeSelf of
            // Maria and TheKnife to see which portraits the helper shows for the current unlocks.
            e.maria = Make<EndingCharacter>("Maria", "associatedCharacter", CollectibleCharacter.Maria).gameObject;
            e.knife = Make<EndingCharacter>("TheKnife", "associatedCharacter", CollectibleCharacter.TheKnife).gameObject;
            // The next button starts fully transparent, non-interactive and not blocking raycasts,
            // so the fade-in the helper performs can be watched from zero.
            e.next = Ui<CanvasGroup>("NextButton");
            e.next.alpha = 0;
            e.next.interactable = e.next.blocksRaycasts = false;
            e.congrats = Obj("CongratsBorder", false);
            e.family = Obj("FamilyBorder", false);
            e.wallpaper = Obj("Wallpaper");
            // e.debug is assigned inside the array so the handle and the helper's debugRoots entry
            // are the same object. The render texture is 640 wide, which is the width later
            // checked on EndingSceneHelper.TrueEndTex.
            e.helper = Make<EndingSceneHelper>("EndingSceneHelper",
                "bgmConductor", plug, "dataStore", NorlaNiaDataStore.Instance,
                "characterCreatorButtonRoot", Ui<CanvasGroup>("CharacterCreatorButton"), "nextButtonRoot", e.next,
                "flashImage", Ui<Image>("Flash"), "wallpaperRoot", e.wallpaper,
                "congratsBorderRoot", e.congrats, "familyBorderRoot", e.family,
                "youRoot", Obj("You"), "familyRoot", Obj("Family"), "videoPlayer", player,
                "debugRoots", new[] { e.debug = Obj("DebugButtons") },
                "trueEndRenderTexture", new RenderTexture(640, 360, 0),
                "trueEndFrame", Obj("TrueEndFrame", false), "trueEndBackground", Obj("TrueEndBackground", false),
                "allCharacters", new[] { e.maria.GetComponent<EndingCharacter>(), e.knife.GetComponent<EndingCharacter>() });
            return e;
        }

        /// <summary>
        /// Follows the full route on playthrough 2 with every portrait unlocked. It passes through
        /// the maze, the party scene's portrait step, the next button's delayed fade, the maze
        /// video's music cue and the dismiss. It ends in the video takeover scene, where the selfie
        /// taken at the party develops and the exit sequence runs.
        /// </summary>
        [Fact]
        public void EndingSelfieThenDismissPlaysTheMazeVideoAndRoutesToTheVideoTakeover()
        {
            Ending e = null;
            RegisterGameScene("Maze", SceneType.Game);
            RegisterGameScene("Ending-PartyScene", SceneType.Ending, () => e = BuildEnding());
            EndingSelfieBehaviour selfie = null;
            Animator land = null, theEnd = null;
            RawImage shown = null;
            AudioSource shutter = null;
            RegisterGameScene("Ending-VideoTakeover", SceneType.Ending, () =>
            {
                // Each animator gets a controller whose first state is Wait, plus a trigger that
                // leads from any state into a looping one-second state of the same name.
                // IsName(trigger) therefore shows whether the trigger was set.
                Animator Anim(string name, string trigger)
                {
                    var c = Controller("Wait");
                    c.AddParameter(trigger, AnimatorControllerParameterType.Trigger);
                    c.AddAnyStateTransition(c.AddState(trigger, 1f, true)).AddCondition(AnimatorConditionMode.If, 0, trigger);
                    var a = Obj(name, false).AddComponent<Animator>();
                    a.runtimeAnimatorController = c;
                    return a;
                }
                land = Anim("LandCamera", "Develop");
                theEnd = Anim("TheEnd", "TheEnd");
                // Only TheEnd is switched on here. LandCamera stays inactive so the flash can be
                // seen turning it on.
                theEnd.gameObject.SetActive(true);
                shutter = new GameObject("Shutter").AddComponent<AudioSource>();
                shutter.clip = AudioClip.Create("Shutter", 44100, 1, 44100, false);
                // The selfie RawImage is kept in shown so the takeover's displayed texture can be
                // compared with the one captured at the party.
                selfie = Make<EndingSelfieBehaviour>("Selfie", "fallbackRenderTexture", new RenderTexture(64, 64, 0), "canvasGroup", Ui<CanvasGroup>("Group"),
                    "selfieImage", shown = Ui<RawImage>("SelfieImage"), "theEndAnimator", theEnd, "flashImage", Ui<Image>("Flash"),
                    "landCamera", land.gameObject, "audioSource", shutter);
            });
            BootToMenu();
            var store = NorlaNiaDataStore.Instance;
            // Playthrough 2 with the portrait of every CollectibleCharacter unlocked is the case
            // that reaches the video takeover. The next test covers the other combinations.
            store.SetPlaythrough(2);
            foreach (CollectibleCharacter c in Enum.GetValues(typeof(CollectibleCharacter)))
                store.MarkPortraitUnlocked(c);

            // Going through the maze first gives the party scene a scene it was reached from. The
            // next test shows that opening it straight from the menu takes another route.
            GoTo("Maze");
            GoTo("Ending-PartyScene");
            // One step lets the helper's start-up run, after which both unlocked characters are
            // shown.
            StandIn.Step();
            Assert.True(e.maria.activeSelf && e.knife.activeSelf);

            // After the portrait step, the family border is shown and the congrats border and
            // wallpaper are hidden. TrueEndTex has the 640-pixel width of the render texture given
            // to the helper.
            e.helper.PortraitAllDoneClicked();
            StandIn.RunFor(1f);
            Assert.True(e.family.activeSelf);
            Assert.False(e.congrats.activeSelf);
            Assert.False(e.wallpaper.activeSelf);
            Assert.Equal(640, EndingSceneHelper.TrueEndTex.width);
            Assert.False(e.next.interactable);
            // The next button is still not interactable one second after the click. It is
            // interactable at full alpha by 11.5 seconds (1 s plus 10.5 s).
            StandIn.RunFor(10.5f);
            Assert.True(e.next.interactable);
            Assert.Equal(1f, e.next.alpha, 3);

            // The maze video's cue swaps the music; the dismiss fades it out and plays the video.
            e.helper.EndMazeVidPlaying();
            // After one step, an active object named BirthdaySongAndMazeEnd exists with a playing
            // AudioSource. GameObject.Find only returns active objects.
            StandIn.Step();
            var song = GameObject.Find("BirthdaySongAndMazeEnd").GetComponent<AudioSource>();
            Assert.True(song.isPlaying);
            // The dismiss stops the song within 1.5 s while the game video plays. The route then
            // ends in the takeover with the party scene unloaded.
            e.helper.SelfieAllDone();
            StandIn.RunFor(1.5f);
            Assert.False(song.isPlaying);
            Assert.True(GameVideoPlayer.Instance.Playing);
            Assert.True(StandIn.RunUntil(() => InScene("Ending-VideoTakeover"), 30f));
            Assert.False(SceneManager.GetSceneByName("Ending-PartyScene").isLoaded);

            // The takeover shows the selfie taken at the party, develops it and ends.
            Assert.Same(EndingSceneHelper.TrueEndTex, shown.texture);
            bool flashed = false, ended = false;
            // Run wraps a coroutine so a flag is set when it finishes. Yielding the nested
            // IEnumerator runs it to its end before done is called.
            IEnumerator Run(IEnumerator e, Action done) { yield return e; done(); }
            selfie.StartCoroutine(Run(selfie.DoFlash(), () => flashed = true));
            // Half a second into the flash, the land camera is active in its Develop state and the
            // shutter clip is playing. The flash coroutine itself finishes within a further 8
            // seconds.
            StandIn.RunFor(0.5f);
            Assert.True(land.gameObject.activeSelf && land.GetCurrentAnimatorStateInfo(0).IsName("Develop"));
            Assert.True(shutter.isPlaying);
            Assert.True(StandIn.RunUntil(() => flashed, 8f));
            selfie.StartCoroutine(Run(selfie.RunExitSequence(), () => ended = true));
            // At 3.5 s the exit sequence has already set TheEnd but has not finished. It completes
            // within a further 11 seconds.
            StandIn.RunFor(3.5f);
            Assert.True(theEnd.GetCurrentAnimatorStateInfo(0).IsName("TheEnd"));
            Assert.False(ended);
            Assert.True(StandIn.RunUntil(() => ended, 11f));
        }
        /// <summary>
        /// Checks every other dismiss route in one boot, keeping the data store across them. The
        /// routes are: opened from the menu, first playthrough, a later playthrough with a portrait
        /// still locked, returning to the menu, and a debug build's forced true ending.
        /// </summary>
        [Fact]
        public void EndingDismissRoutesByHowTheSceneWasReachedThePlaythroughAndTheUnlocks()
        {
            Ending e = null;
            RegisterGameScene("Maze", SceneType.Game);
            RegisterGameScene("Ending-PartyScene", SceneType.Ending, () => e = BuildEnding());
            RegisterGameScene("Ending-Credits", SceneType.Ending);
            RegisterGameScene("Ending-VideoTakeover", SceneType.Ending);
            BootToMenu();
            var store = NorlaNiaDataStore.Instance;

            // Opened straight from the menu (no scene before it): back to the main menu.
            GoTo("Ending-PartyScene");
            e.helper.SelfieAllDone();
            Assert.True(StandIn.RunUntil(() => Machine.State is NorlaNiaMainMenu && !Machine.IsTransitioning, 20f));
            Assert.Null(GameScene.Instance);

            // First playthrough, reached from the maze (retried once: game to game, the curtain's
            // animation events cue its sounds): the credits.
            store.SetPlaythrough(1);
            // The maze is entered twice in a row. The second TransitionToScene goes from game to
            // game, and the LoadingState's AudioSource starting shows that the curtain's animation
            // events fired.
            GoTo("Maze");
            var curtainSound = Machine.LoadingState.GetComponent<AudioSource>();
            Machine.TransitionToScene("Maze");
            Assert.True(StandIn.RunUntil(() => curtainSound.isPlaying, 5f));
            Assert.True(StandIn.RunUntil(() => InScene("Maze"), 30f));
            GoTo("Ending-PartyScene");
            // On playthrough 1, the party scene reached from the maze goes straight to the credits
            // when dismissed.
            e.helper.SelfieAllDone();
            Assert.True(StandIn.RunUntil(() => InScene("Ending-Credits"), 20f));

            // Later playthrough with a relative still locked: the maze video, then the credits.
            store.SetPlaythrough(2);
            // Only Maria is unlocked, so the knife stays hidden. On playthrough 2 that plays the
            // maze video and then reaches the credits instead of the takeover.
            store.MarkPortraitUnlocked(CollectibleCharacter.Maria);
            GoTo("Ending-PartyScene");
            Assert.True(e.maria.activeSelf);
            Assert.False(e.knife.activeSelf);
            e.helper.SelfieAllDone();
            Assert.True(StandIn.RunUntil(() => GameVideoPlayer.Instance.Playing, 5f));
            Assert.True(StandIn.RunUntil(() => InScene("Ending-Credits"), 20f));

            // Its way home: game over, one more playthrough, the main menu.
            GoTo("Ending-PartyScene");
            // Outside a debug build the debug buttons are off. ReturnToMainMenu reaches the menu
            // and counts the finished run, taking the playthrough from 2 to 3.
            Assert.False(e.debug.activeSelf);
            e.helper.ReturnToMainMenu();
            Assert.True(StandIn.RunUntil(() => Machine.State is NorlaNiaMainMenu && !Machine.IsTransitioning, 20f));
            Assert.Equal(3, store.GetPlaythrough());

            // A debug build's forced true ending ignores that the scene was opened from the menu.
            StandIn.IsDebugBuild = true;
            GoTo("Ending-PartyScene");
            Assert.True(e.debug.activeSelf);
            e.helper.ForceTrueEnding();
            StandIn.RunFor(0.5f);
            Assert.True(e.knife.activeSelf && e.family.activeSelf);
            e.helper.SelfieAllDone();
            Assert.True(StandIn.RunUntil(() => InScene("Ending-VideoTakeover"), 20f));
        }

        // ---- J51: subway ----

        [Fact]
        public void SubwayRideSeatsTheOldestMaidWithCompatiblePassengersThenArrives()
        {
            // roots holds, by index, 0 Maid0, 1 Maid1, 2 Ann, 3 Bob and 4 Cat. The compatibility
            // lists below refer to these indices.
            GameObject[] roots = null;
            GameObject day = null, night = null, conductor = null;
            SubwayEnvironment subway = null;
            RegisterGameScene("LocationPark", SceneType.Game, () => new GameObject("ParkManager").AddComponent<ParkManager>());
            RegisterGameScene("LocationSubwayCar", SceneType.SubwayCar, () =>
            {
                roots = new[] { "Maid0", "Maid1", "Ann", "Bob", "Cat" }.Select(n => Obj(n, false)).ToArray();
                // Npc builds one entry whose compatible list is the roots at the given indices.
                // For example, Npc(0, 2, 3) is Maid0, compatible with Ann and Bob.
                SubwayEnvironment.NpcDO Npc(int i, params int[] compat) =>
                    new SubwayEnvironment.NpcDO { root = roots[i], compatibleNpcs = compat.Select(c => roots[c]).ToArray() };
                // Both range vectors hold equal components, so the ride lasts 3 s and three riders
                // are expected. The day root starts off and the night and conductor roots start
                // on, so the asserts show what the car switched.
                subway = Make<SubwayEnvironment>("Subway",
                    "normalEnvironmentRoot", day = Obj("Day", false), "nightEnvironmentRoot", night = Obj("Night"),
                    "conductorTriggerRoot", conductor = Obj("Conductor"), "dataStore", NorlaNiaDataStore.Instance,
                    "maids", new[] { Npc(0, 2, 3), Npc(1, 4) },
                    "npcs", new[] { Npc(2, 0, 3), Npc(3, 0, 2), Npc(4) },
                    "rideDurationTime", new Vector2(3, 3), "spawnCount", new Vector2Int(3, 3));
            });
            BootToMenu();
            // Winning OldMaid before riding is the condition under which a maid is seated.
            NorlaNiaDataStore.Instance.MarkGameWon("OldMaid");

            // Long travel goes through the subway car first and then on to the park, and
            // LongTravelDestination is cleared once the park is reached.
            Machine.DoLongTravelScene("LocationPark", true);
            Assert.True(StandIn.RunUntil(() => InScene("LocationSubwayCar"), 30f));
            // Maid0, Ann and Bob are on. Maid0 plus both of its compatible passengers makes
            // exactly the three of spawnCount, whereas Maid1's single match, Cat, would make only
            // two.
            Assert.Equal(new[] { true, false, true, true, false }, roots.Select(r => r.activeSelf));
            Assert.True(day.activeSelf);
            Assert.False(night.activeSelf || conductor.activeSelf);

            // The ride is 3 s long, so still being in the car after 4 paused seconds shows that
            // PauseTimer stops the countdown. Unpausing lets the ride finish and reach the park.
            subway.PauseTimer();
            StandIn.RunFor(4f);
            Assert.True(InScene("LocationSubwayCar"));
            subway.UnpauseTimer();
            Assert.True(StandIn.RunUntil(() => InScene("LocationPark"), 30f));
            Assert.Null(Machine.LongTravelDestination);

            // The night trolly is used once: an empty night car, and the ride still ends.
            Machine.NightTrolly = true;
            Machine.DoLongTravelScene("LocationPark", true);
            Assert.True(StandIn.RunUntil(() => InScene("LocationSubwayCar"), 30f));
            Assert.False(Machine.NightTrolly || day.activeSelf || roots.Any(r => r.activeSelf));
            Assert.True(night.activeSelf);
            Assert.True(StandIn.RunUntil(() => InScene("LocationPark"), 30f));
        }
        // ---- J51: intro, credits, hallway, essay viewer, character creator, maze, ouija ----

        static Fungus.Block AddBlock(Fungus.Flowchart flowchart, string name)
        {
            // The block is added as a component on the flowchart's object and named. The tests
            // read its ExecutionCount to see whether a helper ran it by that name.
            var block = flowchart.gameObject.AddComponent<Fungus.Block>();
            block.BlockName = name;
            return block;
        }

        static AnimatorController Controller(params string[] states)
        {
            // Each name becomes a looping state one second long, added in the order given.
            var c = new AnimatorController();
            foreach (var state in states) c.AddState(state, 1f, true);
            return c;
        }

        [Fact]
        public void IntroCutToFakeExteriorPlaysTheLogoPansUpAndEnablesTheExterior()
        {
            // The intro helper is built beside a NorlaNiaGameScene, with the back and clock
            // buttons, the interior and exterior roots, and a flowchart holding the cut block.
            Make<NorlaNiaGameScene>("GameScene");
            var flowchart = new GameObject("Flowchart").AddComponent<Fungus.Flowchart>();
            var cut = AddBlock(flowchart, "Playthru1CutToExt");
            var ext = Obj("Exterior", false);
            // The logo is a child of the inactive exterior, and its VideoSpriteBehaviour has
            // autoPlay turned off, so the logo plays only when the cut starts it.
            var logo = new GameObject("Logo");
            logo.SetActive(false);
            logo.transform.SetParent(ext.transform, false);
            logo.AddComponent<VideoPlayer>().clip = new VideoClip("Logo", 1.5f);
            var logoVideo = logo.AddComponent<VideoSprite.VideoSpriteBehaviour>();
            StandIn.SetField(logoVideo, "autoPlay", false);
            logo.SetActive(true);
            var mickey = new GameObject("Mickey").AddComponent<BoxCollider2D>();
            // The Mickey collider starts disabled and the click pan starts inactive. Both are
            // turned on at the end of the cut.
            mickey.enabled = false;
            GameObject interior = Obj("Interior"), back = Obj("Back"), clock = Obj("Clock"), pan = Obj("ClickPan", false);
            var helper = Make<IntroSceneHelper>("IntroSceneHelper", "spriteCurtain", new GameObject("Curtain").AddComponent<SpriteRenderer>(),
                "backButtonRoot", back, "clockButtonRoot", clock, "intRoot", interior, "extRoot", ext, "flowchart", flowchart,
                "mickeyCollider", mickey, "fakeExteriorClickPan", pan, "logoVideo", logoVideo);

            // The cut executes the Playthru1CutToExt block exactly once. The coroutine that block
            // calls is started by hand afterwards.
            helper.DoCutFromIntroToFakeExterior();
            StandIn.Step();
            Assert.Equal(1, cut.ExecutionCount);

            // The block's coroutine call.
            helper.StartCoroutine(helper.CutToFakeExt(true));
            StandIn.Step();
            // During the cut the back and clock buttons are hidden. Once the logo plays, the
            // interior is off and the exterior sits at y = -9.87.
            Assert.False(back.activeSelf || clock.activeSelf);
            Assert.True(StandIn.RunUntil(() => logo.GetComponent<VideoPlayer>().isPlaying, 5f));
            Assert.True(interior.activeSelf == false && ext.activeSelf);
            Assert.Equal(-9.87f, ext.transform.localPosition.y, 2);
            // When the click pan turns on, the exterior has moved up to y = -3.57, a rise of 6.3
            // units. By then the logo is fully transparent and the Mickey collider and clock
            // button are back, while the back button stays hidden.
            Assert.True(StandIn.RunUntil(() => pan.activeSelf, 12f));
            Assert.Equal(-3.57f, ext.transform.localPosition.y, 3);
            Assert.Equal(0f, logoVideo.Color.a, 3);
            Assert.True(mickey.enabled && clock.activeSelf);
            Assert.False(back.activeSelf);
        }

        [Fact]
        public void CreditsFadeEachPaneInAndOutInTurnAfterMandyEnters()
        {
            // Both panes start transparent, so the alpha values below come only from the credits
            // fades.
            var panes = new[] { Ui<CanvasGroup>("Pane1"), Ui<CanvasGroup>("Pane2") };
            foreach (var pane in panes) pane.alpha = 0;
            var credits = Make<CreditsHelper>("Credits", "creditsPanes", panes);
            var mandyObject = new GameObject("Mandy");
            var controller = Controller();
            // Enter lasts one second and leaves for the looping CreditsLoop state on exit time.
            var enter = controller.AddState("Enter", 1f);
            enter.AddTransition(controller.AddState("CreditsLoop", 1f, true), true);
            mandyObject.AddComponent<Animator>().runtimeAnimatorController = controller;
            var mandy = mandyObject.AddComponent<CreditsMandy>();

            bool entered = false, done = false;
            // The sequence waits for Mandy's entrance before it starts the credits, so no pane
            // fades while Enter is playing.
            IEnumerator Sequence()
            {
                yield return mandy.WaitForEnterFinish();
                entered = true;
                yield return credits.DoCreditsStuff();
                done = true;
            }
            credits.StartCoroutine(Sequence());
            // Not entered at 0.5 s, but entered by 3.5 s with the first pane shown and the second
            // hidden. At 9.5 s the two panes have swapped, and the second pane has faded out
            // within 5 more seconds.
            StandIn.RunFor(0.5f);
            Assert.False(entered);
            StandIn.RunFor(3f);
            Assert.True(entered);
            Assert.Equal(1f, panes[0].alpha, 3);
            Assert.Equal(0f, panes[1].alpha, 3);
            StandIn.RunFor(6f);
            Assert.Equal(0f, panes[0].alpha, 3);
            Assert.Equal(1f, panes[1].alpha, 3);
            Assert.True(StandIn.RunUntil(() => done, 5f));
            Assert.Equal(0f, panes[1].alpha, 3);
        }

        [Fact]
        public void HallwayDragWalksRunsEachCheckpointOnceAndTheFinishBlockAtTheEnd()
        {
            // An orthographic main camera at z = -10 lets StandIn.MouseWorld positions land
            // directly on the x, y plane that the panner's collider covers.
            var cam = new GameObject("Camera").AddComponent<Camera>();
            cam.orthographic = true;
            cam.tag = "MainCamera";
            cam.transform.position = new Vector3(0, 0, -10);
            var flowchart = new GameObject("Flowchart").AddComponent<Fungus.Flowchart>();
            Fungus.Block first = AddBlock(flowchart, "Poster"), second = AddBlock(flowchart, "Door"), finish = AddBlock(flowchart, "Finish");
            var hall = Obj("Hall");
            hall.transform.localPosition = new Vector3(0, -1, 0);
            var pannerObject = Obj("Panner", false);
            // The 40 by 40 collider covers every mouse position used, so each press and drag lands
            // on the panner.
            pannerObject.AddComponent<BoxCollider2D>().size = new Vector2(40, 40);
            var panner = pannerObject.AddComponent<ClickDragPanner>();
            StandIn.SetField(panner, "bounds", new Rect(0, -1, 10, 2));
            StandIn.SetField(panner, "moveThis", hall);
            pannerObject.SetActive(true);
            var controller = Controller("Idle");
            controller.AddParameter("Walking", AnimatorControllerParameterType.Bool);
            controller.AddParameter("Bow", AnimatorControllerParameterType.Trigger);
            controller.AddAnyStateTransition(controller.AddState("Bow", 1f)).AddCondition(AnimatorConditionMode.If, 0, "Bow");
            var bub = new GameObject("Bub").AddComponent<Animator>();
            bub.runtimeAnimatorController = controller;
            // The breakpoints are listed out of progress order, Door at 0.6 before Poster at 0.2,
            // yet the drags show Poster running first.
            Make<HallwayInterstitial>("Hallway", "panner", panner, "bubAnimator", bub, "flowchart", flowchart, "finishBlockName", "Finish",
                "breakpoints", new[] {
                    new HallwayInterstitial.HallwayBreakpoint { progress = 0.6f, blockName = "Door" },
                    new HallwayInterstitial.HallwayBreakpoint { progress = 0.2f, blockName = "Poster" } });
            StandIn.Step();

            // Drag leftwards: the hall moves right by the mouse's world distance.
            StandIn.MouseWorld(new Vector2(4, 0));
            StandIn.Step();
            StandIn.MouseDown();
            // Two steps after the press let the panner take its starting point before the mouse
            // moves.
            StandIn.Step();
            StandIn.Step();
            for (int x = 3; x >= 1; x--)
            {
                StandIn.MouseWorld(new Vector2(x, 0));
                StandIn.Step();
                Assert.True(bub.GetBool("Walking"));
            }
            Assert.Equal(1, first.ExecutionCount);
            Assert.Equal(0, second.ExecutionCount);
            // A step without mouse movement clears Walking, so the flag follows actual motion and
            // not the held button.
            StandIn.Step();
            Assert.False(bub.GetBool("Walking"));

            // Back and forth again: the first checkpoint does not run twice.
            StandIn.MouseWorld(new Vector2(3, 0));
            StandIn.Step();
            StandIn.MouseWorld(new Vector2(-3, 0));
            StandIn.Step();
            Assert.Equal(1, first.ExecutionCount);
            Assert.Equal(1, second.ExecutionCount);
            Assert.Equal(0, finish.ExecutionCount);
            StandIn.MouseWorld(new Vector2(-9, 0));
            StandIn.Step();
            // At the end the panner object is off, Bub has played Bow, and Finish has run once.
            StandIn.Step();
            Assert.Equal(1, finish.ExecutionCount);
            Assert.False(pannerObject.activeSelf);
            Assert.True(bub.GetCurrentAnimatorStateInfo(0).IsName("Bow"));
            Assert.Equal(10f, hall.transform.localPosition.x, 3);
        }

        [Fact]
        public void EssayViewerFadesInWithBlurSwapsLinesBlocksClicksAndFadesOut()
        {
            var blurImage = Ui<Image>("Blur");
            // The Blur image uses the UI/Blur material, and ImageBlurBehaviour exposes its
            // strength through BlurAmount.
            blurImage.material = new Material(Shader.Find("UI/Blur"));
            var blur = blurImage.gameObject.AddComponent<ImageBlurBehaviour>();
            var text = Ui<Text>("Text");
            var viewer = Make<EssayViewer>("EssayViewer", "blurBehaviour", blur, "textField", text, "canvasGroup", Ui<CanvasGroup>("Group"));
            var flowchart = new GameObject("Flowchart").AddComponent<Fungus.Flowchart>();
            // TextIndex is a Fungus integer variable starting at 2. The helper's TextIndex setter
            // writes back to it, as the flowchart value read after the setter shows.
            var index = flowchart.gameObject.AddComponent<Fungus.IntegerVariable>();
            index.Key = "TextIndex";
            index.Value = 2;
            var girls = Make<GirlsGirlsGirlsHelper>("Helper", "flowchart", flowchart, "essayViewer", viewer);
            var essays = new[] { "First essay", "Second essay", "Third essay" };
            StandIn.Step();
            // Before Show, the viewer's group blocks no raycasts, so clicks reach whatever is
            // beneath it.
            Assert.False(viewer.CanvasGroup.blocksRaycasts);

            viewer.Show(essays[girls.TextIndex]);
            // About two seconds bring alpha to 1 and blur to 2 and turn input on, with essay index
            // 2 as the text.
            StandIn.RunFor(2.1f);
            Assert.True(viewer.Visible && viewer.CanvasGroup.interactable && viewer.CanvasGroup.blocksRaycasts);
            Assert.Equal(1f, viewer.CanvasGroup.alpha, 3);
            Assert.Equal(2f, blur.BlurAmount, 3);
            Assert.Equal("Third essay", text.text);

            // SelectNext(2, 3) wraps past the last of three essays back to 0.
            girls.TextIndex = girls.SelectNext(girls.TextIndex, essays.Length);
            Assert.Equal(0, flowchart.GetIntegerVariable("TextIndex"));
            // The new line is in place by 1.1 s and fully opaque by 2.1 s.
            viewer.NextLine(essays[girls.TextIndex]);
            StandIn.RunFor(1.1f);
            Assert.Equal("First essay", text.text);
            StandIn.RunFor(1f);
            Assert.Equal(1f, text.color.a, 3);

            // Hide reverses the fade and the blur over about two seconds. While hidden, NextLine
            // is ignored and the old text stays.
            viewer.Hide();
            StandIn.RunFor(2.1f);
            Assert.False(viewer.Visible || viewer.CanvasGroup.blocksRaycasts || viewer.CanvasGroup.interactable);
            Assert.Equal(0f, blur.BlurAmount, 3);
            viewer.NextLine("ignored while hidden");
            StandIn.RunFor(2.1f);
            Assert.Equal("First essay", text.text);
        }

        [Fact]
        public void CharacterCreatorButtonsStepColoursThenSpritesSkippingColoursOfMaskedSprites()
        {
            var go = Obj("Hair", false);
            var fsm = go.AddComponent<PlayMakerFSM>();
            var vars = fsm.FsmVariables;
            // Starting state: sprite 1 with colour 2 of 3 colours and 4 line sprites. Sprite index
            // 2 is listed in maskColorForIndex.
            vars.Add(new HutongGames.PlayMaker.FsmInt("colorIndex") { Value = 2 });
            vars.Add(new HutongGames.PlayMaker.FsmInt("spriteIndex") { Value = 1 });
            vars.Add(new HutongGames.PlayMaker.FsmInt("colorCount") { Value = 3 });
            vars.Add(new HutongGames.PlayMaker.FsmInt("lineSpriteCount") { Value = 4 });
            vars.Add(new HutongGames.PlayMaker.FsmArray("maskColorForIndex")).Values = new object[] { 2 };
            var root = go.AddComponent<CharacterCreatorCustomizeRoot>();
            go.SetActive(true);
            Button next = Ui<Button>("Next"), previous = Ui<Button>("Previous");
            // Each button's onClick calls the customize root directly, so Invoke below presses the
            // button without any input.
            next.onClick.AddListener(root.Next);
            previous.onClick.AddListener(root.Previous);
            string At() => vars.GetFsmInt("spriteIndex").Value + ":" + vars.GetFsmInt("colorIndex").Value;

            // Trace: from 1:2, colour 2 is the last of three, so Next moves to sprite 2 at colour
            // 0. Sprite 2 is masked, so the following Next skips its colours and gives 3:0.
            // Previous from 3:0 steps back to sprite 2 at its last colour, 2:2.
            next.onClick.Invoke();
            Assert.Equal("2:0", At());
            next.onClick.Invoke();
            Assert.Equal("3:0", At());
            previous.onClick.Invoke();
            Assert.Equal("2:2", At());
            // With sprite 3 and colour 2, Next wraps past the last of four sprites to 0:0, and
            // Previous wraps back from there to 3:2.
            vars.GetFsmInt("spriteIndex").Value = 3;
            next.onClick.Invoke();
            Assert.Equal("0:0", At());
            previous.onClick.Invoke();
            Assert.Equal("3:2", At());
        }

        [Fact]
        public void MazeScareCuesPlayLateWallsOnlyCastShadowsAndTheOuijaEyeCoversOnAnimationEvents()
        {
            var audio = new GameObject("Audio").AddComponent<AudioSource>();
            audio.playOnAwake = false;
            // Only a clip named Goo is given. The cues "goo" and "Clock" both log "Can't resolve
            // clip", so matching is case-sensitive and unknown names play nothing.
            var maze = Make<MazeCutinSound>("Maze", "audioSource", audio, "gooClip", AudioClip.Create("Goo", 44100, 1, 44100, false));
            maze.CueForSFX("goo");
            maze.CueForSFX("Clock");
            StandIn.RunFor(1f);
            Assert.False(audio.isPlaying);
            Assert.Equal(2, StandIn.Log.Count(l => l.Contains("Can't resolve clip")));
            // The resolved Goo cue starts after a delay that ends between 0.6 s and 0.8 s.
            maze.CueForSFX("Goo");
            StandIn.RunFor(0.6f);
            Assert.False(audio.isPlaying);
            StandIn.RunFor(0.2f);
            Assert.True(audio.isPlaying);

            // The maze walls only cast shadows in play, or are turned off without a play material.
            var shadowOnly = new Material(Shader.Find("Standard"));
            // With a play-mode material, the wall's renderer takes that material and casts shadows
            // only. With none, the renderer is disabled.
            var wall = Make<MazeShadowWall>("Wall", "playModeMaterial", shadowOnly).GetComponent<MeshRenderer>();
            Assert.Same(shadowOnly, wall.sharedMaterial);
            Assert.Equal(UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly, wall.shadowCastingMode);
            Assert.False(Make<MazeShadowWall>("Bare").GetComponent<MeshRenderer>().enabled);

            // The eye's one-second looping Cover state fires CueSFX at 0.1 and EyeCovering at 0.5.
            // The three backgrounds start off.
            var bg = new[] { Obj("Bg1", false), Obj("Bg2", false), Obj("Bg3", false) };
            var eye = Obj("Eye", false);
            eye.AddComponent<AudioSource>().clip = AudioClip.Create("Eye", 44100, 1, 44100, false);
            var controller = Controller();
            var cover = controller.AddState("Cover", 1f, true);
            cover.AddEvent(0.1f, "CueSFX");
            cover.AddEvent(0.5f, "EyeCovering");
            eye.AddComponent<Animator>().runtimeAnimatorController = controller;
            StandIn.SetField(eye.AddComponent<OuijaPlanchetteEye>(), "bgObjects", bg);
            eye.SetActive(true);
            // At 0.3 s the eye's audio plays after CueSFX. By 1.8 s the state has passed its 0.5
            // mark twice, at 0.5 s and 1.5 s, and the first two backgrounds are on while the third
            // is off.
            StandIn.RunFor(0.3f);
            Assert.True(eye.GetComponent<AudioSource>().isPlaying);
            StandIn.RunFor(1.5f);
            Assert.Equal(new[] { true, true, false }, bg.Select(b => b.activeSelf));
        }
        // ---- J52: the remaining behaviours ----

        [Fact]
        public void RunnerFacesWhereItRunsJumpsToAHigherTargetAndKicksAGamePiece()
        {
            // Marty runs at up to 4 units/s, accelerating at 8, toward a platform 6 right and 2
            // up. Equal minimum and maximum cooldowns fix the jump cooldown at 0.5 s.
            var marty = Obj("Marty", false);
            var controller = Controller("Run");
            controller.AddParameter("Jumping", AnimatorControllerParameterType.Bool);
            var animator = marty.AddComponent<Animator>();
            animator.runtimeAnimatorController = controller;
            var shadow = new GameObject("Shadow").AddComponent<PlayMakerFSM>();
            shadow.transform.SetParent(marty.transform, false);
            // The child FSM's jumpShadow bool is kept so it can be compared with the animator's
            // Jumping flag.
            var jumpShadow = shadow.FsmVariables.Add(new HutongGames.PlayMaker.FsmBool("jumpShadow"));
            marty.AddComponent<BoxCollider2D>();
            var target = Obj("Platform");
            target.transform.position = new Vector3(6, 2, 0);
            var move = marty.AddComponent<GrillDadMartyMove>();
            foreach (var (f, v) in new (string, object)[] { ("runTarget", target), ("maxRunSpeed", 4f), ("runAccel", 8f), ("jumpSpikeSpeed", 10f),
                ("jumpDecel", 20f), ("minJumpCooldown", 0.5f), ("maxJumpCooldown", 0.5f), ("attemptJumpAtXDist", 1f) })
                StandIn.SetField(move, f, v);
            marty.SetActive(true);

            StandIn.RunFor(0.5f);
            // Running right toward the platform gives scale x = 1. A jump starts within 5 s with
            // jumpShadow set too, and it ends within 3 more seconds with both cleared and Marty
            // back at y = 0.
            Assert.Equal(1f, marty.transform.localScale.x);
            Assert.True(StandIn.RunUntil(() => animator.GetBool("Jumping"), 5f));
            Assert.True(jumpShadow.Value);
            Assert.True(StandIn.RunUntil(() => !animator.GetBool("Jumping"), 3f));
            Assert.False(jumpShadow.Value);
            Assert.Equal(0f, marty.transform.position.y, 3);

            // Home is at the origin, left of Marty, so he turns to scale x = -1. A null target
            // throws.
            move.SetRunTarget(Obj("Home"));
            Assert.True(StandIn.RunUntil(() => marty.transform.localScale.x == -1f, 3f));
            Assert.Throws<Exception>(() => move.SetRunTarget(null));

            // A held game piece in the way is dropped ("MOUSE UP") and kicked along.
            var hand = Obj("Hand", false);
            var held = hand.AddComponent<PlayMakerFSM>();
            held.Fsm.AddState("Held");
            held.Fsm.AddState("Dropped");
            held.Fsm.AddTransition("Held", "MOUSE UP", "Dropped");
            hand.SetActive(true);
            var piece = Obj("Piece");
            piece.tag = "GamePiece";
            piece.transform.SetParent(hand.transform, false);
            // The piece is a trigger half a unit left of Marty, under a hand FSM in its Held
            // state. Two steps give the contact, after which the hand has received MOUSE UP and
            // moved to Dropped, and the piece moves left.
            piece.transform.position = marty.transform.position + Vector3.left * 0.5f;
            var body = piece.AddComponent<Rigidbody2D>();
            body.gravityScale = 0;
            piece.AddComponent<BoxCollider2D>().isTrigger = true;
            StandIn.Step();
            StandIn.Step();
            Assert.Equal("Dropped", held.ActiveStateName);
            Assert.True(body.velocity.x < 0);
        }

        [Fact]
        public void VideoSpriteShowsItsTintFlipAndCustomMaterialOverTheOneResetGaveIt()
        {
            var go = Obj("Sprite", false);
            go.AddComponent<VideoPlayer>().clip = new VideoClip("Loop", 1.5f);
            var sprite = go.AddComponent<VideoSprite.VideoSpriteBehaviour>();
            // The MeshRenderer is taken from the object right after VideoSpriteBehaviour is added.
            // Giving it a Sprites/Default material before activation shows that customMaterial
            // replaces it.
            var renderer = go.GetComponent<MeshRenderer>();
            renderer.sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            var custom = new Material(Shader.Find("Custom"));
            foreach (var (f, v) in new (string, object)[] { ("color", Color.red), ("flipX", true), ("hideDuringWait", false), ("customMaterial", custom) })
                StandIn.SetField(sprite, f, v);
            go.SetActive(true);
            Assert.True(StandIn.RunUntil(() => go.GetComponent<VideoPlayer>().isPlaying, 5f));
            // Tint and flip reach the renderer through a MaterialPropertyBlock: _RendererColor
            // holds red, and _Flip is (-1, 1, 0, 0) for flipX.
            var block = new MaterialPropertyBlock();
            renderer.GetPropertyBlock(block);
            Assert.Equal(Color.red, block.GetColor("_RendererColor"));
            Assert.Equal(new Vector4(-1, 1, 0, 0), block.GetVector("_Flip"));
            Assert.Same(custom, renderer.sharedMaterial);
        }

        [Fact]
        public void BallisticsCountThemselvesInTheGameFsmWhileAlive()
        {
            var game = new GameObject("Game").AddComponent<PlayMakerFSM>();
            var count = game.FsmVariables.Add(new HutongGames.PlayMaker.FsmInt("numBalistics"));
            // ballisticsDone starts true. Two live ballistics set numBalistics to 2 and clear it,
            // and it becomes true again only when the count returns to 0.
            var done = game.FsmVariables.Add(new HutongGames.PlayMaker.FsmBool("ballisticsDone") { Value = true });
            var balls = new[] { Make<FlexyTrackDestroyedBallistic>("Ball1", "gameFSM", game.gameObject), Make<FlexyTrackDestroyedBallistic>("Ball2", "gameFSM", game.gameObject) };
            StandIn.Step();
            Assert.Equal(2, count.Value);
            Assert.False(done.Value);
            // Destroy takes effect at the end of the frame, so a step runs before each count is
            // checked.
            UnityEngine.Object.Destroy(balls[0].gameObject);
            StandIn.Step();
            Assert.Equal(1, count.Value);
            Assert.False(done.Value);
            UnityEngine.Object.Destroy(balls[1].gameObject);
            StandIn.Step();
            Assert.Equal(0, count.Value);
            Assert.True(done.Value);
        }

        [Fact]
        public void ABCamerasSwitchTheLiveCameraInTurn()
        {
            ABCameraBehaviour Cam(string name, bool isDefault)
            {
                var go = Obj(name, false);
                go.AddComponent<Camera>();
                StandIn.SetField(go.AddComponent<ABCameraBehaviour>(), "defaultCamera", isDefault);
                go.SetActive(true);
                return go.GetComponent<ABCameraBehaviour>();
            }
            // B is created before A, yet A, the default, starts live and the cycle asserted is A,
            // B, C and back to A, with exactly one camera enabled at each point.
            var b = Cam("B", false);
            var a = Cam("A", true);
            var c = Cam("C", false);
            bool[] Live() => new[] { a, b, c }.Select(x => x.GetComponent<Camera>().enabled).ToArray();
            Assert.Same(a, ABCameraBehaviour.LiveCamera);
            Assert.Equal(new[] { true, false, false }, Live());
            ABCameraBehaviour.ActivateNextCamera();
            Assert.Same(b, ABCameraBehaviour.LiveCamera);
            Assert.Equal(new[] { false, true, false }, Live());
            ABCameraBehaviour.ActivateNextCamera();
            Assert.Equal(new[] { false, false, true }, Live());
            ABCameraBehaviour.ActivateNextCamera();
            Assert.Same(a, ABCameraBehaviour.LiveCamera);
            Assert.Equal(new[] { true, false, false }, Live());
        }

        [Fact]
        public void UICameraFitsTheGameCanvasWhenItEntersLetterboxesAndTakesScreenshots()
        {
            // 1024x768 is 4:3. The asserted rect (0, 0.125, 1, 0.75) is a 1024x576 band, which is
            // 16:9, with 96-pixel bars above and below.
            Screen.SetResolution(1024, 768, false);
            var canvas = Ui<Canvas>("GameUI");
            canvas.gameObject.AddComponent<GameUIBridgeBehaviour>().planeDistance = 50f;
            // The canvas starts in overlay mode. When the UI camera wakes, the canvas switches to
            // camera mode with that camera as worldCamera and takes the bridge's plane distance of
            // 50.
            Assert.Equal(RenderMode.ScreenSpaceOverlay, canvas.renderMode);

            var cam = Obj("UICamera", false);
            var camera = cam.AddComponent<Camera>();
            cam.AddComponent<PostEffectsBase>();
            var aspect = cam.AddComponent<CameraAspectForcer>();
            var ui = cam.AddComponent<UICameraBehaviour>();
            cam.SetActive(true);
            Assert.Same(ui, UICameraBehaviour.Instance);
            Assert.Equal(RenderMode.ScreenSpaceCamera, canvas.renderMode);
            Assert.Same(camera, canvas.worldCamera);
            Assert.Equal(50f, canvas.planeDistance);

            StandIn.Step();
            Assert.Equal(new Rect(0, 0.125f, 1, 0.75f), camera.rect);
            var shot = new RenderTexture(1000, 1000, 0);
            // A screenshot into a square 1000x1000 texture leaves the letterbox rect in place and
            // the camera's target texture null, and PostEffectsBase is disabled afterwards.
            ui.ScreenShotInto(shot);
            Assert.Equal(new Rect(0, 0.125f, 1, 0.75f), camera.rect);
            Assert.Null(camera.targetTexture);
            Assert.False(cam.GetComponent<PostEffectsBase>().enabled);

            var second = Obj("UICamera2", false);
            second.AddComponent<Camera>();
            second.AddComponent<UICameraBehaviour>();
            // A second UICameraBehaviour is gone after one step and Instance stays the first one,
            // so only one live instance is kept.
            second.SetActive(true);
            StandIn.Step();
            Assert.Same(ui, UICameraBehaviour.Instance);
            Assert.Null(second.GetComponent<UICameraBehaviour>());
        }

        [Fact]
        public void AGameSceneOpenedDirectlyLoadsGlobalUIUnderItAndRuns()
        {
            // Opening the maze directly, with an EnsureUI object in it, loads GlobalUI as a second
            // scene under it, and the state machine reaches the maze as a game state.
            RegisterGameScene("Maze", SceneType.Game, () => new GameObject("EnsureUI").AddComponent<NorlaNiaEnsureUIBehaviour>());
            GlobalUIScene.Register();
            StandIn.LoadSceneNow("Maze");
            Assert.True(StandIn.RunUntil(() => Machine && InScene("Maze"), 10f));
            Assert.True(SceneManager.GetSceneByName(GlobalUIScene.Name).isLoaded);
            Assert.Equal(2, SceneManager.sceneCount);
        }

        [Fact]
        public void HoverSelectsAndTheSelectionEnablesItsHighlights()
        {
            // On an 800x600 screen the overlay canvas is centred at (400, 300). Play therefore
            // covers x 150 to 250 and Quit covers 550 to 650, both around y = 300.
            Screen.SetResolution(800, 600, false);
            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            var canvas = Ui<Canvas>("Canvas");
            canvas.gameObject.AddComponent<GraphicRaycaster>();
            Button MakeButton(string name, float x, bool deselect)
            {
                var b = Ui<Button>(name);
                b.transform.SetParent(canvas.transform, false);
                var rt = (RectTransform)b.transform;
                rt.sizeDelta = new Vector2(100, 100);
                rt.anchoredPosition = new Vector2(x, 0);
                b.gameObject.AddComponent<Image>();
                b.gameObject.AddComponent<ZalnoFen.UI.SelectOnHover>().alsoDeselect = deselect;
                return b;
            }
            // Play keeps its selection when the pointer leaves it (alsoDeselect false), while Quit
            // drops its selection on leaving (alsoDeselect true).
            Button play = MakeButton("Play", -200, false), quit = MakeButton("Quit", 200, true);
            var glow = Ui<Image>("PlayGlow");
            var arrow = Ui<Image>("Arrow");
            Make<ZalnoFen.UI.EnableIfSelected>("Glow", "selectable", play, "behaviour", glow);
            Make<ZalnoFen.UI.EnableIfAnySelected>("Any", "selectables", new Selectable[] { play, quit }, "behaviour", arrow);

            // Trace: hovering Play at x 200 turns on its glow and the any-selected arrow. The gap
            // at 400 keeps Play selected. Quit at 600 turns the glow off and leaves the arrow on.
            // Leaving Quit for 400 deselects it, so both are off. Each move gets two steps, one
            // for the event system and one for the highlights.
            StandIn.MouseMove(new Vector3(200, 300));
            StandIn.Step();
            StandIn.Step();
            Assert.True(glow.enabled && arrow.enabled);
            StandIn.MouseMove(new Vector3(400, 300));
            StandIn.Step();
            StandIn.Step();
            Assert.True(glow.enabled);
            StandIn.MouseMove(new Vector3(600, 300));
            StandIn.Step();
            StandIn.Step();
            Assert.False(glow.enabled);
            Assert.True(arrow.enabled);
            StandIn.MouseMove(new Vector3(400, 300));
            StandIn.Step();
            StandIn.Step();
            Assert.False(glow.enabled || arrow.enabled);
        }

        [Fact]
        public void ExplicitLayoutGroupsLayChildrenInARowOrAColumn()
        {
            RectTransform Group<T>(string name) where T : HorizontalOrVerticalLayoutGroup
            {
                var g = Ui<T>(name);
                g.spacing = 10;
                // Children control their own size at their preferred 50 by 20 without expanding,
                // and each group is rebuilt at once so positions can be read without stepping.
                g.childControlWidth = g.childControlHeight = true;
                g.childForceExpandWidth = g.childForceExpandHeight = false;
                var rt = (RectTransform)g.transform;
                rt.sizeDelta = new Vector2(300, 300);
                for (int i = 0; i < 3; i++)
                {
                    var e = Ui<LayoutElement>("Item" + i);
                    e.preferredWidth = 50;
                    e.preferredHeight = 20;
                    e.transform.SetParent(rt, false);
                }
                LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
                return rt;
            }
            var row = Group<ZalnoFen.UI.ExplicitHorizontalLayoutGroup>("Row");
            var column = Group<ZalnoFen.UI.ExplicitVerticalLayoutGroup>("Column");
            Vector2 At(RectTransform g, int i) => ((RectTransform)g.GetChild(i)).anchoredPosition;
            // Row: items 50 wide with spacing 10 sit at 0–50, 60–110 and 120–170, so the third
            // centre is x = 145, and y = -10 is half the 20 height. Column: 0–20, 30–50 and 60–80
            // give -70 and x = 25. Preferred sizes are 3×50+2×10 = 170 and 3×20+2×10 = 80.
            Assert.Equal(new Vector2(145, -10), At(row, 2));
            Assert.Equal(new Vector2(25, -70), At(column, 2));
            Assert.Equal(new Vector2(50, 20), ((RectTransform)row.GetChild(1)).sizeDelta);
            Assert.Equal(170f, row.GetComponent<LayoutGroup>().preferredWidth);
            Assert.Equal(80f, column.GetComponent<LayoutGroup>().preferredHeight);
        }

        [Fact]
        public void ImageEnvelopTakesTheSpritesProportionsNotItsSheets()
        {
            var image = Ui<Image>("Portrait");
            // The sprite is 50x100 cut from a 400x100 texture. The fitter's ratio of 0.5 comes
            // from the sprite's rect; the texture would give 4.
            image.sprite = Sprite.Create(new Texture2D(400, 100), new Rect(0, 0, 50, 100), new Vector2(0.5f, 0.5f));
            var fitter = image.gameObject.AddComponent<AspectRatioFitter>();
            image.gameObject.AddComponent<ZalnoFen.UI.ImageAspectEnvelop>();
            StandIn.Step();
            Assert.Equal(AspectRatioFitter.AspectMode.EnvelopeParent, fitter.aspectMode);
            Assert.Equal(0.5f, fitter.aspectRatio);
        }

        [Fact]
        public void AnimatorStateBehavioursWriteParametersAndResumeAtTheStoredTime()
        {
            var c = new AnimatorController();
            var idle = c.AddState("Idle", 1f, true);
            foreach (var p in new[] { "t", "left", "speed" }) c.AddParameter(p, AnimatorControllerParameterType.Float);
            foreach (var p in new[] { "Go", "Stop", "Resume" }) c.AddParameter(p, AnimatorControllerParameterType.Trigger);
            c.AddParameter("showHand", AnimatorControllerParameterType.Bool);
            var loop = c.AddState("Loop", 2f, true);
            var resume = c.AddState("Resumed", 2f, true);
            idle.AddTransition(loop).AddCondition(AnimatorConditionMode.If, 0, "Go");
            loop.AddTransition(idle).AddCondition(AnimatorConditionMode.If, 0, "Stop");
            idle.AddTransition(resume).AddCondition(AnimatorConditionMode.If, 0, "Resume");
            T B<T>(AnimatorState st) where T : StateMachineBehaviour { var b = ScriptableObject.CreateInstance<T>(); st.behaviours.Add(b); return b; }
            // Loop writes its normalized time to t and sets a bool. Idle writes speed = 0.5 on
            // entry. Resumed starts from t and writes 1 minus its normalized time to left.
            B<NormalizedTimeWriter>(loop).floatParamName = "t";
            B<BoolWriter>(loop).value = true;
            var speed = B<SetFloatParamOnEnter>(idle);
            speed.floatParamName = "speed";
            speed.floatParamValue = 0.5f;
            B<NormalizedTimeSetter>(resume).floatParamName = "t";
            B<OneMinusNormalizedTimeWriter>(resume).floatParamName = "left";
            var animator = new GameObject("Anim").AddComponent<Animator>();
            animator.runtimeAnimatorController = c;

            animator.SetTrigger("Go");
            // 2.5 s into the 2-second Loop is 1.25 loops. The asserted t of 0.25, within 0.05, is
            // the fractional part, and showHand is true while Loop runs.
            StandIn.RunFor(2.5f);
            Assert.True(animator.GetBool("showHand"));
            Assert.Equal(0.25f, animator.GetFloat("t"), 1);
            animator.SetTrigger("Stop");
            StandIn.Step();
            // Stop returns to Idle, whose entry behaviour has written speed = 0.5 by the next
            // step.
            Assert.Equal(0.5f, animator.GetFloat("speed"));
            float stored = animator.GetFloat("t");
            // Resume enters Resumed at the stored t, and one step later left holds 1 - stored
            // within 0.02.
            animator.SetTrigger("Resume");
            StandIn.Step();
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Resumed"));
            Assert.Equal(stored, animator.GetCurrentAnimatorStateInfo(0).normalizedTime, 1);
            StandIn.Step();
            Assert.Equal(1 - stored, animator.GetFloat("left"), 0.02f);
        }

        [Fact]
        public void SceneSetupTurnsOnEnsuredObjectsSwapsEventSystemsAndTogglesChildren()
        {
            GameObject hud = Obj("HUD", false), native = Obj("NativeEventSystem"), inControl = Obj("InControlEventSystem", false);
            // The null entry in ensureThese is passed over, and the HUD is switched on during
            // Make.
            Make<EnsureActiveBehaviour>("Ensure", "ensureThese", new[] { hud, null });
            Make<SelectableEventSystemBehaviour>("EventSystems", "nativeEventSystem", native, "inControlEventSystem", inControl);
            Assert.True(hud.activeSelf && inControl.activeSelf);
            StandIn.Step();
            // The InControl event system is turned on at once, and the native one is destroyed by
            // the next step. Comparing with null uses Unity's destroyed-object equality.
            Assert.True(native == null);

            var parent = Make<ChildDeactivator>("Parent");
            var child = Obj("Child");
            child.transform.SetParent(parent.transform, false);
            Obj("Grandchild").transform.SetParent(child.transform, false);
            // DoDeactivate turns off only the direct child. The grandchild keeps its own
            // activeSelf and is active in the hierarchy again after DoActivate.
            parent.DoDeactivate();
            Assert.False(child.activeSelf);
            Assert.True(child.transform.GetChild(0).gameObject.activeSelf);
            parent.DoActivate();
            Assert.True(child.activeInHierarchy);
        }

        [Fact]
        public void GlobalButtonsFadeAndBlockInputAndTheBuildLabelReadsItsAsset()
        {
            var buttons = Ui<GlobalButtons>("GlobalButtons");
            // The CanvasGroup is read from the GlobalButtons object itself, and
            // GlobalButtons.Instance is the object just built.
            var group = buttons.GetComponent<CanvasGroup>();
            GlobalButtons.Instance.Hide();
            // Hide keeps the group interactable while fading, seen at 0.25 s with alpha below 1.
            // By 0.6 s it is transparent and blocks neither input nor raycasts.
            StandIn.RunFor(0.25f);
            Assert.True(group.interactable && group.alpha < 1);
            StandIn.RunFor(0.35f);
            Assert.False(group.interactable || group.blocksRaycasts);
            Assert.Equal(0f, group.alpha, 3);
            // Show gives input back within two steps, before the fade finishes, and alpha reaches
            // 1 by 0.6 s.
            GlobalButtons.Instance.Show();
            StandIn.Step();
            StandIn.Step();
            Assert.True(group.interactable && group.blocksRaycasts);
            StandIn.RunFor(0.6f);
            Assert.Equal(1f, group.alpha, 3);

            // The asset text " 1.0.42\n" is trimmed of its surrounding whitespace and shown with
            // the prefix "Build ".
            var label = Make<BuildNumberBehaviour>("Build", "textAsset", new TextAsset(" 1.0.42\n"));
            Assert.Equal("Build 1.0.42", label.GetComponent<Text>().text);
        }

        [Fact]
        public void SpeakingCharacterTalksWhileItsWordsAreWritten()
        {
            var c = Controller("Idle");
            c.AddParameter("Talking", AnimatorControllerParameterType.Bool);
            var animator = new GameObject("Face").AddComponent<Animator>();
            animator.runtimeAnimatorController = c;
            var maria = Make<NorlaNiaCharacter>("Maria", "animator", animator);
            var other = Make<NorlaNiaCharacter>("Clancy");
            var dialog = Make<Fungus.SayDialog>("SayDialog", "storyText", Ui<Text>("Story"));
            // SetCharacter makes Maria the speaker, so only her Talking flag and animator bool
            // follow the writing; Clancy stays silent.
            dialog.SetCharacter(maria);
            bool done = false;
            dialog.Say("Hello there, how are you doing today", true, true, false, false, false, null, () => done = true);
            StandIn.Step();
            StandIn.Step();
            Assert.True(maria.Talking && animator.GetBool("Talking"));
            Assert.False(other.Talking);
            // Talking ends within 10 s while the Say completion callback has still not run.
            Assert.True(StandIn.RunUntil(() => !animator.GetBool("Talking"), 10f));
            Assert.False(done);
        }

        [Fact]
        public void VelocityClamperCapsSpeedAndTiltsAndTheFollowerCatchesUp()
        {
            var ball = Make<VelocityClamper2D>("Ball", "maxVelocity", 10f);
            var body = ball.GetComponent<Rigidbody2D>();
            body.gravityScale = 0;
            // Starting at 20 units/s upward with no gravity, the speed is 10 after 0.1 s, and the
            // object's z rotation reads 45 degrees.
            body.velocity = new Vector2(0, 20);
            StandIn.RunFor(0.1f);
            Assert.Equal(10f, body.velocity.magnitude, 3);
            Assert.Equal(45f, ball.transform.localEulerAngles.z, 3);

            var target = Obj("Target");
            target.transform.position = new Vector3(3, 4, 0);
            // The follower starts at the origin at z = -10 and ends within 0.01 of (3, 4, -10)
            // after 2 s. It covers the 5-unit gap and keeps its z.
            var cam = Make<OrthoSmoothFollow>("Camera", "target", target.transform);
            cam.transform.position = new Vector3(0, 0, -10);
            StandIn.RunFor(2f);
            Assert.True(Vector3.Distance(new Vector3(3, 4, -10), cam.transform.position) < 0.01f);
        }
        [Fact]
        public void ColourTransitionShowsTheImageAlongTheInGradientAndHidesItAfterTheOutOne()
        {
            Gradient Fade(float from, float to)
            {
                var g = new Gradient();
                g.SetKeys(new[] { new GradientColorKey(Color.red, 0), new GradientColorKey(Color.red, 1) },
                    new[] { new GradientAlphaKey(from, 0), new GradientAlphaKey(to, 1) });
                return g;
            }
            var t = Make<ZalnoFen.UI.ColorTransitionBehaviour>("Highlight", "transitionIn", Fade(0, 1), "transitionOut", Fade(1, 0));
            var image = t.GetComponent<Image>();
            // The image starts disabled before any transition has run.
            Assert.False(image.enabled);
            bool isIn = false;
            // A second RunIn while the first is running returns null. After 0.6 s the half-second
            // transition has finished: the callback has run, IsIn is set, and the image is opaque
            // red.
            t.RunIn(0.5f, () => isIn = true);
            Assert.Null(t.RunIn());
            StandIn.RunFor(0.6f);
            Assert.True(isIn && t.IsIn && image.enabled);
            Assert.Equal(new Color(1, 0, 0, 1), image.color);
            // RunOut leaves the image enabled and partly transparent at 0.2 s. By 0.4 s the image
            // is disabled and both IsIn and RunningOutTransition are cleared.
            t.RunOut();
            StandIn.RunFor(0.2f);
            Assert.True(image.enabled && image.color.a < 1);
            StandIn.RunFor(0.2f);
            Assert.False(image.enabled || t.IsIn || t.RunningOutTransition);
        }
    }
}
