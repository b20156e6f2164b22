// Stand-in for Fungus's WriterAudio: plays a writer's sound effect or voiceover on an AudioSource.
using UnityEngine;

namespace Fungus
{
    public class WriterAudio : MonoBehaviour, IWriterListener
    {
        [SerializeField] protected float volume = 1f;
        [SerializeField] protected bool loop = true;
        [SerializeField] protected AudioSource targetAudioSource;
        [SerializeField] protected AudioClip soundEffect;

        protected bool playingVoiceover;

        protected virtual AudioSource Source
        {
            get
            {
                if (targetAudioSource == null)
                {
                    targetAudioSource = GetComponent<AudioSource>();
                    if (targetAudioSource == null)
                    {
                        targetAudioSource = gameObject.AddComponent<AudioSource>();
                    }
                }
                return targetAudioSource;
            }
        }

        protected virtual void Play(AudioClip clip, bool looping)
        {
            var source = Source;
            source.clip = clip;
            source.loop = looping;
            source.volume = volume;
            source.Play();
        }

        /// <summary>
        /// Empty in this stub; Fungus's WriterAudio plays its input sound on input when one is set.
        /// </summary>
        public virtual void OnInput() { }

        public virtual void OnStart(AudioClip audioClip)
        {
            if (playingVoiceover)
            {
                return;
            }
            var clip = audioClip != null ? audioClip : soundEffect;
            if (clip != null)
            {
                Play(clip, loop);
            }
        }

        public virtual void OnPause()
        {
            if (!playingVoiceover && targetAudioSource != null)
            {
                targetAudioSource.Stop();
            }
        }

        public virtual void OnResume() { }

        public virtual void OnEnd(bool stopAudio)
        {
            if (stopAudio && targetAudioSource != null)
            {
                targetAudioSource.Stop();
            }
            playingVoiceover = false;
        }

        /// <summary>
        /// Empty in this stub; in Fungus's beeps mode each written glyph plays one of the beep
        /// sounds.
        /// </summary>
        public virtual void OnGlyph() { }

        public virtual void OnVoiceover(AudioClip voiceOverClip)
        {
            playingVoiceover = true;
            Play(voiceOverClip, false);
        }
    }
}
