/*
 * A Fungus command that asks the Conductor behind a proxy plug to stop all music, with an optional
 * fade. A missing plug or Conductor lets the block continue at once. Otherwise StopAll's callback
 * continues the block when waitUntilFinished is set; without waiting, the block continues
 * immediately. Terminate does nothing.
 */
using UnityEngine;

using Fungus;
using ZalnoFen.Audio;

namespace ZalnoFen
{
    [CommandInfo("_ZalnoFen",
                 "Conductor: Stop",
                 "Stops the music played by the Conductor.")]
    [AddComponentMenu("")]
    [ExecuteInEditMode]
    public class ConductorStop : DiscreteCommand
    {
        [Tooltip("Audio source to start playing")]
        public ConductorProxyPlug conductor;

        [Tooltip("Wait until the fade has finished before executing the next command")]
        public bool waitUntilFinished;

        [Tooltip("In seconds; if > 0, fade the audio")]
        public FloatData _duration = new FloatData(0f);

        /// <summary>
        /// Shorthand for disabling animations via top-level settings.
        /// </summary>
        private float Duration
        {
            // PreventAnimations forces 0, so the stop is immediate.
            get { return (CommandExtensions.PreventAnimations ? 0 : _duration.Value); }
        }

        [Tooltip("Ease type of the crossfade for the image going out, if eligible for crossfade")]
        public LeanTweenType _fadeOutEase = LeanTweenType.linear;

        public override void OnEnter()
        {
            if ( conductor == null )
            {
                Continue();
                return;
            }

            Conductor targetConductor = conductor.Conductor;
            // Unity's bool conversion also treats a destroyed Conductor as missing.
            if ( ! targetConductor )
            {
                Continue();
                return;
            }

            targetConductor.StopAll(Duration, _fadeOutEase, 
                () => 
                {
                    // Continues from the callback only when waiting; otherwise Continue was
                    // already called after StopAll.
                    if (waitUntilFinished)
                        Continue();
                });

            if (!waitUntilFinished)
                Continue();
        }

        public override void OnStopExecuting()
        {
            base.OnStopExecuting();
        }

        public override string GetSummary()
        {
            if (conductor == null)
                return "Error: sprite is not part of a Conductor!";

            // The summary names the plug object, not the Conductor.
            return conductor.name + " will stop over " + Duration + "s";
        }

        public override Color GetButtonColor()
        {
            return new Color32(221, 130, 221, 255);
        }

        #region Terminatable
        public override void Terminate()
        {
            
        }
        #endregion
    }
}
