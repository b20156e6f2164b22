using SonicBloom.Koreo;
using UnityEngine;

namespace NorlaNia.GleeClub
{
    /// <summary>
    /// A note moving down its lane toward the lane's position, where its event's time falls.
    /// </summary>
    public class NoteObject : MonoBehaviour
    {
        private KoreographyEvent trackedEvent;
        private LaneController laneController;
        private RhythmGameController gameController;

        public void Initialize(KoreographyEvent evt, LaneController lane, RhythmGameController controller)
        {
            trackedEvent = evt;
            laneController = lane;
            gameController = controller;
            UpdatePosition();
        }

        void Update()
        {
            if (gameController == null)
            {
                return;
            }
            UpdatePosition();
        }

        void UpdatePosition()
        {
            // Units still to travel: the samples until the event, at the note speed.
            float samplesLeft = trackedEvent.StartSample - gameController.DelayedSampleTime;
            float unitsLeft = samplesLeft / gameController.SampleRate * gameController.NoteSpeed;
            transform.position = laneController.transform.position + Vector3.up * unitsLeft;
        }

        /// <summary>
        /// True once the music has passed the event by more than the hit window.
        /// </summary>
        public bool IsNoteMissed()
        {
            return gameController.DelayedSampleTime - trackedEvent.StartSample > gameController.HitWindowSampleWidth;
        }

        public void Clear()
        {
            gameController.ReturnNoteObjectToPool(this);
        }
    }
}
