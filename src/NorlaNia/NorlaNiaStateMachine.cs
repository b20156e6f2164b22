/*
 * Drives the game's top-level states on top of VNStateMachine. Awake makes sure SaveDepot is
 * initialized and sets the frame rate and vsync. Start runs the options state's LateInit, then
 * after two frames picks the first state: the game state in a dev scene, otherwise the ident, or
 * the main menu when the editor skips the ident. Time scale comes from a pause-request counter: 0
 * while any request is open, otherwise requestedTimeScale, rechecked every Update. Long travel
 * stores a destination, passes through the subway scene, and then CompleteLongTravel moves to the
 * stored destination.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZalnoFen;
using ZalnoFen.StateMachine;
using ZalnoFen.StateMachine.VN;
using ZalnoFen.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace NorlaNia
{
	public class NorlaNiaStateMachine : VNStateMachine
	{
		/// <summary>
		/// Seconds R must be held in demo mode before the GlobalUI scene is reloaded.
		/// </summary>
		public const float RESET_TIME = 3.0f;

		[SerializeField]
		private int frameRate = 60;
		[SerializeField]
		private SceneData[] allScenes = new SceneData[0];

		[SerializeField]
		private SaveDepot saveDepot;
		[SerializeField]
		private UnityEngine.Audio.AudioMixer mixer;

		[SerializeField]
		private RalleRenIdentState identState;

		[SerializeField]
		bool skipIdentInEditor;

		/// <summary>
		/// Time scale used whenever no pause is requested; 5 while F is held in debug builds,
		/// otherwise 1.
		/// </summary>
		float requestedTimeScale = 1.0f;

		float resetTimer;

		public new static NorlaNiaStateMachine Instance
		{
			get
			{
				// The "as" cast gives null if the base instance is some other state machine type.
				return VNStateMachine.Instance as NorlaNiaStateMachine;
			}
		}

		public static bool DemoMode
		{
			get
			{
				return false;
			}
		}

		public RalleRenIdentState IdentState
		{
			get
			{
				return identState;
			}
		}

		public new NorlaNiaMainMenu MainMenuState
		{
			get
			{
				return base.MainMenuState as NorlaNiaMainMenu;
			}
		}

		public new NorlaNiaLoadingState LoadingState
		{
			get
			{
				return base.LoadingState as NorlaNiaLoadingState;
			}
		}

		public new NorlaNiaOptionsState OptionsState
		{
			get
			{
				return base.OptionsState as NorlaNiaOptionsState;
			}
		}

		public bool InOptionsMenu
		{
			get
			{
				return State != null && State as NorlaNiaOptionsState != null;
			}
		}

		public bool InGameSceneState
		{
			get
			{
				return State != null && State as NorlaNiaGameState != null;
			}
		}

		public SceneData GetSceneData(string sceneName)
		{
			// Returns null when no entry has that scene name.
			return allScenes.FirstOrDefault(data => data.sceneName == sceneName);
		}

        public bool PlayBackpackIntroText { get; set; }

        public string LongTravelDestination { get; private set; }

        public bool LongTravelShowNPC { get; private set; }

        protected override void Awake()
        {
            // Fallback initialization with null, only when nothing initialized the depot earlier.
            if (!saveDepot.Initialized)
            {
                Debug.LogWarning("Initializing SaveDeopt from StateMachine; this is almost certainly a bug!\nThis should absolutely be done from a platform conditional script instead.");
                saveDepot.Initialize(null);
            }

            base.Awake();

            CheckTimeScaleState();

            Application.targetFrameRate = frameRate;
            // With vSyncCount at 1, Unity paces frames by vsync and ignores targetFrameRate.
            QualitySettings.vSyncCount = 1;
        }

        protected override void Update()
        {
            base.Update();

            //In debug builds, the player is allowed to hold F to speed-up the (already very fast) game state!
            if (Debug.isDebugBuild)
            {
                if (Input.GetKeyDown(KeyCode.F))
                {
                    requestedTimeScale = 5.0f;
                }

                if (Input.GetKeyUp(KeyCode.F))
                {
                    requestedTimeScale = 1.0f;
                }
            }

            if (DemoMode)
            {
                if (Input.GetKey(KeyCode.R))
                {
                    resetTimer += Time.deltaTime;

                    if (resetTimer > RESET_TIME)
                    {
                        SceneManager.LoadScene("GlobalUI");
                    }
                }
                else
                {
                    // Releasing R restarts the count, so the hold must be continuous.
                    resetTimer = 0;
                }
            }

            // Rechecked every frame so an F-key speed change is applied straight away.
            CheckTimeScaleState();
        }

        /// <summary>
        /// Pause requests stack. Two RequestPause calls and one RequestUnPause leave 1, so time
        /// scale stays 0. Only a count above zero pauses.
        /// </summary>
        int pauseRequests = 0;

        //Intended to come from states, NOT from UI
        //No forceful unpause- these will stack!
        //Intended to STOP PROCESSING only! CHeck manually for visibility, sorry
        public void RequestPause()
        {
            pauseRequests++;
            CheckTimeScaleState();
        }

        //Intended to come from states, NOT from UI
        public void RequestUnPause()
        {
            pauseRequests--;
            CheckTimeScaleState();
        }

        private void CheckTimeScaleState()
        {
            if (pauseRequests > 0)
            {
                Time.timeScale = 0.0f;
            }
            else
            {
                Time.timeScale = requestedTimeScale;
            }
        }

        protected override void Start()
        {
            OptionsState.LateInit();

            StartCoroutine(WaitAndGo());
        }

        [Obsolete]
        public void MaskSFXAudio()
        {
            Debug.LogWarning("Call to deprecated MaskSFXAudio!");
        }

        [Obsolete]
        public void UnmaskSFXAudio()
        {
            Debug.LogWarning("Call to deprecated UnmaskSFXAudio!");
        }

        public void TransitionToScene(string sceneName, bool force = false)
        {
            LoadingState.TransitionToGameScene(sceneName, force, null, null);
        }

        public void CompleteLongTravel()
        {
            var dest = LongTravelDestination;
            // Cleared before the transition so a stale destination is not reused.
            LongTravelDestination = null;
            TransitionToScene(dest);
        }

        public bool NightTrolly
        {
            get; set;
        }

        public void DoLongTravelScene(string destination, bool showNPCs = true)
        {
            if (string.IsNullOrEmpty(destination))
            {
                throw new ArgumentException("destination");
            }

            // The NPC flag and destination are read once the subway scene is running;
            // CompleteLongTravel then moves on to the destination.
            LongTravelDestination = destination;
            LongTravelShowNPC = showNPCs;

            TransitionToScene("LocationSubwayCar");
        }

        private IEnumerator WaitAndGo()
		{
            //Wait a couple frames to make sure that VNSceneCamera is issues its command correctly
            //Also wait two frames so that later we can grab the current scene name if we're in a dev scene
            yield return null;
            // Two frames pass before the scene check.
            yield return null;

            if (NorlaNiaGameScene.Instance) //if this exists, we're in a dev scene
            {
                var scene = NorlaNiaGameScene.Instance.gameObject.scene;
                var name = scene.name;

                // In a dev scene the ident is skipped, and the loading state gets the data of the
                // scene already open. That data is null if allScenes has no entry for the scene.
                IdentState.ForceDeactivate();

                LoadingState.SceneData = GetSceneData(name);
                TransitionToState(GameState, false);
            }
            else if (!Application.isEditor) //if we're not in the editor; go to the ident as usual
            {
                TransitionToState(IdentState);
            }
            //if we are in the editor, the ident may be skipped
            else if (skipIdentInEditor)
            {
                IdentState.ForceDeactivate();
                TransitionToState(MainMenuState);
            }
            else
            {
                TransitionToState(IdentState);
            }
		}
	}
}
