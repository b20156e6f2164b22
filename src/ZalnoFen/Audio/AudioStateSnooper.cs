/*
 * Exposes read-only values from the AudioSource on the same object, fetching the component on
 * first use and reusing it afterwards.
 */
using UnityEngine;

namespace ZalnoFen.Audio {
    [RequireComponent(typeof(AudioSource))]
    public class AudioStateSnooper : MonoBehaviour {
        private AudioSource audioSource;
        private AudioSource AudioSource {
            get {
                // Unity's overloaded null check also treats a destroyed component as missing, so
                // the lookup runs again.
                if (!audioSource) {
                    return audioSource = GetComponent<AudioSource>();
                } else {
                    return audioSource;
                }
            }
        }

        public float Time { get { return AudioSource.time; } }
        public int TimeSamples { get { return AudioSource.timeSamples; } }
        public bool IsPlaying { get { return AudioSource.isPlaying; } }
        public float Volume { get { return AudioSource.volume; } }
        public int Priority { get { return AudioSource.priority; } }
    }
}
