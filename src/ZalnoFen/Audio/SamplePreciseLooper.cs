/*
 * Loops an AudioSource's clip between two sample positions by polling rather than by
 * AudioSource.loop. Play starts the source and enables polling, and Stop disables it. While
 * playing, each Update and FixedUpdate checks the position. When the position reaches the loop
 * end, or when the loaded clip stops on its own, it jumps back to the loop start and plays again.
 */
using UnityEngine;

namespace ZalnoFen.Audio
{
    [RequireComponent(typeof(AudioSource))]
    public class SamplePreciseLooper : MonoBehaviour
    {
        [SerializeField] private int loopStartInSamples;
        /// <summary>
        /// A value of 0 means the end of the clip, resolved in Awake.
        /// </summary>
        [SerializeField] private int loopEndInSamples;

        private AudioSource audioSource;
        private AudioClip audioClip;
        private int samplePosition;
        private int lastLoopTerminus;
        private int sampleEnd;
        private bool playing;

        public bool Playing => playing;

        public int SamplePosition => samplePosition;

        public int LoopStartInSamples => loopStartInSamples;

        protected virtual void Awake() {
            audioSource = GetComponent<AudioSource>();
            audioClip = audioSource.clip;
            sampleEnd = audioClip.samples;
            if (loopEndInSamples == 0) {
                // One past the last sample, which timeSamples never reaches, so looping then
                // relies on the source stopping at the clip end. For example, a 44100-sample clip
                // gets an end of 44101.
                loopEndInSamples = sampleEnd + 1;
            }

            // Native looping is turned off so that reaching the clip end stops the source, which
            // the polling detects.
            audioSource.loop = false;
        }

        protected virtual void Update()
        {
            if (playing) {
                PushWhenAble();
            }
        }

        /// <summary>
        /// Polling in both update loops makes a check happen more often than in either one alone.
        /// </summary>
        protected virtual void FixedUpdate()
        {
            if (playing) {
                PushWhenAble();
            }
        }

        /// <summary>
        /// A null offset keeps the current position, while the default 0 restarts from the top.
        /// </summary>
        public void Play(int? offset = 0) {
            if (offset != null) {
                audioSource.timeSamples = offset.Value;
            }
            audioSource.Play();
            playing = true;
        }

        public void PlayFromStartLoop() {
            Play(LoopStartInSamples);
        }
        
        public virtual void Stop()
        {
            audioSource.Stop();
            playing = false;
        }

        public float volume {
            get => Volume;
            set => Volume = value;
        }
            
        public float Volume {
            get => audioSource.volume;
            set => audioSource.volume = value;
        }
            
        void PushWhenAble() {
            samplePosition = audioSource.timeSamples;
            // Restarts only for a fully loaded clip, so a source that is still loading is not
            // forced to play.
            if ((audioClip.loadState == AudioDataLoadState.Loaded && playing && !audioSource.isPlaying) || samplePosition >= loopEndInSamples) {
                lastLoopTerminus = samplePosition;
                if (!audioSource.isPlaying) {
                    audioSource.Play();
                }
                audioSource.timeSamples = loopStartInSamples;
            }
        }
    }
}
