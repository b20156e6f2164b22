/*
 * A Fungus command that fades a CharacterActor out through CharacterActor.Hide. It registers
 * itself with CommandExtensions before the fade and signals completion from Hide's callback. With
 * waitUntilFinished the block continues from that callback; otherwise it continues right away.
 * Terminate cancels the fade through the actor.
 */
using UnityEngine;

using Fungus;

namespace ZalnoFen
{
    /// <summary>
    /// Hides a character actor.
    /// </summary>
    [CommandInfo("_ZalnoFen", 
                 "Character Actor: Hide",
                 "Hides a character actor. These are normally scene objects starting with an underscore, like _Luci.")]
    [AddComponentMenu("")]
    [ExecuteInEditMode]
    public class CharacterActorHide : DiscreteCommand
    {
        [Tooltip("Sprite object to be brought up")]
        public CharacterActor actor;

        [Tooltip("Wait until the fade has finished before executing the next command")]
        public bool waitUntilFinished;

        [Tooltip("In seconds; if > 0, fade between two images")]
        public FloatData _duration = new FloatData(0f);

        /// <summary>
        /// Shorthand for disabling animations via top-level settings.
        /// </summary>
        private float Duration
        {
            // PreventAnimations forces 0, which sends Hide down its instant path.
            get { return (CommandExtensions.PreventAnimations ? 0 : _duration.Value); }
        }

        [Tooltip("Ease type of the crossfade for the image going out, if eligible for crossfade")]
        public LeanTweenType _fadeOutEase = LeanTweenType.easeInQuad;

        private ITransitionDescription transitionDescription;

        public override void OnEnter()
        {
            // With no actor, the block continues and the command is never registered as running.
            if (actor == null)
            {
                Continue();
                return;
            }

            this.SignalCommandStarted();
            // For a zero duration Hide runs this callback before returning, so the field ends up
            // holding the returned completed description rather than null.
            transitionDescription = actor.Hide(Duration, _fadeOutEase, 
                () => { this.SignalCommandComplete(); transitionDescription = null; if (waitUntilFinished) Continue(); });

            if (!waitUntilFinished)
                Continue();
        }

        public override void OnStopExecuting()
        {
            base.OnStopExecuting();
        }

        public override string GetSummary()
        {
            if (actor == null)
                return "Error: character actor not selected!";

            return actor.name + " will hide over " + Duration + "s";
        }

        public override Color GetButtonColor()
        {
            return new Color32(221, 184, 169, 255);
        }

        #region Terminatable
        public override void Terminate()
        {
            // The cancel has an effect only while this description is still the actor's current
            // transition.
            if (transitionDescription != null && !transitionDescription.IsComplete)
                actor.CancelTransition(transitionDescription);
        }
        #endregion
    }
}
