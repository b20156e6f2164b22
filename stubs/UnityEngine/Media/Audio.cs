// Stand-in for UnityEngine's AudioSource, AudioClip, AudioDataLoadState and UnityEngine.Audio.AudioMixer
// (silent: only the play position moves; AudioClip.Create makes a clip of a length).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioDataLoadState
    {
        Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3
    }

    public sealed class AudioClip : Object
    {
        AudioClip()
        {
        }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0; } }
        public AudioDataLoadState loadState { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, loadState = AudioDataLoadState.Loaded };
        }

        public bool LoadAudioData()
        {
            loadState = AudioDataLoadState.Loaded;
            return true;
        }

        public bool UnloadAudioData()
        {
            loadState = AudioDataLoadState.Unloaded;
            return true;
        }
    }

    // Plays by unscaled time * pitch (Unity's audio ignores timeScale). isPlaying covers one-shots too.
    public sealed class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] float m_Volume = 1f;
        [SerializeField] float m_Pitch = 1f;
        [SerializeField] bool m_Loop;
        [SerializeField] bool m_PlayOnAwake = true;
        [SerializeField] int m_Priority = 128;
        [NonSerialized] double position;   // in samples of the clip
        [NonSerialized] bool playing, paused;
        readonly List<float> oneShots = new List<float>();   // seconds left

        public AudioClip clip
        {
            get { return m_Clip; }
            set
            {
                if (value != m_Clip)
                {
                    Stop();
                }
                m_Clip = value;
            }
        }

        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public int priority { get { return m_Priority; } set { m_Priority = value; } }

        public bool isPlaying { get { return !paused && (playing || oneShots.Count > 0); } }

        public float time
        {
            get { return m_Clip != null && m_Clip.frequency > 0 ? (float)(position / m_Clip.frequency) : 0; }
            set { position = m_Clip != null ? Math.Max(0, Math.Min(value * (double)m_Clip.frequency, m_Clip.samples)) : 0; }
        }

        public int timeSamples
        {
            get { return (int)position; }
            set { position = m_Clip != null ? Math.Max(0, Math.Min(value, m_Clip.samples)) : 0; }
        }

        bool Live { get { return enabled && gameObject.activeInHierarchy; } }

        // Starts from the set position; a source already playing starts over.
        public void Play()
        {
            // A null clip or an inactive source just returns here, without the warning Unity logs
            // when asked to play a disabled source.
            if (m_Clip == null || !Live)
            {
                return;
            }
            if (playing && !paused)
            {
                position = 0;
            }
            m_Clip.LoadAudioData();
            playing = true;
            paused = false;
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        /// <summary>
        /// volumeScale is ignored, as the stub makes no sound; only the clip's length is queued so
        /// that isPlaying stays true until that time has passed.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null || !Live)
            {
                return;
            }
            oneShots.Add(clip.length);
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            position = 0;
            oneShots.Clear();
        }

        public void Pause()
        {
            if (playing || oneShots.Count > 0)
            {
                paused = true;
            }
        }

        public void UnPause()
        {
            paused = false;
        }

        void OnEnable()
        {
            if (m_PlayOnAwake)
            {
                Play();
            }
        }

        void OnDisable()
        {
            Stop();
        }

        void Update()
        {
            if (paused)
            {
                return;
            }
            // A negative pitch is treated as zero, so the position stands still, whereas Unity
            // plays the clip backwards at a negative pitch.
            float dt = Time.unscaledDeltaTime * Math.Max(0, m_Pitch);
            for (int i = oneShots.Count - 1; i >= 0; i--)
            {
                oneShots[i] -= dt;
                if (oneShots[i] <= 0)
                {
                    oneShots.RemoveAt(i);
                }
            }
            if (!playing || m_Clip == null)
            {
                return;
            }
            position += dt * m_Clip.frequency;
            if (position >= m_Clip.samples)
            {
                if (m_Loop && m_Clip.samples > 0)
                {
                    position %= m_Clip.samples;
                }
                else
                {
                    playing = false;
                    position = 0;
                }
            }
        }
    }
}

namespace UnityEngine.Audio
{
    // Stand-in: the exposed parameters are a dictionary; GetFloat succeeds for a parameter once it is set.
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> exposed = new Dictionary<string, float>();

        /// <summary>
        /// Any name is accepted and true returned, whereas Unity returns false for a name that is
        /// not an exposed parameter of the mixer.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            exposed[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return exposed.TryGetValue(name, out value);
        }
    }
}
