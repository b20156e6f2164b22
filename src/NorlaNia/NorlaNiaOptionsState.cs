/*
 * Runs the options menu as a state in the visual-novel state machine. Enter captures the current
 * view into a render texture, fills in the resolution list and the portrait and puzzle counts,
 * shows the cursor and requests a pause. It then fades in the backing image and waits for the
 * suitcase animation. Exit saves system settings, reverses those steps and balances the pause. The
 * voice slider writes through VoiceVolume into SaveDepot and the mixer in decibels. Reset, Main
 * Menu and Quit share one confirmation dialog whose button listeners are added per click and
 * cleared on dismissal. Resolution and full-screen choices stay staged until ApplyClicked.
 */
using NaughtyAttributes;
using ZalnoFen;
using ZalnoFen.Audio;
using ZalnoFen.Serialization;
using ZalnoFen.StateMachine;
using ZalnoFen.StateMachine.VN;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace NorlaNia
{
	public class NorlaNiaOptionsState : VNOptionsState
	{
		protected static readonly int ResetHash = Animator.StringToHash("Reset");
		/// <summary>
		/// Hashed once so the SetBool calls on the suitcase animator skip a string lookup.
		/// </summary>
		protected static readonly int VisibleHash = Animator.StringToHash("Visible");

        /// <summary>
        /// SaveDepot system key for the voice volume; GetRawValuesFromDataStore reads it with a
        /// default of 1.0.
        /// </summary>
        protected const string VoiceVolumeFieldName = "voice_volume";

        [SerializeField] private NorlaNiaDataStore dataStore;
        [SerializeField] private Conductor bgmConductor;

		[SerializeField] private RawImage backingImage;
		[SerializeField] private RenderTexture renderTexture;

		[SerializeField] private Slider musicVolumeSlider;
		[SerializeField] private Slider sfxVolumeSlider;
        [SerializeField] private Slider voiceVolumeSlider;

        [SerializeField] private Animator suitcaseAnimator;
		[SerializeField] private CanvasGroup suitcaseGroup;

		[SerializeField] private Text resolutionText;
		[SerializeField] private Text fullscreenText;

		[SerializeField] private CanvasGroup applyButtonCanvasGroup;

		[SerializeField] private Button resetButton;
		[SerializeField] private Button mainMenuButton;
		[SerializeField] private Button quitButton;

		[SerializeField] private Text familyCountText;
		[SerializeField] private Text puzzleCountText;

		[BoxGroup("Sound"), SerializeField] private AudioSource audioSource;
		[BoxGroup("Sound"), SerializeField] private AudioClip closeClip;
		[BoxGroup("Sound"), SerializeField] private AudioClip openClip;

		[BoxGroup("Confirmation"), SerializeField] private CanvasGroup confirmationGroup;
		[BoxGroup("Confirmation"), SerializeField] private Animator confirmationDialogAnimator;

		[BoxGroup("Confirmation"), SerializeField] private Text confirmationText;
		[BoxGroup("Confirmation"), SerializeField] private Button confirmButton;
		[BoxGroup("Confirmation"), SerializeField] private Text confirmButtonText;
		[BoxGroup("Confirmation"), SerializeField] private Button cancelButton;
		[BoxGroup("Confirmation"), SerializeField] private Text cancelButtonText;

		/// <summary>
		/// State to return to when the backing is clicked, set on each Enter.
		/// </summary>
		private IAsyncState lastState;
		private float lastTimeScale;
		/// <summary>
		/// Cursor visibility from before Enter, restored at the end of Exit.
		/// </summary>
		private bool cursorWasVisible;
		private bool fullScreen;

		/// <summary>
		/// Distinct width/height pairs from Screen.resolutions, rebuilt on every Enter;
		/// resolutionIdx indexes into it.
		/// </summary>
		private List<Vector2Int> uniqueResolutions = new List<Vector2Int>();
		private int resolutionIdx;

		/// <summary>
		/// Set by the resolution and full-screen controls, cleared when applied or when the list is
		/// rebuilt, so Apply does nothing if nothing changed.
		/// </summary>
		private bool displayOptionsChanged = false;

		/// <summary>
		/// True from the start of Enter until the last step of Exit.
		/// </summary>
		public static bool Visible { get; private set; }

        protected virtual string VoiceVolumeMixerProp { get { return "User_Voice_Volume"; } }

		/// <summary>
		/// Color is a struct, so the alpha is changed on a copy and the whole colour is assigned
		/// back.
		/// </summary>
		private float BackingAlpha { get { return backingImage.color.a; }
			set
			{
				var col = backingImage.color;
				col.a = value;
				backingImage.color = col;
			} }

        // Extra options

        protected float _voiceVolume;
        public virtual float VoiceVolume
        {
            get { return _voiceVolume; }
            set
            {
                // The approximate-equality check skips a redundant save and mixer write, for
                // example when the slider is refilled with the value it already holds.
                if (!Mathf.Approximately(_voiceVolume, value))
                {
                    _voiceVolume = value;
                    SaveDepot.Instance.SetSystem(VoiceVolumeFieldName, _voiceVolume);
                    PushVoiceVolumeToMixer(_voiceVolume);
                }
            }
        }

        /// <summary>
        /// The menu starts hidden and lets clicks through; slider listeners are wired once here,
        /// not per Enter.
        /// </summary>
        protected override void Awake()
		{
			DisableInteraction();
			RootCanvasGroup.blocksRaycasts = false;

			backingImage.enabled = false;

			sfxVolumeSlider.onValueChanged.AddListener(SFXSliderChanged);
			musicVolumeSlider.onValueChanged.AddListener(MusicSliderChanged);
            voiceVolumeSlider.onValueChanged.AddListener(VoiceSliderChanged);
        }

        public override IEnumerator Enter(IAsyncState lastState)
		{
			Visible = true;

            // DemoMode always returns false in the state machine, so the quit button is always
            // shown.
            quitButton.gameObject.SetActive(!NorlaNiaStateMachine.DemoMode);

            if (NorlaNiaGameCamera.Instance) //if the camera exists, we're in game
            {
                resetButton.gameObject.SetActive(false); //we cannot reset mid-game right now!

                mainMenuButton.gameObject.SetActive(true);

                NorlaNiaGameCamera.Instance.ScreenShotInto(renderTexture, true, false);
            }
            else //if the camera doesn't exist, we're at the main menu
            {
                resetButton.gameObject.SetActive(true);

                mainMenuButton.gameObject.SetActive(false);

                UICameraBehaviour.Instance.ScreenShotInto(renderTexture, true);
            }
            
			//Capture first before anything changes

			audioSource.PlayOneShot(openClip);

			// Fetch our info
			PopulateScreenInfo();
			PopulateCounts();

			// Saved so Exit can restore whatever visibility the previous state had.
			cursorWasVisible = CursorManager.Instance.Visible;
			CursorManager.Instance.Visible = true;
			RootCanvasGroup.blocksRaycasts = true;

			// Increments the pause counter, so time scale becomes 0. That is why every tween here
			// uses estimated (real) time. Exit's RequestUnPause balances this call.
			NorlaNiaStateMachine.Instance.RequestPause();

			this.lastState = lastState;

			DisableInteraction();

			// Kept invisible during the one-frame wait below.
			suitcaseGroup.alpha = 0;

			yield return null; //wait one frame so that NorlaNiaMainMenu can setup the canvasgroups!

			// Setting slider values fires onValueChanged, which runs the volume setters; the
			// VoiceVolume setter does no work when the value is unchanged.
			PullVolumesToSlider();

			suitcaseGroup.alpha = 1;
			suitcaseGroup.blocksRaycasts = true;
			// Stays non-interactive until the suitcase reaches "Visible" and the fade finishes.
			suitcaseGroup.interactable = false;

			BackingAlpha = 0;
			backingImage.enabled = true;

			var ltDesc = LeanTween.value(0, 1, 0.333f)
				.setOnUpdate(f => BackingAlpha = f)
				.setUseEstimatedTime(true);

			EnableInteraction();

			suitcaseAnimator.SetBool(VisibleHash, true);

			// Polls animator layer 0 each frame; Enter does not finish until that state is
			// reached.
			while (!suitcaseAnimator.GetCurrentAnimatorStateInfo(0).IsName("Visible"))
			{
				yield return null;
			}

            yield return ltDesc.GetEnumerator();

			suitcaseGroup.interactable = true;
		}

		public override IEnumerator Exit(IAsyncState nextState)
		{
			// System settings, including slider-driven volumes, are saved first, before any UI
			// change.
			SaveDepot.Instance.SaveSystem();
			audioSource.PlayOneShot(closeClip);

			RootCanvasGroup.interactable = false;
			suitcaseGroup.interactable = false;

			suitcaseAnimator.SetBool(VisibleHash, false);

			// The 0.5 s delay lets the suitcase start hiding before the backing fades out.
			var ltDesc = LeanTween.value(1, 0, 0.333f)
				.setOnUpdate(f => BackingAlpha = f)
				.setDelay(0.5f)
				.setUseEstimatedTime(true);

			while (!suitcaseAnimator.GetCurrentAnimatorStateInfo(0).IsName("Hidden"))
			{
				yield return null;
			}

            yield return ltDesc.GetEnumerator();

			backingImage.enabled = false;

			suitcaseGroup.alpha = 0;
			suitcaseGroup.blocksRaycasts = false;
			DisableInteraction();

			// Balances the RequestPause from Enter so the pause counter returns to its earlier
			// value.
			NorlaNiaStateMachine.Instance.RequestUnPause();

			RootCanvasGroup.blocksRaycasts = false;
			CursorManager.Instance.Visible = cursorWasVisible;

			Visible = false;

			yield break;
		}

		public bool ConfirmDialogShown { get; private set; }

		/// <summary>
		/// Listeners added here accumulate until DismissConfirmationDialog removes all of them.
		/// </summary>
		public void OnResetClicked()
		{
			confirmationText.text = "Are you sure? This will reset <b>ALL</b> your data!";
			confirmButtonText.text = "Reset";

			confirmButton.onClick.AddListener(OnResetConfirmClicked);

			cancelButtonText.text = "Cancel";

			cancelButton.onClick.AddListener(OnGenericCancelClicked);

			StartCoroutine(ShowConfirmationDialog());
		}

		public void OnResetConfirmClicked()
		{
			// The hard reset runs only after the dialog has fully closed: transient and persistent
			// data are cleared, then the loading state goes to the main menu.
			StartCoroutine(DismissConfirmationDialog(() =>
			{
				Debug.LogWarning("ERASING ALL DATA!!!!");
				dataStore.ClearTransient();
				dataStore.ClearPersistent();

				//yes intentionally not going through Main menu state; this is a hard reset!

				NorlaNiaStateMachine.Instance.LoadingState.TransitionThroughAndUnload(NorlaNiaStateMachine.Instance.MainMenuState, false, null);
			}));
		}

		public void OnGenericCancelClicked()
		{
			StartCoroutine(DismissConfirmationDialog());
		}

		public void OnMainClicked()
		{
			confirmationText.text = "Are you sure? Your data will be saved.";
			confirmButtonText.text = "Main Menu";

			confirmButton.onClick.AddListener(OnMainConfirmClicked);

			cancelButtonText.text = "Cancel";

			cancelButton.onClick.AddListener(OnGenericCancelClicked);

			StartCoroutine(ShowConfirmationDialog());
		}

		public void OnMainConfirmClicked()
		{
			// In a game scene, scene data is serialized and every music channel fades out before
			// the data store is saved and the main menu loads.
			StartCoroutine(DismissConfirmationDialog(() =>
			{
				if (NorlaNiaGameScene.Instance) //LAZY
				{
					NorlaNiaGameScene.Instance.SerializeIfNeeded();
					bgmConductor.StopAll(0.25f, LeanTweenType.easeInQuad, null); //we specifically say "stopall" because conductor in-scene could have multi-channels
				}

                dataStore.Save("", null);

				NorlaNiaStateMachine.Instance.LoadingState.TransitionThroughAndUnload(NorlaNiaStateMachine.Instance.MainMenuState, false, null);
			}));
		}

		public void OnQuitClicked()
		{
			confirmationText.text = "Are you sure? Your data will be saved.";
			confirmButtonText.text = "Quit";

			confirmButton.onClick.AddListener(OnQuitConfirmClicked);

			cancelButtonText.text = "Cancel";

			cancelButton.onClick.AddListener(OnGenericCancelClicked);

			StartCoroutine(ShowConfirmationDialog());
		}

		public void OnQuitConfirmClicked()
		{
			// In a game, the scene and data store are saved. At the main menu only system settings
			// are saved before the application quits.
			StartCoroutine(DismissConfirmationDialog(() =>
			{
				if (NorlaNiaGameScene.Instance) //LAZY!!
				{
					NorlaNiaGameScene.Instance.SerializeIfNeeded();
					dataStore.Save("", null);
				}
				else
				{
					SaveDepot.Instance.SaveSystem();
				}

				Application.Quit();
			}));
		}

		public void BackingClicked()
		{
			// Ignored unless this state is current and no transition is running, so repeated
			// clicks during the exit do not start another transition.
			if (NorlaNiaStateMachine.Instance.State as NorlaNiaOptionsState != null && !NorlaNiaStateMachine.Instance.IsTransitioning)
			{
				NorlaNiaStateMachine.Instance.TransitionToState(lastState, false, null);
			}
		}

		public void NextResolution()
		{
			// Wraps forward. With 5 entries, index 4 gives (4+1+5)%5 = 0.
			resolutionIdx = (resolutionIdx + 1 + uniqueResolutions.Count ) % uniqueResolutions.Count;
			displayOptionsChanged = true;
			UpdateResolutionStrings();
		}

		public void PreviousResolution()
		{
			// Adding Count keeps the operand non-negative. With 5 entries, index 0 gives (0-1+5)%5
			// = 4.
			resolutionIdx = (resolutionIdx - 1 + uniqueResolutions.Count) % uniqueResolutions.Count;
			displayOptionsChanged = true;
			UpdateResolutionStrings();
		}

		public void ToggleFullScreen()
		{
			displayOptionsChanged = true;
			fullScreen = !fullScreen;
			UpdateResolutionStrings();
		}

		public void ApplyClicked()
		{
			// Staged resolution and full-screen choices reach the screen only here.
			if (displayOptionsChanged)
			{
				PushResolutionSettings();
				displayOptionsChanged = false;
			}
		}

		#region Audio

		protected override void PullVolumesToSlider()
		{
			PullSFXMixerToSlider();
			PullMusicMixerToSlider();
            PullVoiceMixerToSlider();
        }

		protected override void PullSFXMixerToSlider()
		{
			// Mixer values are in decibels and are converted to the slider's linear range; a
			// missing exposed parameter only logs a warning.
			if (mixer.GetFloat(SFXVolumeMixerProp, out float current))
			{
				var vol = ZalnoFenUtils.DecibelToLinear(current);
				sfxVolumeSlider.value = vol;
			}
			else
			{
				Debug.LogWarning("Couldn't get SFX prop " + SFXVolumeMixerProp);
			}
		}

		protected override void PullMusicMixerToSlider()
		{
			if (mixer.GetFloat(MusicVolumeMixerProp, out float current))
			{
				var vol = ZalnoFenUtils.DecibelToLinear(current);
                musicVolumeSlider.value = vol;
			}
			else
			{
				Debug.LogWarning("Couldn't get Music prop " + MusicVolumeMixerProp);
			}
		}

		protected virtual void PullVoiceMixerToSlider()
		{
            if (mixer.GetFloat(VoiceVolumeMixerProp, out float current))
            {
                var vol = ZalnoFenUtils.DecibelToLinear(current);
                voiceVolumeSlider.value = vol;
            }
            else
            {
                Debug.LogWarning("Couldn't get Voice prop " + VoiceVolumeMixerProp);
            }
        }

		protected override void PushVolumesToMixer()
		{
			PushSFXVolumeToMixer(_sfxVolume);
			PushMusicVolumeToMixer(_musicVolume);
            PushVoiceVolumeToMixer(_voiceVolume);
        }

        //From DataStore
        protected override void GetRawValuesFromDataStore()
        {
            // Each volume falls back to 1.0 (full linear volume) when no saved value exists.
            _masterVolume = SaveDepot.Instance.GetSystem(MasterVolumeFieldName, 1.0f);
            _sfxVolume = SaveDepot.Instance.GetSystem(SFXVolumeFieldName, 1.0f);
            _musicVolume = SaveDepot.Instance.GetSystem(MusicVolumeFieldName, 1.0f);
            _voiceVolume = SaveDepot.Instance.GetSystem(VoiceVolumeFieldName, 1.0f);
        }

        protected virtual void PushVoiceVolumeToMixer(float value)
        {
            // Converts the linear slider value to decibels for the mixer.
            mixer.SetFloat(VoiceVolumeMixerProp, ZalnoFenUtils.LinearToDecibel(value)); //If this fails- the names aren't correct
        }

        #endregion

        private IEnumerator ShowConfirmationDialog()
		{
			// Guard against a second show while the dialog is already up.
			if (ConfirmDialogShown)
			{
				yield break;
			}

			ConfirmDialogShown = true;
			confirmationGroup.blocksRaycasts = true;

			// Fades the dialog group in and only then starts the animator. Buttons become
			// interactable once the animator reaches "Show".
			var ltDesc = LeanTween.alphaCanvas(confirmationGroup, 1.0f, 0.25f)
				.setEase(LeanTweenType.easeInOutQuad)
				.setUseEstimatedTime(true);

			yield return ltDesc.GetEnumerator();

			confirmationDialogAnimator.SetBool("Visible", true);

			while (!confirmationDialogAnimator.GetCurrentAnimatorStateInfo(0).IsName("Show"))
			{
				yield return null;
			}

			confirmationGroup.interactable = true;

			yield break;
		}

		private IEnumerator DismissConfirmationDialog(Action onDismissed = null)
		{
			if (!ConfirmDialogShown)
			{
				yield break;
			}

			confirmationGroup.interactable = false;

			confirmationDialogAnimator.SetBool("Visible", false);

			// Waits for the animator's "Wait" state before fading the group out.
			while (!confirmationDialogAnimator.GetCurrentAnimatorStateInfo(0).IsName("Wait"))
			{
				yield return null;
			}

			var ltDesc = LeanTween.alphaCanvas(confirmationGroup, 0.0f, 0.25f)
				.setEase(LeanTweenType.easeInOutQuad)
				.setUseEstimatedTime(true);

			yield return ltDesc.GetEnumerator();

			confirmationGroup.blocksRaycasts = false;

            ConfirmDialogShown = false;

			// Cleared so the next dialog's buttons carry only the actions added for it.
			confirmButton.onClick.RemoveAllListeners();
			cancelButton.onClick.RemoveAllListeners();

            // Runs last, after the dialog is hidden and its listeners are gone.
            onDismissed?.Invoke();

			yield break;
		}

		private void SFXSliderChanged(float f)
		{
            SFXVolume = f;
		}

		private void MusicSliderChanged(float f)
		{
            MusicVolume = f;
		}

        private void VoiceSliderChanged(float f)
        {
            VoiceVolume = f;
        }

		private void PopulateCounts()
		{
			// Counts are read once per Enter and do not update while the menu is open.
			familyCountText.text = dataStore.TotalPortraitsUnlocked().ToString();
			puzzleCountText.text = dataStore.TotalPuzzlePiecesFound().ToString();
		}

		private void PopulateScreenInfo()
		{
			// Screen.resolutions can list one size at several refresh rates, so entries are
			// de-duplicated by width and height. Given 1280x720@60, 1280x720@144 and 1920x1080@60
			// with the current size 1920x1080, the list becomes [1280x720, 1920x1080] and the
			// index is 1.
			var resolutions = Screen.resolutions;
			var cur = Screen.currentResolution;

			uniqueResolutions.Clear();

			resolutionIdx = -1;

			for (var i = 0; i < resolutions.Length; ++i)
			{
				var resolution = resolutions[i];
				var key = new Vector2Int(resolution.width, resolution.height);

				if (!uniqueResolutions.Contains(key))
				{
					uniqueResolutions.Add(key);

					if (cur.width == resolution.width && cur.height == resolution.height)
					{
						resolutionIdx = uniqueResolutions.Count - 1;
					}
				}
			}

			if (resolutionIdx == -1)
			{
				// If the current size is not in the list, the last entry is selected.
				resolutionIdx = uniqueResolutions.Count - 1;
			}

			fullScreen = Screen.fullScreen;

			// Rebuilding discards any choices that were staged but not applied.
			displayOptionsChanged = false;

			UpdateResolutionStrings();
		}

		private void UpdateResolutionStrings()
		{
			var v = uniqueResolutions[resolutionIdx];

			resolutionText.text = $"{v.x} x {v.y}";
			fullscreenText.text = fullScreen ? "Full-Screen" : "Windowed";
		}

		private void PushResolutionSettings()
		{
			var v = uniqueResolutions[resolutionIdx];

            // 60 is passed as the preferred refresh rate. The full-screen flag is then also set
            // directly on Screen.
            Screen.SetResolution(v.x, v.y, fullScreen, 60);
			Screen.fullScreen = fullScreen;
        }
    }
}
