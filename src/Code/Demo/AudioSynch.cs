/*
 * Drives RhythmTool targets from a PlayableDirector's time instead of from the RhythmPlayer's own
 * playback. Each Update maps director time to a song time using a clip start, clip-in, time scale
 * and duration. These come from the inspector or from the first timeline audio clip that plays the
 * rhythm data's audio clip. Small forward steps are processed as a [previous, current] window
 * while the director plays, or always if ProcessWhenDirectorPaused is set. Backward or oversized
 * steps reset every target and raise Reset instead. An event provider is created when none is
 * assigned, and SongEnded fires once when song time reaches the clip length.
 */
using System;
using System.Collections.Generic;
using RhythmTool;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Code.Demo
{
    public class AudioSynch : MonoBehaviour
    {
        [Header("Timeline")]
        [SerializeField] private PlayableDirector Director;
        /// <summary>
        /// Manual mapping used when AutoFindTimelineAudioClip is off or the search finds nothing:
        /// TimelineClipStart is the director time in seconds where the song begins, and
        /// TimelineClipIn is the song time at that moment.
        /// </summary>
        [SerializeField] private float TimelineClipIn = 0.0f;
        /// <summary>
        /// When true, a matching timeline clip's start, clip-in, time scale and duration replace
        /// the four manual values.
        /// </summary>
        [SerializeField] private bool AutoFindTimelineAudioClip = true;
        [SerializeField] private float TimelineClipStart = 3.0f;
        /// <summary>
        /// Raised to at least 0.001 before use.
        /// </summary>
        [SerializeField] private float TimelineClipTimeScale = 1.0f;
        /// <summary>
        /// Zero or negative means no end, so song time follows director time until capped at the
        /// audio clip length.
        /// </summary>
        [SerializeField] private float TimelineClipDuration = -1.0f;

        [Header("RhythmTool")]
        [SerializeField] private RhythmPlayer RhythmPlayer;
        /// <summary>
        /// Takes priority over RhythmPlayer.rhythmData when assigned.
        /// </summary>
        [SerializeField] private RhythmData RhythmData;
        /// <summary>
        /// When left empty, a ScriptableObject provider is created on first access and destroyed in
        /// OnDestroy.
        /// </summary>
        [SerializeField] private RhythmEventProvider RhythmEventProvider;
        [SerializeField] private List<RhythmTarget> Targets = new List<RhythmTarget>();
        /// <summary>
        /// Adds RhythmPlayer.targets after the provider and Targets; a target listed twice is still
        /// driven only once.
        /// </summary>
        [SerializeField] private bool UseRhythmPlayerTargets = true;

        [Header("Processing")]
        [SerializeField] private bool ProcessWhenDirectorPaused;
        /// <summary>
        /// A forward step larger than this plus the frame's unscaled delta counts as a seek, so
        /// targets are reset instead of processing everything skipped.
        /// </summary>
        [SerializeField] private float ResetThreshold = 0.5f;

        [Header("Debug View")]
        [SerializeField] private bool ShowDebugView;
        [SerializeField] private Vector2 DebugPosition = new Vector2(10, 10);
        [SerializeField] private Vector2 DebugTrackSize = new Vector2(300, 75);
        [SerializeField] private float DebugTrackPadding = 10;
        /// <summary>
        /// Seconds of each track drawn ahead of SongTime in the debug view.
        /// </summary>
        [SerializeField] private float DebugLookahead = 6;

        private RhythmEventProvider _runtimeEventProvider;
        /// <summary>
        /// Keys of the last search; if both still match and that search succeeded,
        /// ResolveTimelineClip skips searching.
        /// </summary>
        private RhythmData _resolvedForRhythmData;
        private PlayableAsset _resolvedForPlayableAsset;
        /// <summary>
        /// Mapping read by GetSongTime, rewritten whenever ResolveTimelineClip does not reuse a
        /// cached timeline result.
        /// </summary>
        private double _resolvedClipStart;
        private double _resolvedClipIn;
        private double _resolvedClipTimeScale;
        private double _resolvedClipDuration;
        private bool _resolvedFromTimeline;
        /// <summary>
        /// False until the first processed frame, which only sets both times and resets targets.
        /// </summary>
        private bool _hasTime;
        /// <summary>
        /// Latch so SongEnded fires once; cleared whenever targets are reset after a seek.
        /// </summary>
        private bool _songEnded;
        /// <summary>
        /// Reused list rebuilt by BuildTargetBuffer each call, so no list is allocated per frame.
        /// </summary>
        private readonly List<RhythmTarget> _targetBuffer = new List<RhythmTarget>();

        /// <summary>
        /// Raised before targets reset, on the first processed frame and on every backward or
        /// oversized step.
        /// </summary>
        public event Action Reset;
        public event Action SongEnded;

        /// <summary>
        /// Current song time in seconds, clamped to zero and to the audio clip length when a clip
        /// exists.
        /// </summary>
        public float SongTime { get; private set; }

        public float PreviousSongTime { get; private set; }

        /// <summary>
        /// True while director time lies within the clip's start and end, both inclusive; with no
        /// positive duration there is no end.
        /// </summary>
        public bool IsInTimelineClip { get; private set; }

        public RhythmEventProvider EventProvider
        {
            // Returns the assigned provider or the runtime one, so registration works before the
            // first Update.
            get { return GetOrCreateEventProvider(); }
        }

        public void Register<T>(Action<T> action) where T : Feature
        {
            // All four registration methods forward to whichever provider EventProvider returns at
            // the moment of the call.
            EventProvider.Register(action);
        }

        public void Register<T>(Action<T> action, string trackName) where T : Feature
        {
            EventProvider.Register(action, trackName);
        }

        public void Unregister<T>(Action<T> action) where T : Feature
        {
            EventProvider.Unregister(action);
        }

        public void Unregister<T>(Action<T> action, string trackName) where T : Feature
        {
            EventProvider.Unregister(action, trackName);
        }

        /// <summary>
        /// Falls back to components on the same GameObject only for references left empty in the
        /// inspector.
        /// </summary>
        void Awake()
        {
            if (Director == null)
            {
                Director = GetComponent<PlayableDirector>();
            }
            if (RhythmPlayer == null)
            {
                RhythmPlayer = GetComponent<RhythmPlayer>();
            }
        }

        void Update()
        {
            ProcessTimelineTime();
        }

        /// <summary>
        /// Stacks one row per track, each DebugTrackSize.y tall plus DebugTrackPadding. With
        /// defaults each row takes 85 pixels, so the third track starts at y = 170 inside the
        /// group.
        /// </summary>
        void OnGUI()
        {
            if (!ShowDebugView)
            {
                return;
            }

            RhythmData rhythmData = GetRhythmData();
            if (rhythmData == null)
            {
                return;
            }

            var tracks = rhythmData.tracks;
            if (tracks == null || tracks.Count == 0)
            {
                return;
            }

            float trackHeight = DebugTrackSize.y + DebugTrackPadding;
            var trackGroup = new Rect(DebugPosition.x, DebugPosition.y, DebugTrackSize.x, trackHeight * tracks.Count);
            var trackRect = new Rect(0, 0, DebugTrackSize.x, DebugTrackSize.y);

            using (new GUI.GroupScope(trackGroup))
            {
                for (int i = 0; i < tracks.Count; i++)
                {
                    Track track = tracks[i];
                    // A null track is skipped but keeps its slot, leaving a blank row.
                    if (track == null)
                    {
                        continue;
                    }

                    var thisTrackGroup = new Rect(0, i * trackHeight, DebugTrackSize.x, DebugTrackSize.y);
                    using (new GUI.GroupScope(thisTrackGroup))
                    {
                        RhythmTool.TrackDrawer.Draw(track, trackRect, SongTime, SongTime + DebugLookahead);
                    }
                }
            }
        }

        /// <summary>
        /// Only the runtime provider is destroyed, since an assigned one belongs elsewhere. Outside
        /// play mode Unity requires DestroyImmediate instead of Destroy.
        /// </summary>
        void OnDestroy()
        {
            if (_runtimeEventProvider == null)
            {
                return;
            }

            if (Application.isPlaying)
            {
                Destroy(_runtimeEventProvider);
            }
            else
            {
                DestroyImmediate(_runtimeEventProvider);
            }
        }

        /// <summary>
        /// Order matters: the mapping is resolved before time is read. Then the first frame
        /// initializes, a seek resets, and otherwise a window is processed and the end is checked.
        /// </summary>
        void ProcessTimelineTime()
        {
            if (Director == null)
            {
                return;
            }

            RhythmData rhythmData = GetRhythmData();
            if (rhythmData == null)
            {
                return;
            }

            ResolveTimelineClip(rhythmData);

            float nextSongTime = GetSongTime(rhythmData);
            bool directorProcessingAllowed = ProcessWhenDirectorPaused || Director.state == PlayState.Playing;

            // Starting both times at the current value makes targets begin at the director's
            // position instead of processing everything from zero.
            if (!_hasTime)
            {
                _hasTime = true;
                SongTime = nextSongTime;
                PreviousSongTime = nextSongTime;
                ResetTargets(rhythmData, nextSongTime);
                return;
            }

            PreviousSongTime = SongTime;
            SongTime = nextSongTime;

            // Returning here skips end detection for this frame. Clearing _songEnded lets
            // SongEnded fire again after seeking back.
            if (ShouldReset(PreviousSongTime, SongTime))
            {
                ResetTargets(rhythmData, SongTime);
                _songEnded = false;
                return;
            }

            // Equal times, as when paused or held at the clip end, give an empty window and
            // nothing is processed.
            if (directorProcessingAllowed && SongTime > PreviousSongTime)
            {
                ProcessTargets(rhythmData, PreviousSongTime, SongTime);
            }

            UpdateSongEnded(rhythmData);
        }

        /// <summary>
        /// Assigned RhythmData wins, then the RhythmPlayer's data; with neither, processing and the
        /// debug view do nothing.
        /// </summary>
        RhythmData GetRhythmData()
        {
            if (RhythmData != null)
            {
                return RhythmData;
            }

            if (RhythmPlayer != null)
            {
                return RhythmPlayer.rhythmData;
            }

            return null;
        }

        RhythmEventProvider GetOrCreateEventProvider()
        {
            if (RhythmEventProvider != null)
            {
                return RhythmEventProvider;
            }

            if (_runtimeEventProvider == null)
            {
                _runtimeEventProvider = ScriptableObject.CreateInstance<RhythmEventProvider>();
                _runtimeEventProvider.name = name + " Runtime Rhythm Event Provider";
            }

            return _runtimeEventProvider;
        }

        /// <summary>
        /// Reuses the cached result only after a successful search for the same rhythm data and
        /// playable asset. Otherwise it reloads the manual values and, if auto-find is on, scans
        /// output tracks in order. The first AudioPlayableAsset clip whose clip is the rhythm
        /// data's audio clip is taken.
        /// </summary>
        void ResolveTimelineClip(RhythmData rhythmData)
        {
            if (AutoFindTimelineAudioClip && _resolvedFromTimeline && _resolvedForRhythmData == rhythmData && _resolvedForPlayableAsset == Director.playableAsset)
            {
                return;
            }

            _resolvedClipStart = TimelineClipStart;
            _resolvedClipIn = TimelineClipIn;
            _resolvedClipTimeScale = Mathf.Max(0.001f, TimelineClipTimeScale);
            _resolvedClipDuration = TimelineClipDuration;
            _resolvedFromTimeline = false;

            if (!AutoFindTimelineAudioClip)
            {
                return;
            }

            // The keys are recorded before the search; a failure leaves _resolvedFromTimeline
            // false, so the search runs again on the next frame.
            _resolvedForRhythmData = rhythmData;
            _resolvedForPlayableAsset = Director.playableAsset;

            // With no TimelineAsset or no audio clip, the manual values already loaded stay in
            // use.
            if (!(Director.playableAsset is TimelineAsset timeline) || rhythmData.audioClip == null)
            {
                return;
            }

            foreach (TrackAsset track in timeline.GetOutputTracks())
            {
                foreach (TimelineClip clip in track.GetClips())
                {
                    if (!(clip.asset is AudioPlayableAsset audioAsset) || audioAsset.clip != rhythmData.audioClip)
                    {
                        continue;
                    }

                    _resolvedClipStart = clip.start;
                    _resolvedClipIn = clip.clipIn;
                    // The timeline's time scale is used as is, without the 0.001 floor applied to
                    // the manual value.
                    _resolvedClipTimeScale = clip.timeScale;
                    _resolvedClipDuration = clip.duration;
                    _resolvedFromTimeline = true;
                    return;
                }
            }
        }

        /// <summary>
        /// With start 3, clip-in 0 and scale 1, director time 5 gives song time 2, and director
        /// time 1 gives clip-in, 0. With duration 10, director time 15 is past the end at 13,
        /// giving 0 + 10 × 1 = 10.
        /// </summary>
        float GetSongTime(RhythmData rhythmData)
        {
            double directorTime = Director.time;
            double songTime = (directorTime - _resolvedClipStart) * _resolvedClipTimeScale + _resolvedClipIn;
            double clipEnd = _resolvedClipDuration > 0 ? _resolvedClipStart + _resolvedClipDuration : double.PositiveInfinity;

            IsInTimelineClip = directorTime >= _resolvedClipStart && directorTime <= clipEnd;

            if (directorTime < _resolvedClipStart)
            {
                songTime = _resolvedClipIn;
            }
            else if (directorTime > clipEnd)
            {
                // Past the end, song time holds at the last mapped time instead of growing.
                songTime = _resolvedClipIn + _resolvedClipDuration * _resolvedClipTimeScale;
            }

            songTime = Math.Max(0, songTime);
            if (rhythmData.audioClip != null)
            {
                // Capping at the clip length lets UpdateSongEnded detect the end by equality.
                songTime = Math.Min(songTime, rhythmData.audioClip.length);
            }

            return (float)songTime;
        }

        /// <summary>
        /// Any backward step resets. With ResetThreshold 0.5 and a 0.016 s frame, the limit is
        /// 0.516, so 2.0 to 2.6 resets while 2.0 to 2.4 is processed.
        /// </summary>
        bool ShouldReset(float previousTime, float nextTime)
        {
            if (nextTime < previousTime)
            {
                return true;
            }

            float threshold = Mathf.Max(0.0f, ResetThreshold) + Time.unscaledDeltaTime;
            return Mathf.Abs(nextTime - previousTime) > threshold;
        }

        void ProcessTargets(RhythmData rhythmData, float start, float end)
        {
            BuildTargetBuffer();
            foreach (RhythmTarget target in _targetBuffer)
            {
                target.Process(rhythmData, start, end);
            }
        }

        void ResetTargets(RhythmData rhythmData, float time)
        {
            Reset?.Invoke();

            BuildTargetBuffer();
            foreach (RhythmTarget target in _targetBuffer)
            {
                target.Reset(rhythmData, time);
            }
        }

        /// <summary>
        /// Order is provider first, then Targets, then RhythmPlayer.targets; AddTarget drops nulls
        /// and repeats.
        /// </summary>
        void BuildTargetBuffer()
        {
            _targetBuffer.Clear();
            AddTarget(GetOrCreateEventProvider());

            if (Targets != null)
            {
                foreach (RhythmTarget target in Targets)
                {
                    AddTarget(target);
                }
            }

            if (UseRhythmPlayerTargets && RhythmPlayer != null && RhythmPlayer.targets != null)
            {
                foreach (RhythmTarget target in RhythmPlayer.targets)
                {
                    AddTarget(target);
                }
            }
        }

        void AddTarget(RhythmTarget target)
        {
            if (target == null || _targetBuffer.Contains(target))
            {
                return;
            }

            _targetBuffer.Add(target);
        }

        /// <summary>
        /// Fires once when SongTime reaches the clip length; without an audio clip it never fires.
        /// </summary>
        void UpdateSongEnded(RhythmData rhythmData)
        {
            if (_songEnded || rhythmData.audioClip == null || SongTime < rhythmData.audioClip.length)
            {
                return;
            }

            _songEnded = true;
            SongEnded?.Invoke();
        }
    }
}
