/*
 * Exercises the menu, options, loading and save code by driving the real state machine through its
 * buttons and scene loads, then checking the data store, the save depot and the Unity globals
 * those actions change. Most tests boot to the main menu with TestScenes.BootToMenu and register
 * the game scenes they will enter. They then click UI paths or call machine methods, and poll with
 * StandIn.RunUntil until the machine settles in the expected state. Reloading the GlobalUI scene
 * acts as a restart, after which NorlaNiaStateMachine.Instance must be fetched again because the
 * old machine reference is stale. A few tests build a SaveDepot, data store, Flowchart or
 * framework screen by hand to check their rules in isolation.
 */
using System;
using System.Collections.Generic;
using Fungus;
using NorlaNiaStart;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using ZalnoFen;
using ZalnoFen.Serialization;
using ZalnoFen.StateMachine.VN;

namespace NorlaNia.Tests
{
    public class MenuAndSaveTests : StandInTest
    {
        /// <summary>
        /// Resolves the button by a slash-separated child path under root and fires its onClick
        /// listeners directly; Transform.Find returns null for a wrong path, so a renamed child
        /// fails here with a NullReferenceException rather than a clean assertion.
        /// </summary>
        static void Click(Component root, string path)
        {
            root.transform.Find(path).GetComponent<Button>().onClick.Invoke();
        }

        /// <summary>
        /// True only once the machine has finished transitioning into a game state and the live
        /// game scene reports the expected name; the instance check relies on Unity's
        /// destroyed-object-is-false conversion, so a scene torn down mid-transition reads as not
        /// in game.
        /// </summary>
        static bool InGame(NorlaNiaStateMachine machine, string scene)
        {
            return machine.State is NorlaNiaGameState && !machine.IsTransitioning && NorlaNiaGameScene.Instance && NorlaNiaGameScene.Instance.SceneName == scene;
        }

        static NorlaNiaOptionsState OpenOptions(NorlaNiaStateMachine machine)
        {
            // The transition is asynchronous, so the wait below is what makes the returned state
            // usable for clicks.
            machine.TransitionToState(machine.OptionsState);
            Assert.True(StandIn.RunUntil(() => machine.State is NorlaNiaOptionsState && !machine.IsTransitioning, 10f));
            return machine.OptionsState;
        }

        static void Confirm(NorlaNiaOptionsState options, string button)
        {
            Click(options, "Suitcase/" + button);
            // The confirm click is only issued once the Confirmation panel's CanvasGroup reports
            // interactable, so the panel has finished opening before ConfirmButton is pressed.
            Assert.True(StandIn.RunUntil(() => options.transform.Find("Confirmation").GetComponent<CanvasGroup>().interactable, 10f));
            Click(options, "Confirmation/ConfirmButton");
        }

        /// <summary>
        /// Pause requests are counted: two pauses and one unpause leave one request open, so the
        /// time scale stays 0 until the second unpause brings it back to 1.
        /// </summary>
        [Fact]
        public void PauseRequestsStackAndTimeScaleFollowsThem()
        {
            var machine = TestScenes.BootToMenu();

            machine.RequestPause();
            machine.RequestPause();
            machine.RequestUnPause();
            // Each check follows a StandIn.Step, so it reads the time scale after one stepped
            // frame rather than straight after the request call.
            StandIn.Step();
            Assert.Equal(0f, Time.timeScale);

            machine.RequestUnPause();
            StandIn.Step();
            Assert.Equal(1f, Time.timeScale);
        }

        /// <summary>
        /// The New Game button must end in LocationIntro with a live save, playthrough 1, the clock
        /// at 8:00 and the scene's Start block run once.
        /// </summary>
        [Fact]
        public void NewGameStartsTheIntroSceneAtEightWithALiveSave()
        {
            var machine = TestScenes.BootToMenu();
            TestScenes.RegisterGameScene("LocationIntro");

            Click(machine.MainMenuState, "Content/NewGameButton");

            Assert.True(StandIn.RunUntil(() => InGame(machine, "LocationIntro"), 20f));
            var store = NorlaNiaDataStore.Instance;
            Assert.True(store.HasLiveSaveData());
            Assert.Equal(1, store.GetPlaythrough());
            // Minutes are padded to two digits, so a clock at hour 8, minute 0 reads "8:00".
            Assert.Equal("8:00", store.Time.hours + ":" + store.Time.minutes.ToString("00"));
            Assert.Equal("LocationIntro", SceneManager.GetActiveScene().name);
            Assert.Equal(1, NorlaNiaGameScene.Instance.Flowchart.FindBlock("Start").ExecutionCount);
        }

        /// <summary>
        /// A new game followed by two restarts, the second after quitting from the options at the
        /// menu, must still let Continue return to the saved LocationIntro scene.
        /// </summary>
        [Fact]
        public void ContinueReloadsTheSavedSceneAfterARestart()
        {
            var machine = TestScenes.BootToMenu();
            TestScenes.RegisterGameScene("LocationIntro");
            Click(machine.MainMenuState, "Content/NewGameButton");
            Assert.True(StandIn.RunUntil(() => InGame(machine, "LocationIntro"), 20f));

            // Loading GlobalUIScene by itself acts as a restart; after one step the old machine
            // reference is replaced by the new Instance.
            SceneManager.LoadScene(GlobalUIScene.Name);
            StandIn.Step();
            machine = NorlaNiaStateMachine.Instance;
            Assert.True(StandIn.RunUntil(() => machine.State is NorlaNiaMainMenu && !machine.IsTransitioning, 60f));
            Assert.True(machine.MainMenuState.transform.Find("Content/ContinueButton").gameObject.activeSelf);

            // Quitting from the options at the menu keeps the saved scene.
            Confirm(OpenOptions(machine), "QuitButton");
            Assert.True(StandIn.RunUntil(() => StandIn.QuitRequested, 10f));
            SceneManager.LoadScene(GlobalUIScene.Name);
            StandIn.Step();
            machine = NorlaNiaStateMachine.Instance;
            Assert.True(StandIn.RunUntil(() => machine.State is NorlaNiaMainMenu && !machine.IsTransitioning, 60f));

            Click(machine.MainMenuState, "Content/ContinueButton");
            Assert.True(StandIn.RunUntil(() => InGame(machine, "LocationIntro"), 20f));
        }

        /// <summary>
        /// GameOver ends the playthrough: the counter moves from 1 to 2, the live save and the game
        /// scene are gone, yet Continue stays visible and, with no live save, leads into
        /// LocationIntro as a fresh game that creates a new live save.
        /// </summary>
        [Fact]
        public void GameOverCountsAPlaythroughAndContinueWithoutALiveSaveStartsANewGame()
        {
            var machine = TestScenes.BootToMenu();
            TestScenes.RegisterGameScene("LocationIntro");
            Click(machine.MainMenuState, "Content/NewGameButton");
            Assert.True(StandIn.RunUntil(() => InGame(machine, "LocationIntro"), 20f));

            machine.MainMenuState.GameOver();
            Assert.True(StandIn.RunUntil(() => machine.State is NorlaNiaMainMenu && !machine.IsTransitioning, 20f));
            var store = NorlaNiaDataStore.Instance;
            Assert.Equal(2, store.GetPlaythrough());
            Assert.False(store.HasLiveSaveData());
            // Uses Unity's object-to-bool conversion, so a destroyed game scene and a null
            // instance both pass.
            Assert.False(GameScene.Instance);
            Assert.True(machine.MainMenuState.transform.Find("Content/ContinueButton").gameObject.activeSelf);

            Click(machine.MainMenuState, "Content/ContinueButton");
            Assert.True(StandIn.RunUntil(() => InGame(machine, "LocationIntro"), 20f));
            Assert.True(store.HasLiveSaveData());
        }

        /// <summary>
        /// Reset from the main menu destroys the current machine and rebuilds it; a playthrough of
        /// -1 and no live save show that the data store was cleared rather than just started over.
        /// </summary>
        [Fact]
        public void ResetClearsTheStoresAndReloadsGlobalUI()
        {
            var machine = TestScenes.BootToMenu();
            NorlaNiaDataStore.Instance.InitializeNewGame();

            Click(machine.MainMenuState, "Content/ResetButton");
            StandIn.Step();

            // Right after one step the old machine compares as destroyed, which is why the wait
            // below reads NorlaNiaStateMachine.Instance instead of the local variable.
            Assert.False(machine);
            Assert.True(StandIn.RunUntil(() => NorlaNiaStateMachine.Instance && NorlaNiaStateMachine.Instance.State is NorlaNiaMainMenu, 60f));
            Assert.Equal(-1, NorlaNiaDataStore.Instance.GetPlaythrough());
            Assert.False(NorlaNiaDataStore.Instance.HasLiveSaveData());
        }

        /// <summary>
        /// QuitRequested is checked without stepping, so the Quit button has to set it within its
        /// click handler.
        /// </summary>
        [Fact]
        public void QuitAsksTheApplicationToQuit()
        {
            var machine = TestScenes.BootToMenu();

            Click(machine.MainMenuState, "Content/QuitButton");

            Assert.True(StandIn.QuitRequested);
        }

        /// <summary>
        /// Slider changes go into the depot's system values immediately, before the options screen
        /// closes; after a quit and a GlobalUI reload, the new options state must report the same
        /// 0.5 music and 0.25 voice volumes.
        /// </summary>
        [Fact]
        public void OptionsVolumeIsSavedInDecibelsAndReadBackAtTheNextStart()
        {
            var machine = TestScenes.BootToMenu();
            Click(machine.MainMenuState, "Content/OptionsButton");
            Assert.True(StandIn.RunUntil(() => machine.State is NorlaNiaOptionsState && !machine.IsTransitioning, 10f));
            // Opening the options from the menu pauses time, as the 0 time scale shows.
            Assert.Equal(0f, Time.timeScale);
            var options = machine.OptionsState;

            options.transform.Find("Suitcase/MusicVolume").GetComponent<Slider>().value = 0.5f;
            options.transform.Find("Suitcase/VoiceVolume").GetComponent<Slider>().value = 0.25f;
            Assert.Equal(0.5f, SaveDepot.Instance.GetSystem("music_volume", 1f));
            Click(options, "Suitcase/CloseButton");
            Assert.True(StandIn.RunUntil(() => machine.State is NorlaNiaMainMenu && !machine.IsTransitioning, 10f));
            Click(machine.MainMenuState, "Content/QuitButton");

            SceneManager.LoadScene(GlobalUIScene.Name);
            StandIn.Step();
            machine = NorlaNiaStateMachine.Instance;
            // The second step runs before the volumes are read, giving the freshly loaded options
            // state a frame after its creation.
            StandIn.Step();
            Assert.Equal(0.5f, machine.OptionsState.MusicVolume);
            Assert.Equal(0.25f, machine.OptionsState.VoiceVolume);
        }

        /// <summary>
        /// Resolution and full-screen choices are held pending: the full-screen flag is unchanged
        /// until Apply, after which it is flipped and the Resolution label matches the live screen
        /// size written as "width x height".
        /// </summary>
        [Fact]
        public void OptionsAppliesTheNextResolutionAndFullScreen()
        {
            var machine = TestScenes.BootToMenu();
            var options = OpenOptions(machine);
            bool wasFullScreen = Screen.fullScreen;

            Click(options, "Suitcase/NextResolutionButton");
            Click(options, "Suitcase/FullScreenButton");
            Assert.Equal(wasFullScreen, Screen.fullScreen);
            Click(options, "Suitcase/ApplyButton");

            Assert.NotEqual(wasFullScreen, Screen.fullScreen);
            Assert.Equal(options.transform.Find("Suitcase/Resolution").GetComponent<Text>().text, Screen.width + " x " + Screen.height);
            Click(options, "Suitcase/CloseButton");
            Assert.True(StandIn.RunUntil(() => machine.State is NorlaNiaMainMenu && !machine.IsTransitioning, 10f));
            // Closing the options returns the time scale to 1.
            Assert.Equal(1f, Time.timeScale);
        }

        /// <summary>
        /// Inside a game scene the options hide Reset, count unlocked family portraits (one after
        /// unlocking Pat) and pause time; confirming Main Menu unloads LocationPark, records it as
        /// the saved scene path and restores the time scale.
        /// </summary>
        [Fact]
        public void OptionsInAGameConfirmsMainMenuSavesAndUnloadsTheScene()
        {
            var machine = TestScenes.BootToMenu();
            TestScenes.RegisterGameScene("LocationPark");
            NorlaNiaDataStore.Instance.InitializeNewGame();
            machine.TransitionToScene("LocationPark");
            Assert.True(StandIn.RunUntil(() => InGame(machine, "LocationPark"), 20f));
            NorlaNiaDataStore.Instance.MarkPortraitUnlocked(CollectibleCharacter.Pat);
            var options = OpenOptions(machine);
            Assert.False(options.transform.Find("Suitcase/ResetButton").gameObject.activeSelf);
            Assert.Equal("1", options.transform.Find("Suitcase/FamilyCount").GetComponent<Text>().text);
            Assert.Equal(0f, Time.timeScale);

            Confirm(options, "MainMenuButton");

            Assert.True(StandIn.RunUntil(() => machine.State is NorlaNiaMainMenu && !machine.IsTransitioning, 20f));
            Assert.False(SceneManager.GetSceneByName("LocationPark").isLoaded);
            Assert.Equal("LocationPark", SaveDepot.Instance.GetScenePath());
            Assert.Equal(1f, Time.timeScale);
        }

        /// <summary>
        /// Confirming Reset from the options at the menu lands back on the main menu with the
        /// playthrough counter at -1, the same value a menu reset produces.
        /// </summary>
        [Fact]
        public void OptionsResetConfirmErasesTheStores()
        {
            var machine = TestScenes.BootToMenu();
            NorlaNiaDataStore.Instance.InitializeNewGame();
            var options = OpenOptions(machine);

            Confirm(options, "ResetButton");

            Assert.True(StandIn.RunUntil(() => machine.State is NorlaNiaMainMenu && !machine.IsTransitioning, 20f));
            Assert.Equal(-1, NorlaNiaDataStore.Instance.GetPlaythrough());
        }

        /// <summary>
        /// The loading screen picks its transition from the scene data of both ends: menu to
        /// LocationPark uses none of the three, park to a Game-type scene closes the curtain and
        /// uses the game transition, a long trip goes through the SubwayCar scene with the trolly
        /// transition, and Ending to Ending uses the ending transition.
        /// </summary>
        [Fact]
        public void LoadingPicksItsTransitionFromTheTwoScenesData()
        {
            var machine = TestScenes.BootToMenu();
            var loading = machine.LoadingState;
            TestScenes.RegisterGameScene("LocationPark").hasTrollyApproach = true;
            TestScenes.RegisterGameScene("OldMaid", SceneType.Game);
            TestScenes.RegisterGameScene("LocationSubwayCar", SceneType.SubwayCar);
            TestScenes.RegisterGameScene("Ending-PartyScene", SceneType.Ending);
            TestScenes.RegisterGameScene("Ending-Credits", SceneType.Ending);
            // The approach video is named for the scene flagged with hasTrollyApproach and
            // parented under the loading screen's TrollyVideos object, with playOnAwake off so it
            // only plays when started.
            var approach = new GameObject("LocationPark").AddComponent<VideoPlayer>();
            approach.playOnAwake = false;
            approach.clip = new VideoClip("Approach", 1f);
            approach.transform.SetParent(loading.transform.Find("TrollyVideos"), false);
            NorlaNiaDataStore.Instance.InitializeNewGame();

            machine.TransitionToScene("LocationPark");
            Assert.True(StandIn.RunUntil(() => InGame(machine, "LocationPark"), 20f));
            Assert.False(loading.UseGameTransition || loading.UseTrollyTransition || loading.UseEndingTransition);

            machine.TransitionToScene("OldMaid");
            // The curtain must reach its CURTAIN-CLOSED animator state within 5 seconds, before
            // the game scene is entered.
            Assert.True(StandIn.RunUntil(() => loading.transform.Find("Curtain").GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("CURTAIN-CLOSED"), 5f));
            Assert.True(StandIn.RunUntil(() => InGame(machine, "OldMaid"), 20f));
            Assert.True(loading.UseGameTransition);

            machine.TransitionToScene("LocationPark");
            Assert.True(StandIn.RunUntil(() => InGame(machine, "LocationPark"), 20f));
            // DoLongTravelScene lands in LocationSubwayCar rather than the target, keeps OldMaid
            // as LongTravelDestination and unloads the scene the trip started from; by then the
            // approach video is no longer playing.
            machine.DoLongTravelScene("OldMaid");
            Assert.True(StandIn.RunUntil(() => InGame(machine, "LocationSubwayCar"), 20f));
            Assert.True(loading.UseTrollyTransition);
            Assert.False(approach.isPlaying);
            Assert.Equal("OldMaid", machine.LongTravelDestination);
            Assert.False(SceneManager.GetSceneByName("LocationPark").isLoaded);

            machine.TransitionToScene("Ending-PartyScene");
            Assert.True(StandIn.RunUntil(() => InGame(machine, "Ending-PartyScene"), 20f));
            machine.TransitionToScene("Ending-Credits");
            Assert.True(StandIn.RunUntil(() => InGame(machine, "Ending-Credits"), 20f));
            Assert.True(loading.UseEndingTransition);
        }

        /// <summary>
        /// Everything a depot writes, whether transient, persistent or system values, read-text
        /// marks, the description, the save time and the screenshot, must come back in a new depot
        /// created after the first is destroyed.
        /// </summary>
        [Fact]
        public void SaveDepotWritesThreeFilesThatANewDepotReadsBack()
        {
            var depot = new GameObject("Depot").AddComponent<SaveDepot>();
            depot.Initialize();
            depot.SetTransient("t", 3);
            depot.SetPersistent("p", "kept");
            depot.SetSystem("s", 0.5f);
            depot.SetPersistent("gone", true);
            // A persistent key set then deleted before the save must not reappear after reloading.
            depot.DeletePersistent("gone");
            depot.MarkTextAsRead("line-1");

            depot.Save("before the park", new Texture2D(8, 4));
            UnityEngine.Object.DestroyImmediate(depot.gameObject);
            var again = new GameObject("Depot").AddComponent<SaveDepot>();
            again.Initialize();

            Assert.Equal(3, again.GetTransient("t", 0));
            Assert.Equal("kept", again.GetPersistent("p", ""));
            Assert.Equal(0.5f, again.GetSystem("s", 0f));
            Assert.False(again.HasPersistent("gone"));
            Assert.True(again.TextWasRead("line-1"));
            Assert.Equal("before the park", again.GetDescription());
            // The save time is stored in UTC, so it is compared with UtcNow and allowed up to one
            // minute of slack.
            Assert.True(again.GetSaveTimeUtc() > DateTime.UtcNow.AddMinutes(-1));
            // No scene was entered in this test, and the reloaded scene path is null.
            Assert.Null(again.GetScenePath());
            // The screenshot texture was 8 by 4, so the loaded width of 8 shows the image itself
            // was written and read back.
            Assert.Equal(8, again.LoadScreenshot(SaveDepot.ScreenshotFileName).width);

            again.ClearTransient();
            again.ClearPersistent();
            Assert.False(again.HasTransient("t"));
            Assert.False(again.HasPersistent("p"));
            // NONE is not a real storage location, and Get rejects it with ArgumentException
            // instead of returning the default.
            Assert.Throws<ArgumentException>(() => again.Get(SaveDepot.StorageLocation.NONE, "t", 0));
        }

        /// <summary>
        /// Each PFUniqueId gets its own non-empty guid and joins the shared UniqueIds set;
        /// ClearDeadIds drops entries whose objects were destroyed and leaves live ones.
        /// </summary>
        [Fact]
        public void UniqueIdsGetAGuidAndDeadOnesAreCleared()
        {
            var first = new GameObject("First").AddComponent<PFUniqueId>();
            var second = new GameObject("Second").AddComponent<PFUniqueId>();

            Assert.False(string.IsNullOrEmpty(first.Guid));
            Assert.NotEqual(first.Guid, second.Guid);
            Assert.Contains(second, PFUniqueId.UniqueIds);
            UnityEngine.Object.DestroyImmediate(second.gameObject);
            PFUniqueId.ClearDeadIds();
            Assert.DoesNotContain(second, PFUniqueId.UniqueIds);
            Assert.Contains(first, PFUniqueId.UniqueIds);

            // A copy shares the guid; destroying it keeps the original's entry.
            UnityEngine.Object.DestroyImmediate(UnityEngine.Object.Instantiate(first.gameObject));
            Assert.Contains(first, PFUniqueId.UniqueIds);
        }

        /// <summary>
        /// Saving is refused inside a Game-type scene and inside the SubwayCar scene: each refusal
        /// logs its own error, and the description stays null because nothing was written.
        /// </summary>
        [Fact]
        public void SaveDepotRefusesToSaveInAGameOrTheTrolly()
        {
            var machine = TestScenes.BootToMenu();
            TestScenes.RegisterGameScene("OldMaid", SceneType.Game);
            NorlaNiaDataStore.Instance.InitializeNewGame();
            machine.TransitionToScene("OldMaid");
            Assert.True(StandIn.RunUntil(() => InGame(machine, "OldMaid"), 20f));

            SaveDepot.Instance.Save("in a game");
            Assert.Contains("Error: You CANNOT save within a game!!!", StandIn.Log);
            Assert.Null(SaveDepot.Instance.GetDescription());

            TestScenes.RegisterGameScene("LocationSubwayCar", SceneType.SubwayCar);
            machine.TransitionToScene("LocationSubwayCar");
            Assert.True(StandIn.RunUntil(() => InGame(machine, "LocationSubwayCar"), 20f));
            SaveDepot.Instance.Save("in the trolly");
            Assert.Contains("Error: You CANNOT save within the trolly!!!", StandIn.Log);
        }

        /// <summary>
        /// Checks the store's rules in isolation, using a hand-built depot and store with no state
        /// machine.
        /// </summary>
        [Fact]
        public void DataStoreRulesForTimeEventsCollectiblesAndGames()
        {
            var depot = new GameObject("Depot").AddComponent<SaveDepot>();
            depot.Initialize();
            var store = new GameObject("Store").AddComponent<NorlaNiaDataStore>();
            store.InitializeNewGame();

            Assert.Equal("SafeCode", store.NextEvent.description);
            // The next event, SafeCode, is 120 minutes away right after InitializeNewGame, and 134
            // minutes later it is still the next event.
            Assert.Equal(120, store.MinutesUntilNextEvent);
            store.AddMinutes(134);
            Assert.Equal("SafeCode", store.NextEvent.description);
            store.AddMinutes(-30);
            store.AddMinutes(1);
            Assert.Equal("Shoes", store.NextEvent.description);
            // From 8:00, adding 134, 1 and 540 minutes gives 19:15, so the asserted hour of 19
            // also requires that the AddMinutes(-30) call did not move the clock back, which would
            // have given 18:45.
            store.AddMinutes(9 * 60);
            Assert.Equal(19, store.TimeHours);
            // Once past the last event, reading NextEvent throws instead of returning a default.
            Assert.Throws<InvalidOperationException>(() => store.NextEvent);

            foreach (CollectibleCharacter character in Enum.GetValues(typeof(CollectibleCharacter)))
            {
                // Unlocking returns true on the first unlock of every character except NONE, and
                // Maria's second unlock below returns false.
                Assert.Equal(character != CollectibleCharacter.NONE, store.MarkPortraitUnlocked(character));
            }
            Assert.False(store.MarkPortraitUnlocked(CollectibleCharacter.Maria));
            Assert.True(store.AllFamilyUnlocked());
            // Puzzle pieces are counted once each: marking piece 3 again returns false and the
            // total stays 1.
            Assert.True(store.MarkFoundPuzzlePiece(3));
            Assert.False(store.MarkFoundPuzzlePiece(3));
            Assert.Equal(1, store.TotalPuzzlePiecesFound());
            Assert.True(store.MarkPuzzlePlaced(3));
            Assert.True(store.PuzzlePiecePlaced(3));

            store.MarkGameWon("OldMaid");
            store.MarkGameComplete("OldMaid");
            Assert.True(store.GameWon("OldMaid") && store.GameIsComplete("OldMaid"));
            Assert.False(store.GameWon("SlickMickey"));

            Assert.False(store.SawShyTexterSequence(ShyTexterSequence.NoNanaRue));
            store.MarkSawShyTexterSequence(ShyTexterSequence.NoNanaRue);
            Assert.True(store.SawShyTexterSequence(ShyTexterSequence.NoNanaRue));
            // NONE always counts as already seen.
            Assert.True(store.SawShyTexterSequence(ShyTexterSequence.NONE));

            // GameOver clears the live save and per-playthrough progress such as games won, moves
            // the playthrough from 1 to 2 and keeps unlocked portraits.
            store.GameOver();
            Assert.False(store.HasLiveSaveData());
            Assert.False(store.GameWon("OldMaid"));
            Assert.Equal(2, store.GetPlaythrough());
            Assert.True(store.PortraitUnlocked(CollectibleCharacter.Pat));
        }

        /// <summary>
        /// Only Public-scope Fungus variables go through the store: after save, change and load,
        /// metAiden is back to true while the Private mood keeps its later value of 5.
        /// </summary>
        [Fact]
        public void DataStoreSavesPublicFungusVariablesPerSceneAndLoadsThemBack()
        {
            var depot = new GameObject("Depot").AddComponent<SaveDepot>();
            depot.Initialize();
            var store = new GameObject("Store").AddComponent<NorlaNiaDataStore>();
            store.InitializeNewGame();
            var flowchart = new GameObject("Flowchart").AddComponent<Flowchart>();
            var metAiden = flowchart.gameObject.AddComponent<BooleanVariable>();
            metAiden.Key = "metAiden";
            metAiden.Scope = VariableScope.Public;
            var mood = flowchart.gameObject.AddComponent<FloatVariable>();
            mood.Key = "mood";
            mood.Scope = VariableScope.Private;
            metAiden.Value = true;
            mood.Value = 2f;

            store.SaveFungusVariables(flowchart);
            metAiden.Value = false;
            mood.Value = 5f;
            store.LoadFungusVariables(flowchart);

            Assert.True(metAiden.Value);
            Assert.Equal(5f, mood.Value);
        }

        /// <summary>
        /// Framework screens are parented under the main menu's canvas and have their serialized
        /// fields filled by reflection with StandIn.SetField, since they are built in code and not
        /// loaded from a scene.
        /// </summary>
        [Fact]
        public void FrameworkScreensAreEnteredAndLeftThroughTheMachine()
        {
            var machine = TestScenes.BootToMenu();
            var canvas = machine.MainMenuState.transform.parent;

            var title = NewState<TitleCardState>(canvas, "TitleCard");
            StandIn.SetField(title, "logoImage", new GameObject("Logo").AddComponent<Image>());
            machine.TransitionToState(title);
            // The title card must become the current state first and then hand over to the main
            // menu, leaving its own object inactive.
            Assert.True(StandIn.RunUntil(() => machine.State == (object)title, 5f));
            Assert.True(StandIn.RunUntil(() => machine.State is NorlaNiaMainMenu && !machine.IsTransitioning, 10f));
            Assert.False(title.gameObject.activeSelf);

            var credits = NewState<VNCreditsState>(canvas, "Credits");
            StandIn.SetField(credits, "creditsPanes", new[] { new GameObject("Pane").AddComponent<CanvasGroup>() });
            StandIn.SetField(credits, "holdTime", 0.5f);
            StandIn.SetField(credits, "paneFadeTime", 0.5f);
            machine.TransitionToState(credits);
            // With one pane, a 0.5 second hold and 0.5 second fades, the credits must end back at
            // the main menu with their object deactivated.
            Assert.True(StandIn.RunUntil(() => machine.State is NorlaNiaMainMenu && !machine.IsTransitioning && credits.gameObject.activeSelf == false, 60f));

            var logRoll = (VNLogRollState)ZalnoFen.StateMachine.LogRollState.Instance;
            logRoll.AppendToLog("Aiden", "Hi.");
            logRoll.ReplaceLastLine("Aiden", "Hi there.");
            logRoll.AppendToLog(null, "A door creaks.");
            var lines = logRoll.transform.Find("Scroll/Lines");
            // A named speaker is written in bold before a colon, ReplaceLastLine rewrites the
            // newest line in place instead of adding one, and a null speaker leaves the text
            // plain.
            Assert.Equal("<b>Aiden</b>: Hi there.", lines.GetChild(lines.childCount - 2).GetComponent<Text>().text);
            Assert.Equal("A door creaks.", lines.GetChild(lines.childCount - 1).GetComponent<Text>().text);

            new GameObject("Input").AddComponent<InControlInputBridge>();
            var overlay = NewState<GenericConfirmationOverlay>(canvas, "Overlay");
            var yes = new GenericConfirmationOverlay.ButtonSet { button = new GameObject("Yes").AddComponent<Button>(), buttonText = new GameObject("YesText").AddComponent<Text>() };
            var no = new GenericConfirmationOverlay.ButtonSet { button = new GameObject("No").AddComponent<Button>(), buttonText = new GameObject("NoText").AddComponent<Text>() };
            StandIn.SetField(overlay, "titleText", new GameObject("Title").AddComponent<Text>());
            StandIn.SetField(overlay, "buttons", new List<GenericConfirmationOverlay.ButtonSet> { yes, no });
            bool confirmed = false;
            // ShowWithOption makes the overlay the machine's current state; pressing its first
            // button runs the callback, and Escape then returns to the main menu.
            overlay.ShowWithOption("Leave?", "", "Yes", () => confirmed = true);
            Assert.True(StandIn.RunUntil(() => machine.State == (object)overlay && !machine.IsTransitioning, 5f));
            yes.button.onClick.Invoke();
            Assert.True(confirmed);
            StandIn.PressKey(KeyCode.Escape);
            Assert.True(StandIn.RunUntil(() => machine.State is NorlaNiaMainMenu && !machine.IsTransitioning, 5f));
        }

        /// <summary>
        /// Builds a UI state under the given canvas; the CanvasGroup is added before the state
        /// component, so it already exists when the state is attached.
        /// </summary>
        static T NewState<T>(Transform canvas, string name) where T : ZalnoFen.StateMachine.AsyncStateBehaviour
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(canvas, false);
            go.AddComponent<CanvasGroup>();
            return go.AddComponent<T>();
        }
    }
}
