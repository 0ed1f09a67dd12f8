// Stand-in for UnityEngine.Playables and UnityEngine.Timeline (Unity engine, Timeline package): a director whose
// time runs with the frame loop, and a timeline of tracks and clips that a host builds.
using System;
using System.Collections.Generic;
using UnityEngine.Timeline;

namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused,
        Playing
    }

    public class PlayableAsset : ScriptableObject
    {
        /// <summary>Length in seconds; a timeline's is the end of its last clip.</summary>
        public virtual double duration => 0;
    }

    /// <summary>Plays its asset: while playing, time advances by each frame's deltaTime and holds at the asset's end (Hold wrap mode).</summary>
    public class PlayableDirector : Behaviour
    {
        public PlayableAsset playableAsset;
        public double time;
        public PlayState state { get; private set; } = PlayState.Paused;

        public PlayableDirector()
        {
            EngineLoop.Ticked += Tick;
        }

        public void Play() => state = PlayState.Playing;

        private void Tick(float deltaTime)
        {
            if (this == null)
            {
                EngineLoop.Ticked -= Tick;
                return;
            }
            if (state != PlayState.Playing || !isActiveAndEnabled)
            {
                return;
            }
            time += deltaTime;
            double end = playableAsset != null ? playableAsset.duration : 0;
            if (end > 0 && time > end)
            {
                time = end;
            }
        }
    }
}

namespace UnityEngine.Timeline
{
    using UnityEngine.Playables;

    public class TimelineAsset : PlayableAsset
    {
        private readonly List<TrackAsset> _tracks = new List<TrackAsset>();

        public override double duration
        {
            get
            {
                double end = 0;
                foreach (TrackAsset track in _tracks)
                {
                    foreach (TimelineClip clip in track.GetClips())
                    {
                        end = Math.Max(end, clip.end);
                    }
                }
                return end;
            }
        }

        public T CreateTrack<T>(string name = null) where T : TrackAsset
        {
            T track = CreateInstance<T>();
            track.name = name ?? typeof(T).Name;
            _tracks.Add(track);
            return track;
        }

        public IEnumerable<TrackAsset> GetOutputTracks() => _tracks;
    }

    public class TrackAsset : PlayableAsset
    {
        private readonly List<TimelineClip> _clips = new List<TimelineClip>();

        public IEnumerable<TimelineClip> GetClips() => _clips;

        /// <summary>Adds a clip playing asset, placed after the track's last clip.</summary>
        public TimelineClip CreateClip(Object asset, double duration)
        {
            var clip = new TimelineClip { asset = asset, duration = duration };
            foreach (TimelineClip other in _clips)
            {
                clip.start = Math.Max(clip.start, other.end);
            }
            _clips.Add(clip);
            return clip;
        }
    }

    public class AudioTrack : TrackAsset
    {
        public TimelineClip CreateClip(AudioClip clip)
        {
            var asset = CreateInstance<AudioPlayableAsset>();
            asset.clip = clip;
            asset.name = clip.name;
            return CreateClip(asset, clip.length);
        }
    }

    public class TimelineClip
    {
        public double start;
        public double clipIn;
        public double timeScale = 1;
        public double duration;
        public Object asset;

        public double end => start + duration;
    }

    public class AudioPlayableAsset : PlayableAsset
    {
        public AudioClip clip;

        public override double duration => clip != null ? clip.length : 0;
    }
}
