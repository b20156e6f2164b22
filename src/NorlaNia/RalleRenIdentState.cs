/*
 * A state in the async state machine that plays video clips into a render texture and then returns
 * to the main menu. Enter subscribes to the video player's started and loop-point events and Exit
 * unsubscribes them, so clips are only chained while this state is active. Arriving from the main
 * menu selects attract mode: a separate clip, a stop of the music conductor, a canvas fade, and a
 * skip back to the menu on input or left click. Otherwise the first clip plays, and when it ends
 * it cuts to a second clip whose end returns to the menu.
 */
using System.Collections;
using ZalnoFen;
using ZalnoFen.StateMachine;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;
using ZalnoFen.Audio;

namespace NorlaNia {
    [RequireComponent(typeof(AudioSource))]
    [RequireComponent(typeof(VideoPlayer))]
    public class RalleRenIdentState : AsyncStateBehaviour {
        /// <summary>
        /// Seconds for each fade of the video image in or out.
        /// </summary>
        const float FadeTime = 0.3333f;
        static readonly Color whiteClear = new Color(1, 1, 1, 0);
        #pragma warning disable
        [SerializeField]
        private CursorManager cursorManager;
        [SerializeField]
        private RenderTexture renderTexture;
        [SerializeField]
        private RawImage videoImage;
        [SerializeField]
        private VideoClip ralleRenClip;
        [SerializeField]
        private VideoClip calnozoClip;
        [SerializeField]
        private VideoClip attractModeClip;
        [SerializeField]
        private Conductor bgmConductor;
        #pragma warning restore
        CanvasGroup canvasGroup;
        CanvasGroup CanvasGroup { get { return canvasGroup ? canvasGroup : (canvasGroup = GetComponent<CanvasGroup>()); } }
        AudioSource audioSource;
        AudioSource AudioSource { get { return audioSource ? audioSource : (audioSource = GetComponent<AudioSource>()); } }
        VideoPlayer videoPlayer;
        VideoPlayer VideoPlayer { get { return videoPlayer ? videoPlayer : (videoPlayer = GetComponent<VideoPlayer>()); } }
        /// <summary>
        /// attractMode is fixed in Enter from the previous state. dismissing is set once the final
        /// fade begins, so Update cannot request a second menu transition.
        /// </summary>
        bool attractMode;
        bool dismissing;
        public bool AttractMode { get { return attractMode; } }

        float VideoImageAlpha {
            get { return videoImage.color.a; }
            set {
                var c = videoImage.color;
                c.a = value;
                videoImage.color = c;
            }
        }

        protected override void Awake() {
        }

        public void ForceActivate() {
        }

        /// <summary>
        /// Clears the clip and hides the object, but unlike Exit it leaves the event handlers
        /// subscribed and the cursor hidden.
        /// </summary>
        public void ForceDeactivate() {
            VideoPlayer.clip = null;
            gameObject.SetActive(false);
        }

        public override IEnumerator Enter(IAsyncState lastState) {
            attractMode = lastState is NorlaNiaMainMenu;
            dismissing = false;

            // Reading the VideoPlayer property here fills the videoPlayer field, which the next
            // line uses directly; keep these two lines in this order.
            VideoPlayer.started += VideoPlayer_Started;
            videoPlayer.loopPointReached += VideoPlayer_LoopPointReached;
            // The image starts transparent and the render texture black, so no stale frame is
            // visible before WaitForActualStart fades the image in.
            VideoImageAlpha = 0;

            cursorManager.Visible = false;
            renderTexture.ColorFill(Color.black);

            if (!AttractMode) {
                CanvasGroup.alpha = 1;
                VideoPlayer.clip = ralleRenClip;
                gameObject.SetActive(true);
            } else { // Attract mode special
                // play attract mode stuff
                CanvasGroup.alpha = 0;
                VideoPlayer.clip = attractModeClip;
                gameObject.SetActive(true);

                // switch over bgmConductor state to this state
                bgmConductor.StopAll(0.5f, LeanTweenType.easeInQuad);
                // Enter does not continue to playback until the half-second canvas fade-in has
                // finished.
                yield return LeanTween.alphaCanvas(CanvasGroup, 1f, 0.5f).GetEnumerator();
            }

            // Playback starts only here, after the clip is assigned and the object is active.
            VideoPlayer.Play();
            EnableInteraction();
        }

        /// <summary>
        /// Unsubscribes first, so a loop point reached during the fade-out cannot chain another
        /// clip. In attract mode the canvas fades out over one second before the clip is cleared
        /// and the cursor restored.
        /// </summary>
        public override IEnumerator Exit(IAsyncState nextState) {
            VideoPlayer.started -= VideoPlayer_Started;
            videoPlayer.loopPointReached -= VideoPlayer_LoopPointReached;

            if (AttractMode) {
                yield return LeanTween.alphaCanvas(CanvasGroup, 0f, 1f).GetEnumerator();
            }

            VideoPlayer.clip = null;
            gameObject.SetActive(false);
            cursorManager.Visible = true;
        }

        /// <summary>
        /// Skips to the main menu only in attract mode, only while this is the current state and no
        /// transition is in progress, and not once WeDone has begun.
        /// </summary>
        public override void Update() {
            if (NorlaNiaStateMachine.Instance.State is RalleRenIdentState &&
                !NorlaNiaStateMachine.Instance.IsTransitioning &&
                !dismissing &&
                AttractMode &&
                (InputDown || Input.GetMouseButtonDown(0))
            ) {
                // return to main menu
                NorlaNiaStateMachine.Instance.TransitionToState(NorlaNiaStateMachine.Instance.MainMenuState);
            }
        }

        /// <summary>
        /// Polls each frame until playback time exceeds epsilon, then fades the image to opaque
        /// white over FadeTime without waiting for the tween to finish.
        /// </summary>
        IEnumerator WaitForActualStart() {
            // wait until the video player time is nonzero
            while (VideoPlayer.time <= Mathf.Epsilon)
                yield return null;

            // fade in the video image
            LeanTween.color(videoImage.rectTransform, new Color(1, 1, 1, 1), FadeTime);
        }

        /// <summary>
        /// Fades the image out and blanks the render texture before playing the second clip, so
        /// that clip does not open on the first clip's last frame; its started event fades the
        /// image back in.
        /// </summary>
        IEnumerator CutToCalnoZo() {
            yield return LeanTween.color(videoImage.rectTransform, whiteClear, FadeTime).GetEnumerator();
            renderTexture.ColorFill(Color.black);
            VideoPlayer.clip = calnozoClip;
            VideoPlayer.Play();
        }

        /// <summary>
        /// Sets dismissing before the first yield, so input during the fade cannot trigger another
        /// transition. Outside attract mode, a one-second hold follows the fade before the
        /// transition.
        /// </summary>
        IEnumerator WeDone() {
            dismissing = true;
            yield return LeanTween.color(videoImage.rectTransform, whiteClear, FadeTime).GetEnumerator();
            if (!AttractMode) {
                yield return new WaitForSeconds(1);
            }
            renderTexture.ColorFill(Color.black);
            NorlaNiaStateMachine.Instance.TransitionToState(NorlaNiaStateMachine.Instance.MainMenuState);
        }

        /// <summary>
        /// Chooses the next step by which clip just ended: the first clip cuts to the second, and
        /// the second clip or the attract clip ends the state. Any other clip only logs an error.
        /// </summary>
        private void VideoPlayer_LoopPointReached(VideoPlayer source) {
            Debug.Log("VideoPlayer_LoopPointReached: " + VideoPlayer.clip.name);
            if (VideoPlayer.clip == calnozoClip) {
                // pillow fight clip ended with no interruption
                StartCoroutine(WeDone());
            } else if (VideoPlayer.clip == ralleRenClip) {
                // we are at the end of the small but clip
                StartCoroutine(CutToCalnoZo());
            } else if (VideoPlayer.clip == attractModeClip) {
                // At the end of attract mode, are we technically done?
                StartCoroutine(WeDone());
            } else {
                Debug.LogError("So uh who is done playing anyway??");
            }
        }

        private void VideoPlayer_Started(VideoPlayer source) {
            Debug.Log("VideoPlayer_Started: " + VideoPlayer.clip.name);
            StartCoroutine(WaitForActualStart());
        }
    }
}
