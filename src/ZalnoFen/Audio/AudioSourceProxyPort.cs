/*
 * Wraps the sibling AudioSource so other code can find it by name through a static registry filled
 * in Awake. It also tracks how many times playback has wrapped around. DoEval copies the source's
 * load state, playing flag and positions into inspector fields at most once per frame. It counts a
 * loop whenever the sample position moves backwards while playing. Play and Stop go through a
 * SamplePreciseLooper when one sits on the same object, and otherwise go to the source itself.
 */
using System.Collections.Generic;
using UnityEngine;
using Elringus;

namespace ZalnoFen.Audio {
    [ExecuteInEditMode, RequireComponent(typeof(AudioSource))]
    public class AudioSourceProxyPort : MonoBehaviour {
        [SerializeField] protected string nameOverride;
        [SerializeField] protected bool preventUnload;
        [SerializeField] protected bool needsSpecialLoop;
        private AudioSource audioSource;
        private SamplePreciseLooper looper;
        /// <summary>
        /// Frame number of the last DoEval run, so the backward-position check compares one frame's
        /// sample with a later frame's sample.
        /// </summary>
        int lastEvalFrame;
        string registeredName;

        /// <summary>
        /// Shared across all instances; each port registers under its PortName in Awake and removes
        /// that entry in OnDestroy, so two ports with the same name throw on Add.
        /// </summary>
        private static Dictionary<string, AudioSourceProxyPort> mappings = new Dictionary<string, AudioSourceProxyPort>();

        /// <summary>
        /// Inspector mirrors of the source's state, written only by DoEval.
        /// </summary>
        [SerializeField, ReadOnly] AudioDataLoadState dataLoadState;
        [SerializeField, ReadOnly] bool isPlaying;
        [SerializeField, ReadOnly] int samplePosition;
        [SerializeField, ReadOnly] float timePosition;
        [SerializeField, ReadOnly] int loopCount;

        /// <summary>
        /// Returns null when no port is registered under that name.
        /// </summary>
        public static AudioSourceProxyPort GetByName(string name) {
            AudioSourceProxyPort port = null;
            mappings.TryGetValue(name, out port);
            return port;
        }

        public AudioSource AudioSource { get { return audioSource; } }
        public bool PreventUnload { get { return preventUnload; } }

        protected virtual void Awake() {
            audioSource = GetComponent<AudioSource>();
            looper = GetComponent<SamplePreciseLooper>();
            // Dictionary.Add throws on a duplicate name before registeredName is set, so OnDestroy
            // on the failed port leaves the other port's entry alone.
            mappings.Add(PortName, this);
            registeredName = PortName;
        }

        protected virtual void Update() {
            DoEval();
        }

        private void DoEval() {
            // Update and the LoopCount and TotalPlaySamplePosition getters all call this, and the
            // frame check makes every call after the first in a frame a no-op.
            if (lastEvalFrame != UnityEngine.Time.frameCount) {
                int previousSamplePosition = samplePosition;

                dataLoadState = audioSource.clip ? audioSource.clip.loadState : AudioDataLoadState.Unloaded;
                isPlaying = audioSource.isPlaying;
                samplePosition = audioSource.timeSamples;
                timePosition = audioSource.time;

                // Any backward move of timeSamples while playing counts as one wrap, for example
                // 47000 then 1200 gives one more loop, and a stopped source resets the count to 0.
                if (!isPlaying) {
                    loopCount = 0;
                } else if (samplePosition < previousSamplePosition) {
                    loopCount++;
                }

                lastEvalFrame = UnityEngine.Time.frameCount;
            }
        }

        protected virtual void OnDestroy() {
            if (registeredName != null) {
                mappings.Remove(registeredName);
            }
        }

        public virtual void Play() {
            // With a SamplePreciseLooper attached, playback goes through it from the position
            // already set instead of the source directly.
            if (!looper) {
                audioSource.Play();
            } else {
                looper.Play(null);
            }
        }

        public virtual void Stop() {
            if (!looper) {
                audioSource.Stop();
            } else {
                looper.Stop();
            }
        }
        // for usage with looper mode, stops the actual source rather than the normal stop behavior
        public virtual void RealStop() {
            audioSource.Stop();
        }

        public virtual int LoopCount {
            get { DoEval(); return loopCount; }
        }
        public virtual int TotalPlaySamplePosition {
            // Uses the live timeSamples rather than the cached copy, for example clip of 48000
            // samples, loopCount 2 and timeSamples 1000 give 97000, and with no clip only
            // timeSamples is returned.
            get { DoEval(); return (audioSource.clip ? loopCount * audioSource.clip.samples : 0) + audioSource.timeSamples; }
        }

        public virtual bool NeedsSpecialLoop {
            get { return needsSpecialLoop; }
        }

        public virtual float Volume {
            get { return audioSource.volume; }
            set { audioSource.volume = value; }
        }

        public virtual AudioClip Clip { get { return audioSource.clip; } }

        public virtual int TimeSamples {
            get { return audioSource.timeSamples; }
            set {
                audioSource.timeSamples = value;
            }
        }

        public virtual float Time {
            get { return audioSource.time; }
            set { audioSource.time = value; }
        }
        public virtual bool IsPlaying {
            get { return audioSource.isPlaying; }
        }

        public virtual string PortName {
            get {
                // Read in Awake to key the registry, and OnDestroy removes by registeredName, so a
                // later change here does not re-key the entry.
                if (!string.IsNullOrEmpty(nameOverride)) {
                    return nameOverride;
                }
                return name;
            }
        }
    }
}
