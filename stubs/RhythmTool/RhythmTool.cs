// Stand-in for RhythmTool (audio analysis and rhythm events package): features, tracks, rhythm data, targets, analyses.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RhythmTool
{
    public class Feature
    {
        public float timestamp;
    }

    public class Onset : Feature
    {
        public float strength;
    }

    public class Value : Feature
    {
        public float value;
    }

    /// <summary>A named list of features, kept in timestamp order.</summary>
    public abstract class Track
    {
        public string name;

        public abstract int count { get; }

        public abstract Type featureType { get; }

        /// <summary>Adds the features whose timestamp lies in [start, end) to the list.</summary>
        public abstract void GetFeatures(List<Feature> features, float start, float end);
    }

    public class Track<T> : Track where T : Feature
    {
        private readonly List<T> _features = new List<T>();

        public Track(string name = "")
        {
            this.name = name;
        }

        public override int count => _features.Count;

        public override Type featureType => typeof(T);

        public T this[int index] => _features[index];

        public void Add(T feature)
        {
            int i = _features.Count;
            while (i > 0 && _features[i - 1].timestamp > feature.timestamp)
            {
                i--;
            }
            _features.Insert(i, feature);
        }

        public override void GetFeatures(List<Feature> features, float start, float end)
        {
            foreach (T feature in _features)
            {
                if (feature.timestamp >= start && feature.timestamp < end)
                {
                    features.Add(feature);
                }
            }
        }
    }

    public class RhythmData : ScriptableObject
    {
        public AudioClip audioClip;
        public List<Track> tracks = new List<Track>();

        /// <summary>The first track of features T, with the given name when one is given.</summary>
        public Track<T> GetTrack<T>(string name = null) where T : Feature
        {
            foreach (Track track in tracks)
            {
                if (track is Track<T> typed && (name == null || track.name == name))
                {
                    return typed;
                }
            }
            return null;
        }
    }

    public abstract class RhythmTarget : ScriptableObject
    {
        public abstract void Process(RhythmData rhythmData, float start, float end);

        public abstract void Reset(RhythmData rhythmData, float time);
    }

    /// <summary>Calls registered actions with the features that fall in each processed span.</summary>
    public class RhythmEventProvider : RhythmTarget
    {
        private class Entry
        {
            public Type type;
            public Delegate action;
            public string trackName;
            public Action<Feature> invoke;
        }

        private readonly List<Entry> _entries = new List<Entry>();
        private readonly List<Feature> _buffer = new List<Feature>();

        public void Register<T>(Action<T> action) where T : Feature
        {
            Register(action, null);
        }

        public void Register<T>(Action<T> action, string trackName) where T : Feature
        {
            _entries.Add(new Entry { type = typeof(T), action = action, trackName = trackName, invoke = f => action((T)f) });
        }

        public void Unregister<T>(Action<T> action) where T : Feature
        {
            Unregister(action, null);
        }

        public void Unregister<T>(Action<T> action, string trackName) where T : Feature
        {
            _entries.RemoveAll(e => e.type == typeof(T) && e.trackName == trackName && Equals(e.action, action));
        }

        public override void Process(RhythmData rhythmData, float start, float end)
        {
            if (rhythmData == null)
            {
                return;
            }

            foreach (Entry entry in _entries.ToArray())
            {
                foreach (Track track in rhythmData.tracks)
                {
                    if (track == null || (entry.trackName != null && track.name != entry.trackName))
                    {
                        continue;
                    }

                    _buffer.Clear();
                    track.GetFeatures(_buffer, start, end);
                    foreach (Feature feature in _buffer)
                    {
                        if (entry.type.IsInstanceOfType(feature))
                        {
                            entry.invoke(feature);
                        }
                    }
                }
            }
        }

        public override void Reset(RhythmData rhythmData, float time)
        {
        }
    }

    /// <summary>
    /// In this stub the player only holds its data and targets; it plays nothing and never calls
    /// the targets, whereas RhythmTool's player drives its targets as the audio plays.
    /// </summary>
    public class RhythmPlayer : MonoBehaviour
    {
        public RhythmData rhythmData;
        public List<RhythmTarget> targets = new List<RhythmTarget>();
    }

    /// <summary>An analysis run frame by frame over a clip; its track is named by its name.</summary>
    public abstract class Analysis : MonoBehaviour
    {
        protected int sampleRate;
        protected int frameSize;
        protected int hopSize;

        public int frameIndex { get; private set; }

        public Track track { get; protected set; }

        public virtual void Initialize(int sampleRate, int frameSize, int hopSize)
        {
            this.sampleRate = sampleRate;
            this.frameSize = frameSize;
            this.hopSize = hopSize;
            frameIndex = 0;
        }

        public virtual void Process(float[] samples, float[] magnitude, int frameIndex)
        {
            this.frameIndex = frameIndex;
        }

        public virtual void PostProcess()
        {
        }

        public float FrameIndexToSeconds(int frameIndex)
        {
            return (float)frameIndex * hopSize / sampleRate;
        }
    }

    public abstract class Analysis<T> : Analysis where T : Feature
    {
        public new Track<T> track => (Track<T>)base.track;

        public override void Initialize(int sampleRate, int frameSize, int hopSize)
        {
            base.Initialize(sampleRate, frameSize, hopSize);
            base.track = new Track<T>(name);
        }
    }

    public static class Util
    {
        /// <summary>Index of the largest value in [start, end); start when the range is empty.</summary>
        public static int MaxIndex(float[] buffer, int start, int end)
        {
            int index = start;
            for (int i = start + 1; i < end; i++)
            {
                if (buffer[i] > buffer[index])
                {
                    index = i;
                }
            }
            return index;
        }

        /// <summary>Mean of buffer[start..end).</summary>
        public static float Mean(float[] buffer, int start, int end)
        {
            float sum = 0;
            for (int i = start; i < end; i++)
            {
                sum += buffer[i];
            }
            return end > start ? sum / (end - start) : 0;
        }
    }

    /// <summary>Draws nothing; counts the calls so a host can see the tracks were drawn.</summary>
    public static class TrackDrawer
    {
        public static int DrawCalls;

        public static void Draw(Track track, Rect rect, float start, float end)
        {
            DrawCalls++;
        }
    }
}
