using System.Collections.Generic;
using SonicBloom.Koreo;
using UnityEngine;

namespace NorlaNia.GleeClub
{
    /// <summary>
    /// A lane that the rhythm game's events travel down: takes the events whose text names it,
    /// spawns a note for each as its time comes near and clears notes that have passed.
    /// </summary>
    public class LaneController : MonoBehaviour
    {
        [Tooltip("The event texts this lane takes.")]
        [SerializeField]
        private List<string> matchedPayloads = new List<string>();

        [Tooltip("Where notes spawn, in units before the target.")]
        [SerializeField]
        private float spawnDistance = 5f;

        private RhythmGameController gameController;
        private readonly List<KoreographyEvent> laneEvents = new List<KoreographyEvent>();
        private readonly Queue<NoteObject> trackedNotes = new Queue<NoteObject>();
        private int pendingEventIdx;

        public void Initialize(RhythmGameController controller)
        {
            gameController = controller;
        }

        public bool DoesMatchTrackName(string payload)
        {
            return matchedPayloads.Contains(payload);
        }

        public void AddEventToLane(KoreographyEvent evt)
        {
            laneEvents.Add(evt);
        }

        /// <summary>Drops the events of an earlier round, so the lane holds only the round being played.</summary>
        public void ClearEvents()
        {
            laneEvents.Clear();
            Restart();
        }

        public void Restart()
        {
            pendingEventIdx = 0;
            while (trackedNotes.Count > 0)
            {
                trackedNotes.Dequeue().Clear();
            }
        }

        void Update()
        {
            if (gameController == null)
            {
                return;
            }

            // Notes at the front of the queue that are past their window go back to the pool.
            while (trackedNotes.Count > 0 && trackedNotes.Peek().IsNoteMissed())
            {
                trackedNotes.Dequeue().Clear();
            }

            // A note spawns when the music is within the time it takes to travel the lane.
            int spawnSamples = (int)(spawnDistance / gameController.NoteSpeed * gameController.SampleRate);
            int currentTime = gameController.DelayedSampleTime;
            while (pendingEventIdx < laneEvents.Count && laneEvents[pendingEventIdx].StartSample < currentTime + spawnSamples)
            {
                NoteObject note = gameController.GetFreshNoteObject();
                note.Initialize(laneEvents[pendingEventIdx], this, gameController);
                trackedNotes.Enqueue(note);
                pendingEventIdx++;
            }
        }
    }
}
