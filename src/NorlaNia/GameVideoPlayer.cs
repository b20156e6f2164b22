/*
 * Plays VideoClips on a RawImage with optional alpha crossfades, and can run Fungus flowchart
 * blocks at chosen frames. A caller sets a clip, then yields on ShowPlayDismiss or
 * PlayWithCallbacksAsync. Either one prepares the VideoPlayer, plays, waits, then hides the image
 * and disables the player. VideoCued marks the span of such a run: WaitForFinish and
 * WaitForComplete wait on it, and the pause and resume methods do nothing outside it. Interrupt
 * lets InterruptPlayback end the ShowPlayDismiss wait early.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZalnoFen;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;
using Fungus;

namespace NorlaNia
{
    [RequireComponent(typeof(AudioSource))]
    [RequireComponent(typeof(RawImage))]
    [RequireComponent(typeof(VideoPlayer))]
    public class GameVideoPlayer : MonoBehaviour
    {
        public const float CrossfadeInTime = 0.333f;

        public const float CrossfadeOutTime = 0.3333f;

        public static GameVideoPlayer Instance { get; private set; }

        private AudioSource audioSource;
        /// <summary>
        /// Fetched lazily and cached. RequireComponent guarantees the component exists, and Unity's
        /// null check refetches it if the cached reference was destroyed.
        /// </summary>
        protected AudioSource AudioSource
        {
            get
            {
                if (!audioSource)
                    return audioSource = GetComponent<AudioSource>();
                return audioSource;
            }
        }

        private VideoPlayer videoPlayer;
        protected VideoPlayer VideoPlayer
        {
            get
            {
                if (!videoPlayer)
                    return videoPlayer = GetComponent<VideoPlayer>();
                return videoPlayer;
            }
        }

        private RawImage rawImage;
        protected RawImage RawImage
        {
            get
            {
                if (!rawImage)
                    return rawImage = GetComponent<RawImage>();
                return rawImage;
            }
        }
        
        [SerializeField]
        private RenderTexture renderTexture;

        public bool Prepared => VideoPlayer.isPrepared;
        public bool Playing => VideoPlayer.isPlaying;
        public bool Paused => VideoPlayer.isPaused;
        public int Frame => (int) VideoPlayer.frame;
        public int FrameCount => (int) VideoPlayer.frameCount;

        private bool VideoCued { get; set; }

        protected float ImageAlpha
        {
            get => RawImage.color.a;
            set => RawImage.LeanSetColorA(value);
        }

        /// <summary>
        /// Raised by InterruptPlayback. It is reset before and after the ShowPlayDismiss wait, so a
        /// stale request cannot cut short the next clip.
        /// </summary>
        protected bool Interrupt { get; set; }

        public void SetClip(VideoClip clip)
        {
            if (VideoPlayer.clip != clip)
            {
                VideoPlayer.clip = clip;
            }
        }

        public void Prepare()
        {
            VideoPlayer.enabled = true;
            if (!VideoPlayer.isPrepared)
            {
                VideoPlayer.Prepare();
            }
        }
        
        /// <summary>
        /// Polls isPrepared once per frame with no timeout. The loop only ends when preparation
        /// succeeds.
        /// </summary>
        public IEnumerator WaitForPrepare()
        {
            Prepare();
            while (!VideoPlayer.isPrepared)
            {
                yield return null;
            }
        }
        
        /// <summary>
        /// Returns WaitForPrepare's enumerator without running it. SetClip and enabling happen now,
        /// while Prepare is called only once the enumerator is iterated.
        /// </summary>
        public IEnumerator SetClipAndWaitForPrepare(VideoClip clip)
        {
            SetClip(clip);
            VideoPlayer.enabled = true;
            return WaitForPrepare();
        }

        /// <summary>
        /// waitForPrepare prepares here first. Either way, the inner ShowPlayDismiss calls Prepare
        /// again and waits on Prepared.
        /// </summary>
        public IEnumerator ShowPlayDismiss(VideoClip clip, bool crossfadeIn, bool crossfadeOut, bool waitForPrepare)
        {
            SetClip(clip);
            if (waitForPrepare)
            {
                VideoPlayer.enabled = true;
                if (!VideoPlayer.isPrepared)
                {
                    VideoPlayer.Prepare();
                }
                while (!VideoPlayer.isPrepared)
                {
                    yield return null;
                }
            }
            yield return StartCoroutine(ShowPlayDismiss(crossfadeIn, crossfadeOut));
        }

        public IEnumerator ShowPlayDismiss(bool crossfadeIn, bool crossfadeOut)
        {
            // VideoCued stays true from here until the cleanup at the end, which is what
            // WaitForFinish and the pause and resume methods key on.
            VideoCued = true;
            Interrupt = false;
            // The image is kept transparent while the clip prepares.
            ImageAlpha = 0f;

            VideoPlayer.enabled = true;
            VideoPlayer.Prepare();
            while(!Prepared)
            {
                yield return null;
            }
            
            VideoPlayer.isLooping = false;
            VideoPlayer.Play();
            // onPlayStarted fires right after Play is requested, before the image is enabled or
            // faded in.
            onPlayStarted.Invoke();
            RawImage.enabled = true;
            if(crossfadeIn)
            {
                ImageAlpha = 0f;
                // Yielding the tween's enumerator holds this coroutine until the fade-in finishes.
                yield return LeanTween.value(0f, 1f, CrossfadeInTime).setOnUpdate((float f) =>
                {
                    ImageAlpha = f;
                }).GetEnumerator();
            }

            // Forced to 1 whether or not a crossfade ran.
            ImageAlpha = 1f;
            Interrupt = false;
            // With crossfadeOut, waiting ends early so the fade overlaps the clip's tail. For
            // example, a 10 s clip stops waiting at 10 − 0.3333 ≈ 9.667 s. Without it, the wait
            // ends at 10 s.
            double videoLength = VideoPlayer.clip.length - (crossfadeOut ? CrossfadeOutTime : 0f);
            // Exits when playback stops, the end time is reached, or InterruptPlayback was called.
            while(VideoPlayer.isPlaying && VideoPlayer.time < videoLength && !Interrupt)
            {
                yield return null;
            }
            Interrupt = false;
            if(crossfadeOut)
            {
                yield return LeanTween.value(1f, 0f, CrossfadeInTime).setOnUpdate((float f) =>
                {
                    ImageAlpha = f;
                }).GetEnumerator();
            }
            // Cleanup runs before VideoCued is cleared, so anything waiting on VideoCued resumes
            // only after the image is hidden and the player is disabled.
            ImageAlpha = 0f;
            RawImage.enabled = false;
            VideoPlayer.enabled = false;
            VideoCued = false;
        }
        
        public IEnumerator WaitForFinish()
        {
            while (VideoCued)
            {
                yield return null;
            }
        }

        /// <summary>
        /// A Fungus block name to execute once playback reaches the given frame.
        /// </summary>
        [Serializable]
        public class CallbackData
        {
            public int frame;
            public string blockName;
        }

        [SerializeField] private Flowchart callbackFlowchart;
        [SerializeField] private CallbackData[] callbacks;
        public UnityEvent onPlayStarted;
        
        public void PlayWithCallbacks()
        {
            StartCoroutine(PlayWithCallbacksAsync());
        }

        public IEnumerator PlayWithCallbacksAsync()
        {
            // Because this is an iterator, the exception is thrown when iteration begins, for
            // example inside StartCoroutine, not when the method is called.
            if (!callbackFlowchart)
                throw new Exception("No flowchart provided for callbacks");

            // Fills renderTexture with black before the new clip's frames arrive.
            renderTexture.ColorFill(Color.black);
            // A sorted copy leaves the serialized array untouched and lets one pass fire the
            // callbacks in order. Frames {120, 30} fire 30 first, then 120. List.Sort is unstable,
            // so entries with equal frames may run in either order.
            var orderedCallbacks = new List<CallbackData>(callbacks);
            orderedCallbacks.Sort((c1, c2) => c1.frame.CompareTo(c2.frame));

            VideoCued = true;
            Interrupt = false;
            ImageAlpha = 0f;

            VideoPlayer.enabled = true;
            VideoPlayer.Prepare();
            while(!Prepared)
            {
                yield return null;
            }
            
            ImageAlpha = 1f;
            VideoPlayer.isLooping = false;
            VideoPlayer.Play();
            RawImage.enabled = true;

            Interrupt = false;

            foreach (var callback in orderedCallbacks)
            {
                // A callback whose frame is already at or behind the current frame fires without
                // waiting.
                while (VideoPlayer.frame < callback.frame)
                {
                    yield return null;
                }
            
                callbackFlowchart.ExecuteBlock(callback.blockName);

                // A block may call PauseForCallback. This loop holds back later callbacks until
                // the video is playing again.
                while (Paused)
                {
                    yield return null;
                }
            }

            var totalLength = VideoPlayer.clip.length;
            while (VideoPlayer.isPlaying)
            {
                yield return null;
            }
            ImageAlpha = 0f;
            RawImage.enabled = false;
            VideoPlayer.enabled = false;
            VideoCued = false;
        }
        
        /// <summary>
        /// Pauses and hides the image in the same frame. VideoCued stays true, so completion waits
        /// keep waiting through the pause.
        /// </summary>
        public void PauseForCallbackImmediate()
        {
            if(VideoCued)
            {
                VideoPlayer.Pause();
                ImageAlpha = 0f;
            }
        }
        
        public IEnumerator PauseForCallback()
        {
            return PauseForCallback(0.25f);
        }
        
        public IEnumerator PauseForCallback(float fadeTime)
        {
            if (!VideoCued)
                yield break;
            
            VideoPlayer.Pause();

            if (fadeTime <= 0f)
            {
                ImageAlpha = 0f;
                yield break;
            }
            
            // Fades the RawImage through its RectTransform and waits for the tween. A fadeTime of
            // 0 or less sets alpha at once instead.
            yield return LeanTween.alpha(RawImage.rectTransform, 0, fadeTime).GetEnumerator();
        }

        public IEnumerator ResumeVideo()
        {
            return ResumeVideo(0.25f);
        }
        
        public IEnumerator ResumeVideo(float fadeTime)
        {
            if (!VideoCued)
                yield break;
            
            // Play resumes from the paused position. The image then fades back to full alpha.
            VideoPlayer.Play();

            if (fadeTime <= 0f)
            {
                ImageAlpha = 1f;
                yield break;
            }
            
            yield return LeanTween.alpha(RawImage.rectTransform, 1, fadeTime).GetEnumerator();
            yield return null;
        }

        public void ResumeVideoImmediate()
        {
            if(VideoCued)
            {
                VideoPlayer.Play();
                ImageAlpha = 1f;
            }
        }
        
        public IEnumerator WaitForComplete()
        {
            while (VideoCued)
            {
                yield return null;
            }
        }
        
        /// <summary>
        /// Only sets the flag. The ShowPlayDismiss wait loop checks it each frame, and
        /// PlayWithCallbacksAsync does not read it.
        /// </summary>
        public void InterruptPlayback(bool animate)
        {
            Interrupt = true;
        }
        
        /// <summary>
        /// Starts hidden with the player disabled, so nothing shows until a play coroutine enables
        /// them. The prepareCompleted handler is virtual so subclasses can react to it.
        /// </summary>
        protected virtual void Awake()
        {
            Instance = this;
            ImageAlpha = 0f;
            RawImage.enabled = false;
            VideoPlayer.enabled = false;
            VideoPlayer.prepareCompleted += VideoPlayer_PrepareCompleted;
        }

        protected virtual void VideoPlayer_PrepareCompleted(VideoPlayer source)
        {
            
        }
    }
}
