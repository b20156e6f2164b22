/*
 * Main menu state. On its first entry it plays the opening video with the menu hidden. The intro
 * music starts shortly after playback begins, and the menu fades in when the video ends or is
 * clicked away. Later entries skip the video and fade the menu in with the looping theme. Buttons
 * act through the state machine and the loading state, and the options state opens over the menu
 * without replaying anything. In demo mode, entry wipes the data store, and an idle timer sends
 * the game back to the ident state after attractModeTimeoutTime seconds with no input.
 */
using System.Collections;
using ZalnoFen;
using ZalnoFen.Audio;
using ZalnoFen.Serialization;
using ZalnoFen.StateMachine;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace NorlaNia
{
    public class NorlaNiaMainMenu : AsyncStateBehaviour
    {
        /// <summary>
        /// Per instance, so only the first Enter of this component plays the opening video; every
        /// later entry takes the short fade-in path.
        /// </summary>
        private bool firstTime = true;

        /// <summary>
        /// Seconds with no mouse movement and no key held, in demo mode only, before the menu
        /// returns to the ident state.
        /// </summary>
        [SerializeField]
        private float attractModeTimeoutTime = 60f;

        [SerializeField]
        private CursorManager cursorManager;

        [SerializeField]
        private RenderTexture renderTexture;

        [SerializeField]
        private CanvasGroup contentRoot;

        [SerializeField]
        private SaveDepot saveDepot;

        [SerializeField]
        private NorlaNiaDataStore dataStore;

        [SerializeField]
        private Conductor bgmConductor;

        [SerializeField]
        private GameObject charCreatorButtonRoot;

        [SerializeField]
        private GameObject continueButtonRoot;

        [SerializeField]
        private GameObject newGameButtonRoot;

        [SerializeField]
        private GameObject quitButtonRoot;

        [SerializeField]
        private VideoPlayer openingVideoPlayer;

        [SerializeField]
        private RawImage videoRawImage;

        private bool startedIntroBit;

        /// <summary>
        /// Keeps the end-of-video event and a click from running DismissVideo twice, and pauses the
        /// idle timer while true.
        /// </summary>
        private bool dismissingVideo;

        /// <summary>
        /// Set once playback time passes zero, so the raw image fade-up starts only once per video.
        /// </summary>
        private bool fadedInIntroVid;

        private Vector3 lastMousePos;

        /// <summary>
        /// Squared mouse distance since the previous frame; it is only compared against zero.
        /// </summary>
        private float mouseMovement;

        private float attractModeTimer = 0f;

        public override IEnumerator Enter(IAsyncState lastState)
        {
            // Clearing the previous scene makes the next game-scene transition from the menu use
            // the loading state's default fade.
            NorlaNiaStateMachine.Instance.LoadingState.ClearPreviousSceneData();

            attractModeTimer = 0f;

            // The character creator button appears only in debug builds, and the quit button is
            // hidden in demo mode.
            charCreatorButtonRoot.SetActive(Debug.isDebugBuild);
            quitButtonRoot.SetActive(!NorlaNiaStateMachine.DemoMode);
            
            // Demo mode wipes persistent and transient data on every entry and offers only New
            // Game. Otherwise a GetPlaythrough result of -1 counts as no save, and exactly one of
            // Continue and New Game is shown.
            if(NorlaNiaStateMachine.DemoMode)
            {
                lastMousePos = Input.mousePosition;
                
                dataStore.ClearPersistent();
                dataStore.ClearTransient();

                continueButtonRoot.gameObject.SetActive(false);
                newGameButtonRoot.gameObject.SetActive(true);
            }
            else
            {
                // Check to see if we have :
                // -> a save
                continueButtonRoot.gameObject.SetActive(dataStore.GetPlaythrough() != -1);
                
                // -> no existing save
                newGameButtonRoot.gameObject.SetActive(dataStore.GetPlaythrough() == -1);
            }

            // Check if we're reentering from the options menu
            if(lastState is NorlaNiaOptionsState)
            {
                  // Options opens over the menu, so coming back only re-enables input. Exit's
                  // options branch likewise only disables it, and the video handlers stay
                  // attached.
                  EnableInteraction();
                  yield break;
            }

            fadedInIntroVid = false;

            if(firstTime)
            {
                firstTime = false;

                // Stop followed by Prepare resets the player before playback is requested.
                openingVideoPlayer.Stop();
                openingVideoPlayer.Prepare();
                Debug.Log("Video stopped!");

                cursorManager.Visible = false;
                
                // The render texture is filled black so no stale frame shows. The raw image also
                // starts transparent and is faded up in Update once playback time passes zero.
                renderTexture.ColorFill(Color.black);
                fadedInIntroVid = false;

                startedIntroBit = false;
                contentRoot.alpha = 0f;
    
                // Both handlers are removed in Exit, except when leaving for options.
                openingVideoPlayer.started += OpeningVideoPlayer_Started;
                openingVideoPlayer.loopPointReached += OpeningVideoPlayer_LoopPointReached;

                gameObject.SetActive(true);

                videoRawImage.color = new Color(1f, 1f, 1f, 0f);

                Debug.Log("Video play requested!");
                openingVideoPlayer.Play();
            }
            else
            {
                // Otherwise, if we came from the ident, wait for it to exit before we progress
                if(lastState is RalleRenIdentState)
                {
                    // Coming from the ident, the menu waits for the ident's Exit to finish before
                    // fading in.
                    yield return NorlaNiaStateMachine.Instance.WaitForLastStateExit();
                }

                contentRoot.alpha = 0f;
                openingVideoPlayer.gameObject.SetActive(false);

                // Later entries go straight to the looping theme with a 0.5 s crossfade.
                bgmConductor.TransitionTo("MainThemeLoop", 0.5f, LeanTweenType.easeInQuad, LeanTweenType.easeOutQuad);

                gameObject.SetActive(true);

                yield return LeanTween.alphaCanvas(contentRoot, 1f, 0.5f).GetEnumerator();

                EnableInteraction();
            }
        }

        public override IEnumerator Exit(IAsyncState nextState)
        {
            attractModeTimer = 0f;

            if(nextState is NorlaNiaOptionsState)
            {
                DisableInteraction();
                yield break;
            }

            openingVideoPlayer.started -= OpeningVideoPlayer_Started;
            openingVideoPlayer.loopPointReached -= OpeningVideoPlayer_LoopPointReached;

            // The menu's own exit waits until the incoming state has finished entering.
            yield return NorlaNiaStateMachine.Instance.WaitForNewStateEnter();

            yield return base.Exit(nextState);
        }

        /// <summary>
        /// Advances the playthrough count, drops transient data and saves to the game-over path. It
        /// then returns through the loading state to this menu. The data store's own Save runs from
        /// the completion callback passed to that transition.
        /// </summary>
        public void GameOver()
        {
            dataStore.IncrementPlaythrough();
            dataStore.ClearTransient();

            saveDepot.Save(ScenePathing.GAMEOVER_PATH);

            NorlaNiaStateMachine.Instance.LoadingState.TransitionThroughAndUnload(NorlaNiaStateMachine.Instance.MainMenuState, force: false, () =>
            {
                dataStore.Save("", null);
            });
        }

        public override void Update()
        {
            // Only runs while this menu is the current state and no transition is under way.
            if(NorlaNiaStateMachine.Instance.State is NorlaNiaMainMenu && !NorlaNiaStateMachine.Instance.IsTransitioning)
            {
                // The fade waits for time > 0, not just a Play request, so the image is brought
                // from transparent to white over 0.25 s only once frames are coming.
                if(!fadedInIntroVid && openingVideoPlayer.isPlaying && openingVideoPlayer.time > 0)
                {
                    fadedInIntroVid = true;
                    LeanTween.color(videoRawImage.rectTransform, Color.white, 0.25f);
                }
                else if(NorlaNiaStateMachine.DemoMode && !openingVideoPlayer.isPlaying && !dismissingVideo)
                {
                    // Any mouse movement or held key resets the timer; otherwise frame time adds
                    // up. Example: with the default 60 s and no input, the ident transition is
                    // requested on the first frame the total passes 60.
                    mouseMovement = (Input.mousePosition - lastMousePos).sqrMagnitude;
                    lastMousePos = Input.mousePosition;

                    if(Mathf.Approximately(mouseMovement, 0) && !Input.anyKey)
                    {
                        attractModeTimer += Time.deltaTime;
                    }
                    else
                    {
                        attractModeTimer = 0f;
                    }

                    if(attractModeTimer > attractModeTimeoutTime)
                    {
                        NorlaNiaStateMachine.Instance.TransitionToState(NorlaNiaStateMachine.Instance.IdentState);
                    }
                }
            }
        }

        private void OpeningVideoPlayer_Started(VideoPlayer source)
        {
            Debug.Log("MainMenu OpeningVideoPlayer_Started");
            StartCoroutine(WaitToStartIntroMusic());
        }

        /// <summary>
        /// Waits one frame and 0.35 s after playback starts, then allows input and cuts the intro
        /// theme in with a zero-length transition.
        /// </summary>
        private IEnumerator WaitToStartIntroMusic()
        {
            yield return null;
            yield return new WaitForSeconds(0.35f);

            EnableInteraction();
            bgmConductor.TransitionTo("MainThemeInitial", 0f, LeanTweenType.easeInQuad, LeanTweenType.easeOutQuad);
        }

        private void OpeningVideoPlayer_LoopPointReached(VideoPlayer source)
        {
            if(!dismissingVideo)
            {
                StartCoroutine(DismissVideo());
            }
        }

        private IEnumerator DismissVideo()
        {
            // Checked again here because both OnIntroVideoClicked and the loop-point handler start
            // this coroutine.
            if(dismissingVideo)
            {
                yield break;
            }

            dismissingVideo = true;

            // If the video has ended or is within 1 s of its end, the menu is shown at once and
            // only the image fades out over 1 s. Otherwise raycasts are blocked, the music stops
            // while the image fades over 1 s, and then the loop theme starts as the menu fades in
            // over 1 s. Example: a click at 10 s of a 30 s video takes the second path; at 29.5 s
            // it takes the first.
            if(!openingVideoPlayer.isPlaying || openingVideoPlayer.length - openingVideoPlayer.time < 1)
            {
                contentRoot.alpha = 1f;
                yield return LeanTween.color(videoRawImage.rectTransform, new Color(1f, 1f, 1f, 0f), 1f).GetEnumerator();
                
                videoRawImage.gameObject.SetActive(false);
            }
            else
            {
                contentRoot.blocksRaycasts = false;

                bgmConductor.StopAll(1f, LeanTweenType.easeInQuad, null);
                yield return LeanTween.color(videoRawImage.rectTransform, new Color(1f, 1f, 1f, 0f), 1f).GetEnumerator();

                videoRawImage.gameObject.SetActive(false);

                bgmConductor.TransitionTo("MainThemeLoop", 1f, LeanTweenType.easeInQuad, LeanTweenType.easeOutQuad);
                yield return LeanTween.alphaCanvas(contentRoot, 1f, 1f).GetEnumerator();

                contentRoot.blocksRaycasts = true;
            }

            // In both cases the player is stopped, the cursor shown and the idle timer restarted,
            // so attract mode counts from the end of the video.
            openingVideoPlayer.Stop();

            cursorManager.Visible = true;

            dismissingVideo = false;

            attractModeTimer = 0f;
        }
        
        public void OnCharCreatorClicked()
        {
            // Stops the menu music over 0.5 s and loads CharacterCreator through the loading
            // state.
            bgmConductor.StopAll(0.5f, LeanTweenType.easeInQuad, null);
            NorlaNiaStateMachine.Instance.LoadingState.TransitionToGameScene("CharacterCreator");
        }

        public void OnIntroVideoClicked()
        {
            // A click on the video only matters while it is playing and no dismissal is running.
            if(openingVideoPlayer.isPlaying && !dismissingVideo)
            {
                StartCoroutine(DismissVideo());
            }
        }

        public void OnResetClicked()
        {
            saveDepot.ClearTransient();
            saveDepot.ClearPersistent();
            UnityEngine.SceneManagement.SceneManager.LoadScene("GlobalUI");
        }

        public void OnOptionsClicked()
        {
            // Buttons act only while this menu is the current state and nothing is transitioning,
            // so clicks during a fade are ignored.
            if(!NorlaNiaStateMachine.Instance.IsTransitioning && NorlaNiaStateMachine.Instance.State.Equals(this))
            {
                NorlaNiaStateMachine.Instance.TransitionToState(NorlaNiaStateMachine.Instance.OptionsState);
            }
        }

        public void OnContinueClicked()
        {
            if(!NorlaNiaStateMachine.Instance.IsTransitioning && NorlaNiaStateMachine.Instance.State.Equals(this))
            {
                // Without live save data, Continue falls back to starting a new game.
                if(dataStore.HasLiveSaveData())
                {
                    string path = saveDepot.GetScenePath();
                    NorlaNiaStateMachine.Instance.TransitionToScene(path);
                }
                else
                {
                    OnStartClicked();
                }
            }
        }

        public void OnStartClicked()
        {
            if(!NorlaNiaStateMachine.Instance.IsTransitioning && NorlaNiaStateMachine.Instance.State.Equals(this))
            {
                // Both branches reset the data store for a new game; demo mode starts at
                // LocationArcade and the full game at LocationIntro.
                if(NorlaNiaStateMachine.DemoMode)
                {
                    dataStore.InitializeNewGame();
                    NorlaNiaStateMachine.Instance.TransitionToScene("LocationArcade");
                }
                else
                {
                    // Pre-configure data store for first save
                    dataStore.InitializeNewGame();

                    // Begin game intro movie
                    NorlaNiaStateMachine.Instance.TransitionToScene("LocationIntro");
                }
            }
        }

        public void OnExitClicked()
        {
            Application.Quit();
        }
    }
}
