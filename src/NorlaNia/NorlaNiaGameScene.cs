/*
 * Sets up a scene each time it starts: it picks background audio, loads saved Fungus variables,
 * shows or hides UI buttons for the scene type, and charges in-game minutes and retries. It then
 * applies gravity, may open a phone text, and starts the scene's Fungus, Lua or PlayMaker script.
 * The scene type comes from NorlaNiaStateMachine scene data, or from the scene name when there is
 * none. The static RetriesLeft and the shared Instance outlive the scene. A retry is detected by
 * comparing the previous scene name with this one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Fungus;
using ZalnoFen;
using ZalnoFen.Audio;
using HutongGames.PlayMaker;
using UnityEngine.SceneManagement;

namespace NorlaNia
{
    public class NorlaNiaGameScene : GameScene
    {
        /// <summary>
        /// RetriesLeft is reset to this on a fresh attempt and drops by one on each immediate
        /// reload of the same game.
        /// </summary>
        public const int RetryAttemptCount = 2;
        /// <summary>
        /// Minutes added to the data store clock. A new game costs 30, a retry 15 and a trolley
        /// ride 15. MinutesPerTrolly is also the window for the next-event phone text.
        /// </summary>
        public const int MinutesPerGame = 30;
        public const int MinutesPerReplay = 15;
        public const int MinutesPerTrolly = 15;


        /// <summary>
        /// Built with the default comparer, so lookups are case-sensitive.
        /// </summary>
        public static readonly HashSet<string> DontUseTrollyForSpecial = new HashSet<string>{
            "LocationArcade", 
            "LocationIntro",
            "LocationRestaurant",
            "LocationRestaurantExt"
        };

        /// <summary>
        /// Sent as a Fungus message or a PlayMaker event when no override is set.
        /// </summary>
        public const string DefaultStartEventName = "StartZalnofenGraph";

        [SerializeField]
        private GameObject allButtonsRoot;

        [SerializeField]
        private GameObject backButtonRoot;

        [SerializeField]
        private GameObject suitcaseButtonRoot;

        [SerializeField]
        private GameObject watchButtonRoot;

        [SerializeField]
        private GameObject mapButtonRoot;

        [SerializeField]
        private GameObject winGameButtonRoot;

        [SerializeField]
        private GameObject loseGameButtonRoot;

        [SerializeField]
        private PhoneBehaviour phone;

        [SerializeField]
        private string overrideStartEventName;

        /// <summary>
        /// Decides whether location scenes show a back button, and is the target of
        /// ReturnToContainingScene.
        /// </summary>
        [SerializeField]
        private string containingSceneName;

        [SerializeField]
        private LuaScript luaScript;

        [SerializeField]
        private PlayMakerFSM fsm;

        [SerializeField]
        private NorlaNiaDataStore dataStore;

        [SerializeField]
        private ConductorProxyPlug bgmPlug;

        /// <summary>
        /// When set, Run crossfades the BGM conductor to this track over 0.5 seconds. Drone and
        /// tempDroneName work the same way.
        /// </summary>
        [SerializeField]
        private string tempBgmName;

        [SerializeField]
        private ConductorProxyPlug dronePlug;

        [SerializeField]
        private string tempDroneName;

        /// <summary>
        /// Win/lose debug buttons appear only when this is set, the scene is a game, and the code
        /// runs in the editor.
        /// </summary>
        [SerializeField]
        private bool showDebugFinishButtons;

		/// <summary>
		/// Its variables are loaded from the data store in Run and written back in
		/// SerializeIfNeeded.
		/// </summary>
		[SerializeField]
		private Flowchart serializationFlowchart;

        /// <summary>
        /// Physics2D.gravity is global, so the scene whose Run executes last sets gravity for every
        /// loaded scene.
        /// </summary>
        [SerializeField]
        private Vector2 gravity = new Vector2(0f, -9.81f);

        /// <summary>
        /// It is static, so the count survives the scene being unloaded and reloaded for a retry.
        /// </summary>
        private static int retriesLeft;
        public static int RetriesLeft { get => retriesLeft; set => retriesLeft = value; }

        /// <summary>
        /// Null when the registered GameScene is some other subclass.
        /// </summary>
        public static NorlaNiaGameScene Instance => GameScene.Instance as NorlaNiaGameScene;

        public static bool MarkedForReset { get; set; }
        public Vector2 Gravity => gravity;
        /// <summary>
        /// Only DoSoftSceneChange sets this, always to true, so one scene object accepts at most
        /// one soft scene change.
        /// </summary>
        public bool DoingSoftSceneChange { get; private set; }

        /// <summary>
        /// Scene data wins when present; otherwise the name decides. "LocationIntro" is checked
        /// before the "Location" prefix, so it reads as Intro.
        /// </summary>
        public SceneType SceneType
        {
            // Evaluated on every read, and each Is* property reads it again. The exact names are
            // case-sensitive, but the "Location" prefix check ignores case. So "locationintro"
            // becomes Environment, not Intro, and "Credits" becomes Game.
            get
            {
                var scene = gameObject.scene;
                var data = NorlaNiaStateMachine.Instance.GetSceneData(scene.name);
                if (data == null)
                {
                    // Do some heuristics.
                    if (scene.name == "Ending-PartyScene")
                    {
                        return SceneType.Ending;
                    }
                    else if (scene.name == "LocationSubwayCar")
                    {
                        return SceneType.SubwayCar;
                    }
                    else if (scene.name == "LocationIntro")
                    {
                        return SceneType.Intro;
                    }
                    else if (scene.name.StartsWith("Location", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return SceneType.Environment;
                    }
                    else
                    {
                        return SceneType.Game;
                    }
                }
                else
                {
                    return data.sceneType;
                }
            }
        }

        public string SceneName => gameObject.scene.name;
        /// <summary>
        /// Null for scenes that have no data asset.
        /// </summary>
        public SceneData SceneData => NorlaNiaStateMachine.Instance.GetSceneData(SceneName);
        
        public bool IsIntro => SceneType == SceneType.Intro;
        public bool IsEnding => SceneType == SceneType.Ending;
        public bool IsLocation => SceneType == SceneType.Environment;
        public bool IsGame => SceneType == SceneType.Game;
        public bool IsTrolly => SceneType == SceneType.SubwayCar;

        private string StartEventName
        {
            get
            {
                if (!string.IsNullOrEmpty(overrideStartEventName))
                {
                    return overrideStartEventName;
                }

                return DefaultStartEventName;
            }
        }

        /// <summary>
        /// Uses the inspector reference when assigned, otherwise the global data store instance.
        /// </summary>
        private NorlaNiaDataStore DataStore => dataStore ? dataStore : NorlaNiaDataStore.Instance;
        

        /// <summary>
        /// Only Environment scenes other than LocationPreMaze qualify. The checks run in priority
        /// order, and the first that matches opens the phone and returns true. Each shy-text
        /// sequence is marked as seen before it is shown, so it appears once.
        /// </summary>
        private bool TryTextOverride()
        {
            if (IsLocation && !IsIntro && SceneName != "LocationPreMaze")
            {
                // This case is never marked as seen. For example, with 10 minutes left it shows
                // again on every location entry until the event passes.
                if (DataStore.MinutesUntilNextEvent <= MinutesPerTrolly)
                {
                    var nextEvent = DataStore.NextEvent;
                    phone.OpenAndShowSpecial(nextEvent.description);
                    return true;
                }
							
                if (SceneName == "LocationArcade" && !DataStore.SawShyTexterSequence(ShyTexterSequence.ArcadeFirstTime))
                {
                    DataStore.MarkSawShyTexterSequence(ShyTexterSequence.ArcadeFirstTime);
                    phone.OpenAndShowShyText(ShyTexterSequence.ArcadeFirstTime);
                    return true;
                }
							
                // Fires once at least 4 puzzle pieces are found, but not while standing at the
                // restaurant exterior.
                if (SceneName != "LocationRestaurantExt" && DataStore.TotalPuzzlePiecesFound() >= 4 && !DataStore.SawShyTexterSequence(ShyTexterSequence.FourPuzzlePieces))
                {
                    DataStore.MarkSawShyTexterSequence(ShyTexterSequence.FourPuzzlePieces);
                    phone.OpenAndShowShyText(ShyTexterSequence.FourPuzzlePieces);
                    return true;
                }

                // Fires from 14:00 on the first playthrough if OldMaid is still unfinished.
                if (DataStore.TimeHours >= 14 && DataStore.GetPlaythrough() == 1 && !DataStore.GameIsComplete(("OldMaid")) && !DataStore.SawShyTexterSequence(ShyTexterSequence.NoNanaRue))
                {
                    DataStore.MarkSawShyTexterSequence(ShyTexterSequence.NoNanaRue);
                    phone.OpenAndShowShyText(ShyTexterSequence.NoNanaRue);
                    return true;
                }

                if (DataStore.GameWon("OldMaid") && !DataStore.SawShyTexterSequence(ShyTexterSequence.PostNanaRue))
                {
                    DataStore.MarkSawShyTexterSequence(ShyTexterSequence.PostNanaRue);
                    phone.OpenAndShowShyText(ShyTexterSequence.PostNanaRue);
					return true;
				}

				// The first visit gets its own text. Later visits show the Terry text only while
				// primed, and unpriming means each priming shows it once. If neither applies, the
				// checks go on to the 18:00 case.
				if (SceneName == "LocationBarOutdoors")
				{
                    if (!DataStore.SawShyTexterSequence(ShyTexterSequence.FirstVisitBarExt))
                    {
    					DataStore.MarkSawShyTexterSequence(ShyTexterSequence.FirstVisitBarExt);
						phone.OpenAndShowShyText(ShyTexterSequence.FirstVisitBarExt);
						return true;
                    }
                    else if (DataStore.TerryPrimed())
                    {
                        DataStore.MarkTerryPrimed(false);
                        phone.OpenAndShowTerryText();
                        return true;
                    }
                    

				}
							
                // Fires from 18:00 if Ninth Street is still locked.
                if (DataStore.TimeHours >= 18 && !DataStore.DidUnlockNinthStreet() && !DataStore.SawShyTexterSequence(ShyTexterSequence.CheckOutThatPuzzle))
                {
                    DataStore.MarkSawShyTexterSequence(ShyTexterSequence.CheckOutThatPuzzle);
                    phone.OpenAndShowShyText(ShyTexterSequence.CheckOutThatPuzzle);
					return true;
                }
			}

            return false;
        }

        /// <summary>
        /// Steps run in a set order: the active scene and audio, then saved variables, UI buttons,
        /// clock and retries, demo overrides, gravity, the phone text, and finally the start
        /// script. Returns false only when no phone text showed and no script source is assigned.
        /// </summary>
        public override bool Run()
        {
            // Making this scene active means objects created from now on are placed in it.
            SceneManager.SetActiveScene(gameObject.scene);
            if(!string.IsNullOrEmpty(tempBgmName) && bgmPlug && bgmPlug.Conductor)
                bgmPlug.Conductor.TransitionTo(tempBgmName, 0.5f, LeanTweenType.easeInQuad, LeanTweenType.easeOutQuad, null);
            if(!string.IsNullOrEmpty(tempDroneName) && dronePlug && dronePlug.Conductor)
                dronePlug.Conductor.TransitionTo(tempDroneName, 0.5f, LeanTweenType.easeInQuad, LeanTweenType.easeOutQuad, null);

			if (serializationFlowchart)
            {
                // Loaded before the start script is sent, so the script sees saved values.
                DataStore.LoadFungusVariables(serializationFlowchart, true);
            }

            if (!IsIntro)
            {
                backButtonRoot.SetActive(IsLocation && !string.IsNullOrEmpty(containingSceneName));
                // These two games keep a back button. The IsGame branch below deliberately leaves
                // it on for them.
                if(SceneName == "FamilyTree" || SceneName == "Puzzle")
                    backButtonRoot.SetActive(true);
                // A missing scene data asset counts as false, which hides the map.
                mapButtonRoot.SetActive(IsLocation && SceneData && SceneData.trollyDestination);

                // Watch and suitcase buttons are hidden during games.
                watchButtonRoot.SetActive(!IsGame);
                suitcaseButtonRoot.SetActive(!IsGame);
            }

			winGameButtonRoot.SetActive(showDebugFinishButtons && IsGame && UnityEngine.Application.isEditor);
			loseGameButtonRoot.SetActive(showDebugFinishButtons && IsGame && UnityEngine.Application.isEditor);

			if (IsGame)
			{
                if(SceneName != "FamilyTree" && SceneName != "Puzzle")
					backButtonRoot.SetActive(false);

                // Reloading the same game counts as a retry. Example: a fresh attempt sets
                // RetriesLeft to 2 and adds 30 minutes. The first reload sets it to 1 and adds 15,
                // and the second sets it to 0 and adds 15.
                if (NorlaNiaStateMachine.Instance.LoadingState.PreviousSceneName == SceneName)
				{
					// We just failed and we're retrying.
					RetriesLeft--;

					// Increment time by 15 minutes due to the failure.
					DataStore.AddMinutes(MinutesPerReplay);
				}
                else if(SceneName == "Puzzle" || SceneName == "OlderMaid" || SceneName == "HippieFruitNinja")
                {
                    RetriesLeft = 0;
                }
				else
				{
					RetriesLeft = RetryAttemptCount;

					// Increment time because we're on a new level attempt.
					DataStore.AddMinutes(MinutesPerGame);
				}
			}
			else if (IsTrolly)
			{
                // An empty previous name, as on the first scene after loading, costs no trolley
                // minutes.
                if (!string.IsNullOrEmpty(NorlaNiaStateMachine.Instance.LoadingState.PreviousSceneName))
				{
					// Just an environment navigation.
					DataStore.AddMinutes(MinutesPerTrolly);
                }
			}
			else if(IsLocation)
			{
                // Every location entry saves the data store.
                DataStore.Save();
			}
            else if(IsEnding)
            {
                backButtonRoot.SetActive(false);
            }

            // In demo, there is no back button and no map, just walking around.
            if(NorlaNiaStateMachine.DemoMode)
            {
                backButtonRoot.SetActive(false);
                mapButtonRoot.SetActive(false);
                suitcaseButtonRoot.SetActive(true);
            }

            Physics2D.gravity = gravity;

            Debug.Log("Run!");
            // If we have a text override, go for it.
            if (TryTextOverride())
            {
                // The scene's start script still runs after a phone message.
                if(flowchart)
                {
                    flowchart.SendFungusMessage(StartEventName);
                }
                else if (luaScript)
                {
                    luaScript.OnExecute();
                }
                else if (fsm)
                {
                    fsm.SendEvent(StartEventName);
                }
                // Returns true after a phone text even if no script source is assigned.
                return true;
            }
            else if (flowchart)
            {
                flowchart.SendFungusMessage(StartEventName);
                return true;
            }
            else if (luaScript)
            {
                luaScript.OnExecute();
                return true;
            }
            else if (fsm)
            {
                fsm.SendEvent(StartEventName);
                return true;
            }

            return false;
        }

  		[NaughtyAttributes.Button("Debug Lose")]
  		public void DebugForceShowLosePostcard()
        {
            if (!IsGame) return;
            winGameButtonRoot.SetActive(false);
            loseGameButtonRoot.SetActive(false);
            var fsmObjs = FindObjectsOfType<PlayMakerFSM>();
            foreach(var fsm in fsmObjs)
            {
                if(fsm.GetComponent<Camera>() == null)
                    fsm.gameObject.SetActive(false);
            }
			PostcardBehaviour.Instance.LostWithFungusCallback(null, null);
		}
		[NaughtyAttributes.Button("Debug Win")]
		public void DebugForceShowWinPostcard()
		{
            if (!IsGame) return;
			winGameButtonRoot.SetActive(false);
			loseGameButtonRoot.SetActive(false);
            var fsmObjs = FindObjectsOfType<PlayMakerFSM>();
            foreach(var fsm in fsmObjs)
            {
                if(fsm.GetComponent<Camera>() == null)
                    fsm.gameObject.SetActive(false);
            }
			PostcardBehaviour.Instance.WonWithFungusCallback(null, null);
		}

		
		[Obsolete]
		public void SaveFlowchartVariables()
        {
			Debug.LogWarning("Call to obsolete SaveFlowchartVariables");
			SerializeIfNeeded();
        }

		[NaughtyAttributes.Button("Serialize If Needed")]
		public void SerializeIfNeeded()
		{
			if (serializationFlowchart)
			{
				Debug.LogWarning("Saving flowchart variables and syncing data store...");
				DataStore.SaveFungusVariables(serializationFlowchart, true);
                DataStore.Save();
			}
		}


        /// <summary>
        /// Clears both transient and persistent data, fades the BGM conductor out over 0.25
        /// seconds, and returns to the main menu.
        /// </summary>
        public void DemoComplete()
        {
            DataStore.ClearTransient();
            DataStore.ClearPersistent();
            Conductor.GetByName("BGM").StopAll(0.25f);
            NorlaNiaStateMachine.Instance.LoadingState.TransitionThroughAndUnload(NorlaNiaStateMachine.Instance.MainMenuState, false);
        }

        public void ReloadGlobalUI()
        {
            // LoadScene in its default single mode unloads every loaded scene, this one included.
            SceneManager.LoadScene("GlobalUI");
        }

        
        [Obsolete]
        public void UnmaskSFXAudio()
        {
            Debug.LogWarning("Call to deprecated UnmaskSFXAudio!");
        }

        /// <summary>
        /// Rejects an empty target and any second request. With clearInstance, the shared Instance
        /// is released only if it still points to this scene, so the next scene can register.
        /// </summary>
        public void DoSoftSceneChange(string target, bool clearInstance = false)
        {
			if (string.IsNullOrEmpty(target))
			{
				Debug.LogWarning("Refusing soft scene change to empty target!");
                return;
			}

			if (DoingSoftSceneChange)
			{
				Debug.LogWarning("Refusing soft scene change while doing one!");
                return;
			}

			if (clearInstance && Instance == this)
			{
				GameScene.Instance = null;
			}

			Debug.LogFormat("NorlaNiaGameScene:DoSoftSceneTransition({0}, {1})", target, clearInstance);
			DoingSoftSceneChange = true;
            NorlaNiaStateMachine.Instance.TransitionToScene(target, false); 
        }

		/// <summary>
		/// Does nothing but log when no containing scene is configured.
		/// </summary>
		public virtual void ReturnToContainingScene()
        {
            if (!string.IsNullOrEmpty(containingSceneName))
            {
                DoSoftSceneChange(containingSceneName);
            }
            else
            {
                Debug.LogWarning("No containing scene to return to!!");
            }
        }

		[Obsolete]
		public virtual void GameComplete()
        {
            Debug.LogWarning("Invocation of deprecated GameComplete call");
            if (!string.IsNullOrEmpty(containingSceneName))
			{
				ReturnToContainingScene();
			}
        }

		[Obsolete]
		public virtual void GameOver(bool youWon)
        {
			Debug.LogWarning("Invocation of deprecated GameOver call");
			MarkedForReset = true;
		}

		private void OnEnable()
		{
		}

		private void OnDisable()
		{
		}
        
        /// <summary>
        /// Clears Instance only if it still points here, so a newer scene's registration is kept.
        /// </summary>
        protected override void OnDestroy()
        {
            if (Instance == this)
            {
                GameScene.Instance = null;
            }
        }
    }
}
