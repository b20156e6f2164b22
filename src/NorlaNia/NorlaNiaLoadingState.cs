/*
 * Loading screen shown between scenes. TransitionToGameScene records the previous and target
 * SceneData and picks one transition before handing off to the base class: the trolly approach
 * video, the curtain, the ending fade, or the default fade with a loading icon. Enter and Exit
 * then branch on the chosen flag to show and hide the matching visuals, so the flags must be set
 * before Enter runs. The trolly path depends on the loopPointReached handler setting videoDone,
 * which both Enter and Exit poll. The static Visible is true from the start of Enter until the end
 * of Exit.
 */
using System.Collections;
using NaughtyAttributes;
using ZalnoFen;
using ZalnoFen.Audio;
using ZalnoFen.StateMachine;
using ZalnoFen.StateMachine.VN;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using System;

namespace NorlaNia
{
    public class NorlaNiaLoadingState : VNLoadingState
    {
        /// <summary>
        /// Holds the target of the transition before last. TransitionToGameScene shifts SceneData
        /// into it on each call, and ClearPreviousSceneData and TransitionThroughAndUnload set it
        /// to null.
        /// </summary>
        public SceneData PreviousSceneData { get; internal set; }
        public SceneData SceneData { get; internal set; }

        /// <summary>
        /// Static, so other code can ask whether a loading screen is up without holding a reference
        /// to this state.
        /// </summary>
        public static bool Visible { get; private set; }

        [SerializeField]
        private Conductor droneConductor;

        [SerializeField]
        private Image backingImg;

        [SerializeField]
        private Animator curtainAnimator;

        [SerializeField]
        private Image curtainImage;

        [SerializeField]
        private RawImage screenShotRaw;

        [SerializeField]
        private RawImage trollyVideoRoot;

        [SerializeField]
        private GameObject loadingIconRoot;

        [SerializeField]
        private RenderTexture videoRenderTex;

        [BoxGroup("Sounds")]
        [SerializeField]
        private AudioSource audioSource;

        [BoxGroup("Sounds")]
        [SerializeField]
        private AudioClip curtainCloseSFX;

        [BoxGroup("Sounds")]
        [SerializeField]
        private AudioClip curtainOpenFX;

        /// <summary>
        /// At most one of these three flags is true, because TransitionToGameScene resets all three
        /// and sets one in an if/else chain. Enter checks trolly, game and ending in turn; Exit
        /// treats ending the same as the default fade.
        /// </summary>
        public bool UseEndingTransition { get; private set; }

        public bool UseGameTransition { get; private set; }
        
        public bool UseTrollyTransition { get; private set; }
        
        /// <summary>
        /// Found by name under trollyVideoRoot in TransitionToGameScene; when no child matches,
        /// UseTrollyTransition is dropped back to false.
        /// </summary>
        private VideoPlayer trollyApproachVideoPlayer;

        /// <summary>
        /// Set only by the loopPointReached handler; Enter and Exit poll it each frame while
        /// waiting for the approach video.
        /// </summary>
        private bool videoDone;
        public string PreviousSceneName
        {
            get
            {
                // Null before any transition and after the previous data has been cleared.
                return PreviousSceneData?.sceneName;
            }
        }
        
        private GameObject curtainRoot
        {
            get
            {
                return curtainImage.gameObject;
            }
        }

        public void CueCurtainCloseSFX()
        {
            audioSource.PlayOneShot(curtainCloseSFX);
        }

        public void CueCurtainOpenSFX()
        {
            audioSource.PlayOneShot(curtainOpenFX);
        }

        public void ClearPreviousSceneData()
        {
            // The main menu calls this on entry. Every From... check needs a previous scene, so
            // the next transition then takes the default fade.
            PreviousSceneData = null;
        }

        protected override void Awake()
        {
            base.Awake();
        }

        public override IEnumerator Enter(IAsyncState lastState)
        {
            Visible = true;

            if(NorlaNiaGameScene.Instance)
            {
                NorlaNiaGameScene.Instance.SerializeIfNeeded();
            }

            // The cursor stays hidden for the whole loading screen and is shown again at the start
            // of Exit; a missing manager only logs a warning.
            if(CursorManager.Instance)
            {
                CursorManager.Instance.Visible = false;
            }
            else
            {
                Debug.LogWarning("No cursor manager available!");
            }

            // Opaque black backing by default; the game branch makes it transparent so the curtain
            // is what covers the screen.
            backingImg.color = new Color(0f, 0f, 0f, 1f);
            // The video was prepared in TransitionToGameScene. Enter waits until it is ready,
            // steps it forward one frame, plays it, fades the canvas in over 0.25 s, and then
            // waits for the video to end before stopping the drone audio.
            if(UseTrollyTransition)
            {
                videoDone = false;

                curtainRoot.SetActive(false);
                
                while(!trollyApproachVideoPlayer.isPrepared)
                {
                    yield return null;
                }
                trollyApproachVideoPlayer.StepForward();
                trollyApproachVideoPlayer.Play();

                trollyVideoRoot.enabled = true;

                yield return LeanTween.alphaCanvas(RootCanvasGroup, 1f, 0.25f).GetEnumerator();

                // Enter does not finish until loopPointReached has set videoDone.
                while(!videoDone)
                {
                    yield return null;
                }

                droneConductor.StopAll(0.25f, LeanTweenType.easeInQuad, null);
            }
            else if(UseGameTransition)
            {
                droneConductor.StopAll(0.25f, LeanTweenType.easeInQuad, null);

                backingImg.color = new Color(0f, 0f, 0f, 0f);
                curtainRoot.SetActive(true);
                curtainRoot.GetComponent<Image>().enabled = true;
                trollyVideoRoot.enabled = false;

                loadingIconRoot.SetActive(false);
                screenShotRaw.gameObject.SetActive(false);
                
                RootCanvasGroup.alpha = 1f;
                gameObject.SetActive(true);

                curtainAnimator.SetTrigger("Immediate");
                curtainAnimator.SetBool("Visible", true);
    
                EnableInteraction();
            }
            else if(UseEndingTransition)
            {
                droneConductor.StopAll(0.5f, LeanTweenType.easeInQuad, null);

                curtainRoot.SetActive(false);
                trollyVideoRoot.enabled = false;

                RootCanvasGroup.alpha = 0f;
                gameObject.SetActive(true);

                loadingIconRoot.SetActive(false);
                screenShotRaw.gameObject.SetActive(false);
                
                EnableInteraction();

                yield return LeanTween.alphaCanvas(RootCanvasGroup, 1f, 0.5f).GetEnumerator();
            }
            else
            {
                // Default path: the canvas fades from 0 to 1 over 0.5 s with the loading icon
                // shown.
                droneConductor.StopAll(0.5f, LeanTweenType.easeInQuad, null);

                curtainRoot.SetActive(false);
                trollyVideoRoot.enabled = false;

                RootCanvasGroup.alpha = 0f;
                gameObject.SetActive(true);

                loadingIconRoot.SetActive(true);
                screenShotRaw.gameObject.SetActive(false);
                
                EnableInteraction();
                
                yield return LeanTween.alphaCanvas(RootCanvasGroup, 1f, 0.5f).GetEnumerator();
            }
        }

        public override IEnumerator Exit(IAsyncState nextState)
        {
            if(CursorManager.Instance)
            {
                CursorManager.Instance.Visible = true;
            }
            else
            {
                Debug.LogWarning("No cursor manager available!");
            }

            // Waits again for videoDone in case Exit starts before the video has ended. It then
            // removes the handler that TransitionToGameScene added, so a later transition does not
            // stack a second subscription, fades out over 0.5 s and stops the player.
            if(UseTrollyTransition)
            {
                while(!videoDone)
                {
                    yield return null;
                }

                trollyApproachVideoPlayer.loopPointReached -= TrollyApproachVideoPlayer_loopPointReached;

                yield return LeanTween.alphaCanvas(RootCanvasGroup, 0f, 0.5f).GetEnumerator();

                trollyApproachVideoPlayer.Stop();

                DisableInteraction();
                gameObject.SetActive(false);
            }
            else if(UseGameTransition)
            {
                // After a half-second hold, the Visible flag is cleared and the coroutine waits
                // until animator layer 0 reports the CURTAIN-IMAGE-WAIT state before hiding the
                // object.
                yield return new WaitForSeconds(0.5f);

                curtainAnimator.SetBool("Visible", false);

                while(!curtainAnimator.GetCurrentAnimatorStateInfo(0).IsName("CURTAIN-IMAGE-WAIT"))
                {
                    yield return null;
                }

                gameObject.SetActive(false);

                yield return null;

                screenShotRaw.texture = null;
            }
            else
            {
                yield return new WaitForSeconds(0.5f);

                yield return LeanTween.alphaCanvas(RootCanvasGroup, 0f, 0.5f).GetEnumerator();

                DisableInteraction();
                
                gameObject.SetActive(false);
            }

            Visible = false;
        }

        public override void Update()
        {
            bool transitioning = NorlaNiaStateMachine.Instance.IsTransitioning;
        }

        public override void TransitionThroughAndUnload(IAsyncState targetState, bool force = false, Action completeListener = null)
        {
            // Clears both records. The next TransitionToGameScene then copies a null SceneData
            // into PreviousSceneData, no From... check can match, and the default fade is used.
            PreviousSceneData = null;
            SceneData = null;

            base.TransitionThroughAndUnload(targetState, force, completeListener);
        }

        public override void TransitionToGameScene(string sceneName, bool force = false, Action<float> progressListener = null, Action completeListener = null)
        {
            // Every call starts with all flags false, so a flag from the last transition cannot
            // carry over.
            UseEndingTransition = false;
            UseGameTransition = false;
            UseTrollyTransition = false;

            // Example: an Environment scene with hasTrollyApproach going to a SubwayCar scene
            // gives the trolly path. Environment or Intro going to Game, or Game to Game, gives
            // the curtain. Ending to Ending gives the fade without an icon. Anything else,
            // including a load with no previous data, gives the default.
            PreviousSceneData = SceneData;
            SceneData = NorlaNiaStateMachine.Instance.GetSceneData(sceneName);

            if(FromLocationToTrollyWithApproach)
            {
                UseTrollyTransition = true;

                // The player is a child of trollyVideoRoot named exactly after the previous
                // scene's sceneName, so each approach location needs such a child.
                trollyApproachVideoPlayer = trollyVideoRoot.transform.Find(PreviousSceneData.sceneName)?.GetComponent<VideoPlayer>();
                if(trollyApproachVideoPlayer)
                {
                    videoDone = false;
                    trollyApproachVideoPlayer.loopPointReached += TrollyApproachVideoPlayer_loopPointReached;

                    loadingIconRoot.SetActive(false);

                    // The screen is switched on at zero alpha so the player can prepare while
                    // unseen; Enter fades it in once isPrepared is true.
                    RootCanvasGroup.alpha = 0f;
                    gameObject.SetActive(true);

                    trollyApproachVideoPlayer.Prepare();
                }
                else
                {
                    // With no player found, all three flags are false, so Enter and Exit fall
                    // through to the default branch.
                    Debug.LogErrorFormat("Could not find trolly approach video player with name {0}; bailing!", PreviousSceneData.sceneName);
                    UseTrollyTransition = false;
                }
            }
            else if(FromLocationToGame || FromGameToGame)
            {
                UseGameTransition = true;
            }
            else if(FromEndingToEnding)
            {
                UseEndingTransition = true;
            }

            // The flags and scene data are settled before the base call, since Enter and Exit read
            // them.
            base.TransitionToGameScene(sceneName, force, progressListener, completeListener);
        }

        private void TrollyApproachVideoPlayer_loopPointReached(VideoPlayer source)
        {
            videoDone = true;
        }

        /// <summary>
        /// Each From... property is false while either record is null, so these only match once two
        /// scenes have been recorded since the last clear.
        /// </summary>
        public bool FromEndingToEnding
        {
            get
            {
                return 
                    PreviousSceneData != null &&
                    SceneData != null && 
                    PreviousSceneData.sceneType == SceneType.Ending &&
                    SceneData.sceneType == SceneType.Ending;
            }
        }

        /// <summary>
        /// Also needs the previous scene's hasTrollyApproach. It is checked first in
        /// TransitionToGameScene.
        /// </summary>
        public bool FromLocationToTrollyWithApproach
        {
            get
            {
                return 
                    PreviousSceneData != null &&
                    SceneData != null && 
                    PreviousSceneData.sceneType == SceneType.Environment &&
                    SceneData.sceneType == SceneType.SubwayCar &&
                    PreviousSceneData.hasTrollyApproach;
            }
        }

        /// <summary>
        /// Intro counts as a location here, so leaving the intro for a Game scene uses the curtain.
        /// </summary>
        public bool FromLocationToGame
        {
            get
            {
                return 
                    PreviousSceneData != null &&
                    SceneData != null && 
                    (PreviousSceneData.sceneType == SceneType.Environment || PreviousSceneData.sceneType == SceneType.Intro) &&
                    SceneData.sceneType == SceneType.Game;
            }
        }

        public bool FromGameToGame
        {
            get
            {
                return 
                    PreviousSceneData != null &&
                    SceneData != null && 
                    PreviousSceneData.sceneType == SceneType.Game &&
                    SceneData.sceneType == SceneType.Game;
            }
        }
    }
}
