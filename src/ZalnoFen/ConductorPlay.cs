/*
 * A Fungus command that makes a Conductor switch to the audio source behind a proxy plug. The
 * Conductor is found on the source's GameObject or its parents. OnEnter hands it the source,
 * duration, eases, an optional starting sample and a callback that continues the block when
 * waitUntilFinished is set. Awake preloads the clip's audio data in play mode. OnEnter does not
 * call SignalCommandStarted, and Terminate does nothing.
 */
using UnityEngine;
using Fungus;
using ZalnoFen.Audio;

namespace ZalnoFen
{
    [CommandInfo("_ZalnoFen", 
                 "Conductor: Change Music",
                 "Changes the music played by the Conductor.")]
    [AddComponentMenu("")]
    [ExecuteInEditMode]
    public class ConductorPlay : DiscreteCommand
    {
        [Tooltip("Audio source to start playing")]
        public AudioSourceProxyPlug audioSourcePlug;

        [Tooltip("Crossfade in parallel (checked)? Or fade down then fade up (unchecked)?"), HideInInspector]
        public bool crossfade;

        [Tooltip("Wait until the fade has finished before executing the next command")]
        public bool waitUntilFinished;

        [Tooltip("Inherit current sample position from playing audio source?")]
        public bool inheritSamplePosition;

        [Tooltip("In seconds; if > 0, cause transition between two tracks")]
        public FloatData _duration = new FloatData(0f);

        /// <summary>
        /// Shorthand for disabling animations via top-level settings.
        /// </summary>
        private float Duration
        {
            get { return (CommandExtensions.PreventAnimations ? 0 : _duration.Value); }
        }

        [Tooltip("Ease type of the crossfade for the music coming in, if eligible for crossfade")]
        public LeanTweenType _fadeInEase = LeanTweenType.linear;

        [Tooltip("Ease type of the crossfade for the music going out, if eligible for crossfade")]
        public LeanTweenType _fadeOutEase = LeanTweenType.linear;

        public AudioSource AudioSource
		{
            get
			{
                if (audioSourcePlug == null) return null;
                // Null when no plug is assigned; otherwise whatever the plug resolves to, which
                // may itself be null.
                return audioSourcePlug.AudioSource;
			}
		}

        public Conductor ConductorForSource
		{
            get
			{
                if (AudioSource == null ) return null;
                // GetComponentInParent checks the source's own GameObject first, then its
                // ancestors.
                return AudioSource.GetComponentInParent<Conductor>();
			}
		}

        protected virtual void Awake()
		{
            // Edit-mode instances and commands without a plug skip preloading.
            if (!Application.isPlaying || !audioSourcePlug)
                return;
            if ( ! AudioSource )
			{
                Debug.Log("Could not get audio source for plug " + audioSourcePlug.PortName);
                return;
            }
            AudioClip clip = AudioSource.clip;
            // Only unloaded clips are loaded, so clips that are already loading or loaded are left
            // alone. The log reports the real time the call took.
            if ( clip && clip.loadState == AudioDataLoadState.Unloaded )
			{
                
                float loadStart = Time.realtimeSinceStartup;
                clip.LoadAudioData();
                Debug.LogFormat("Preload for {0} took {1} seconds", clip.name, Time.realtimeSinceStartup - loadStart);
			}
		}

        public override void OnEnter()
        {
            Conductor targetConductor = ConductorForSource;
            // A missing source or conductor lets the block continue without touching the music.
            if (ConductorForSource == null)
            {
                Continue();
                return;
            }

            int? samplePosition = null;
            if (inheritSamplePosition)
            {
                int samples = targetConductor.CurrentSamplePosition;
                // -1 is treated as no current position, and samplePosition stays null.
                if (samples != -1)
                {
                    samplePosition = samples;
                }
            }
            
            targetConductor.TransitionTo(AudioSource, Duration, _fadeInEase, _fadeOutEase,
                () =>
                {
                    if (waitUntilFinished)
                        Continue();
                },
                samplePosition);

            // Without waiting, the block moves on while the music transition proceeds.
            if (!waitUntilFinished)
                Continue();
        }

        public override void OnStopExecuting()
        {
            base.OnStopExecuting();
        }

        public override string GetSummary()
        {
            if (AudioSource == null)
                return "Error: No audio source selected";
            if (ConductorForSource == null)
                return "Error: sprite is not part of a Conductor!";

            // Uses Duration, so the summary shows 0s while PreventAnimations is on.
            return ConductorForSource.name + " will play " + AudioSource.name + " over " + Duration + "s";
        }

        public override Color GetButtonColor()
        {
            return new Color32(221, 130, 221, 255);
        }

        #region Terminatable
        /// <summary>
        /// Early termination leaves the music transition running.
        /// </summary>
        public override void Terminate()
        {
        }
        #endregion
    }
}
