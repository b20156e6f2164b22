// Stand-in for SonicBloom Koreographer's Koreography, tracks, events and payloads (data built in code).
using System.Collections.Generic;
using UnityEngine;

namespace SonicBloom.Koreo
{
    public interface IPayload
    {
    }

    public class TextPayload : IPayload
    {
        public string TextVal { get; set; }
    }

    public class KoreographyEvent
    {
        public int StartSample { get; set; }
        public int EndSample { get; set; }
        public IPayload Payload { get; set; }

        public string GetTextValue()
        {
            var text = Payload as TextPayload;
            return text != null && text.TextVal != null ? text.TextVal : string.Empty;
        }
    }

    public abstract class KoreographyTrackBase : ScriptableObject
    {
        readonly List<KoreographyEvent> events = new List<KoreographyEvent>();

        public string EventID { get; set; }

        /// <summary>Adds an event, keeping the events ordered by StartSample.</summary>
        public bool AddEvent(KoreographyEvent addEvent)
        {
            if (addEvent == null || events.Contains(addEvent)) return false;
            int i = events.Count;
            while (i > 0 && events[i - 1].StartSample > addEvent.StartSample) i--;
            events.Insert(i, addEvent);
            return true;
        }

        public List<KoreographyEvent> GetAllEvents()
        {
            return new List<KoreographyEvent>(events);
        }

        /// <summary>Events whose span [StartSample, EndSample] meets [fromSample, toSample).</summary>
        internal List<KoreographyEvent> EventsBetween(int fromSample, int toSample)
        {
            return events.FindAll(e => e.StartSample < toSample && Mathf.Max(e.StartSample, e.EndSample) >= fromSample);
        }
    }

    public class KoreographyTrack : KoreographyTrackBase
    {
    }

    public class Koreography : ScriptableObject
    {
        readonly List<KoreographyTrackBase> tracks = new List<KoreographyTrackBase>();
        int sampleRate = 44100;
        int latestSampleTime;

        public int SampleRate
        {
            get { return sampleRate; }
            set { sampleRate = value; }
        }

        public bool AddTrack(KoreographyTrackBase track)
        {
            if (track == null || tracks.Contains(track)) return false;
            tracks.Add(track);
            return true;
        }

        public KoreographyTrackBase GetTrackAtIndex(int index)
        {
            return index >= 0 && index < tracks.Count ? tracks[index] : null;
        }

        internal List<KoreographyTrackBase> Tracks
        {
            get { return tracks; }
        }

        /// <summary>The sample time the player last reported for this koreography.</summary>
        public int GetLatestSampleTime()
        {
            return latestSampleTime;
        }

        /// <summary>Back to the start: the next update processes from sample 0.</summary>
        public void ResetTimings()
        {
            latestSampleTime = 0;
        }

        internal void SetLatestSampleTime(int sampleTime)
        {
            latestSampleTime = sampleTime;
        }
    }
}
