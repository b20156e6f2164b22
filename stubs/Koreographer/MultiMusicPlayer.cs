// Stand-in for SonicBloom Koreographer's MultiMusicPlayer: plays layered AudioSources and reports their time to the Koreographer.
using System.Collections.Generic;
using UnityEngine;

namespace SonicBloom.Koreo.Players
{
    public class MultiMusicPlayer : MonoBehaviour
    {
        [Tooltip("The song's Koreography; loaded into the Koreographer when the player wakes, starts, plays or stops.")]
        [SerializeField] private Koreography koreography;
        [Tooltip("Layers played together; the first one gives the music time. Empty: this object's AudioSources.")]
        [SerializeField] private List<AudioSource> audioSources = new List<AudioSource>();
        [Tooltip("Empty: Koreographer.Instance.")]
        [SerializeField] private Koreographer targetKoreographer;

        bool playing;
        float clockSeconds;   // music time when there is no AudioSource to follow

        Koreographer Target
        {
            get { return targetKoreographer != null ? targetKoreographer : Koreographer.Instance; }
        }

        List<AudioSource> Sources
        {
            get
            {
                if (audioSources.Count == 0)
                {
                    audioSources.AddRange(GetComponents<AudioSource>());
                }
                return audioSources;
            }
        }

        void Awake()
        {
            LoadSong();
        }

        void Start()
        {
            LoadSong();
        }

        // Loads the song's Koreography into the Koreographer (again harmless), so callers find it at index 0.
        void LoadSong()
        {
            if (koreography != null)
            {
                Target.LoadKoreography(koreography);
            }
        }

        /// <summary>Plays (or resumes) every layer from the current position.</summary>
        public void Play()
        {
            LoadSong();
            foreach (AudioSource source in Sources)
            {
                if (source != null) source.Play();
            }
            playing = true;
        }

        /// <summary>Stops every layer and rewinds to the start.</summary>
        public void Stop()
        {
            foreach (AudioSource source in Sources)
            {
                if (source != null) source.Stop();
            }
            playing = false;
            clockSeconds = 0f;
            LoadSong();
            if (koreography != null)
            {
                koreography.ResetTimings();
            }
        }

        void Update()
        {
            if (!playing || koreography == null) return;
            int rate = koreography.SampleRate;
            int from = koreography.GetLatestSampleTime();
            AudioSource source = Sources.Count > 0 ? Sources[0] : null;
            if (source == null)
            {
                clockSeconds += Time.unscaledDeltaTime;
                Target.ProcessKoreography(koreography, from, (int)(clockSeconds * rate));
                return;
            }
            int end = source.clip != null ? (int)(source.clip.length * rate) : int.MaxValue;
            if (!source.isPlaying)
            {
                // Paused from outside keeps its time; a clip that ran out is back at 0: finish its last events.
                if (source.time == 0f && from > 0)
                {
                    Target.ProcessKoreography(koreography, from, end);
                    playing = false;
                }
                return;
            }
            int now = (int)(source.time * rate);
            if (now < from && source.loop)
            {
                Target.ProcessKoreography(koreography, from, end);
                from = 0;
            }
            Target.ProcessKoreography(koreography, now < from ? now : from, now);
        }
    }
}
