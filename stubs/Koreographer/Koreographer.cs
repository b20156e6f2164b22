// Stand-in for SonicBloom Koreographer's Koreographer: loaded koreographies and event callbacks fired as music time passes.
using System.Collections.Generic;
using UnityEngine;

namespace SonicBloom.Koreo
{
    public delegate void KoreographyEventCallback(KoreographyEvent koreoEvent);

    public class Koreographer : MonoBehaviour
    {
        static Koreographer instance;

        [SerializeField] private List<Koreography> loadedKoreography = new List<Koreography>();
        [Tooltip("Events reach their callbacks this many seconds after the music passes them.")]
        [SerializeField] private float eventDelayInSeconds;

        readonly Dictionary<string, List<KoreographyEventCallback>> callbacks = new Dictionary<string, List<KoreographyEventCallback>>();
        readonly List<(Koreography koreo, string eventID, KoreographyEvent evt, float due)> delayQueue =
            new List<(Koreography, string, KoreographyEvent, float)>();

        /// <summary>The scene's Koreographer; one is made if the scene has none.</summary>
        public static Koreographer Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<Koreographer>();
                    if (instance == null)
                    {
                        instance = new GameObject("Koreographer").AddComponent<Koreographer>();
                    }
                }
                return instance;
            }
        }

        internal static void ResetStatics()
        {
            instance = null;
        }

        public float EventDelayInSeconds
        {
            get { return eventDelayInSeconds; }
            set { eventDelayInSeconds = value; }
        }

        void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }
        }

        void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        public void LoadKoreography(Koreography koreo)
        {
            if (koreo != null && !loadedKoreography.Contains(koreo))
            {
                loadedKoreography.Add(koreo);
            }
        }

        public Koreography GetKoreographyAtIndex(int index)
        {
            return index >= 0 && index < loadedKoreography.Count ? loadedKoreography[index] : null;
        }

        public void RegisterForEvents(string eventID, KoreographyEventCallback callback)
        {
            if (!callbacks.TryGetValue(eventID, out var list))
            {
                callbacks[eventID] = list = new List<KoreographyEventCallback>();
            }
            list.Add(callback);
        }

        public void UnregisterForEvents(string eventID, KoreographyEventCallback callback)
        {
            if (callbacks.TryGetValue(eventID, out var list))
            {
                list.Remove(callback);
            }
        }

        /// <summary>Drops the delayed events of this koreography that have not fired yet.</summary>
        public void FlushDelayQueue(Koreography koreo)
        {
            delayQueue.RemoveAll(d => d.koreo == koreo);
        }

        /// <summary>Called by the music player: the music of koreo went from fromSample to toSample (exclusive).</summary>
        internal void ProcessKoreography(Koreography koreo, int fromSample, int toSample)
        {
            koreo.SetLatestSampleTime(toSample);
            if (toSample <= fromSample) return;
            foreach (KoreographyTrackBase track in koreo.Tracks.ToArray())
            {
                if (track == null || track.EventID == null || !callbacks.ContainsKey(track.EventID)) continue;
                foreach (KoreographyEvent evt in track.EventsBetween(fromSample, toSample))
                {
                    if (eventDelayInSeconds > 0f)
                    {
                        delayQueue.Add((koreo, track.EventID, evt, Time.unscaledTime + eventDelayInSeconds));
                    }
                    else
                    {
                        Fire(track.EventID, evt);
                    }
                }
            }
        }

        void Fire(string eventID, KoreographyEvent evt)
        {
            if (!callbacks.TryGetValue(eventID, out var list)) return;
            foreach (KoreographyEventCallback callback in list.ToArray())
            {
                callback(evt);
            }
        }

        void Update()
        {
            while (delayQueue.Count > 0 && delayQueue[0].due <= Time.unscaledTime)
            {
                var next = delayQueue[0];
                delayQueue.RemoveAt(0);
                Fire(next.eventID, next.evt);
            }
        }
    }
}
