/*
 * Synthesizes audio clips, runs them through RhythmTool's frequency band analyses, and drives the
 * growth demo's audio sync, two directional glitch volumes and the position texture baker through
 * simulated frames, each as a named scene that prints what it measured. Every scene method calls
 * Host.NewScene and then a Setup method, which builds the objects, advances frames with
 * Host.Frames and gathers the readings into a record, so the scene method only formats them. Synth
 * and the signal functions make the samples that Analyze turns into RhythmData, and BuildSync
 * hands that data to a timeline, an AudioSynch and the demo component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Melberex.Framework.Effects;
using Code.Demo;
using Code.General;
using RhythmTool;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.Timeline;
using UnityEngine.VFX;

namespace Example
{
    /// <summary>
    /// The audio jobs (frequency band analyses, the timeline-synced growth demo) and the effect jobs
    /// (the directional glitch, the position texture baker).
    /// </summary>
    public static class AudioScenes
    {
        /// <summary>
        /// FrameSeconds is the hop length in seconds, the unit used to express how far each onset
        /// lands from its true hit.
        /// </summary>
        public record AnalysisRun(RhythmData Data, float[] HitTimes, float FrameSeconds);

        /// <summary>
        /// Holds the objects BuildSync wires together, so that Sample and SetupAudioSync can read
        /// them back after frames have run.
        /// </summary>
        public record SyncScene(PlayableDirector Director, AudioSynch Sync, GrowthDemoAudioSync Demo, Volume Volume, VisualEffect Effect, RhythmData Data);

        /// <summary>
        /// One snapshot: the last value each energy track sent, then what the demo made of them.
        /// </summary>
        public record SyncSample(double Director, float Song, float Bass, float SubBass, float Mid, float High, float Brilliance,
            float Bloom, float Exposure, float Contrast, float Chroma, float Blob, float Roots, float Tree, float Frequency);

        /// <summary>
        /// Fired counts callbacks per track, and Expected counts the features in the song spans
        /// actually played, that is, before the seek and after it. AllInFrameSpan stays true only
        /// if every callback's timestamp fell in its frame's [PreviousSongTime, SongTime) span.
        /// </summary>
        public record SyncRun(SyncScene Scene, List<SyncSample> Samples, Dictionary<string, int> Fired, Dictionary<string, int> Expected,
            bool AllInFrameSpan, List<(float Song, float Onset)> BassHitsFired, List<float> Resets, float SeekFrom, float SeekTo,
            int FiredOnSeekFrame, List<float> SongEnds, int Frames, int DrawCalls);

        /// <summary>
        /// Pushed holds the values volume's readings from frame 0, taken before any frame runs,
        /// through frame 3. Pulse holds the transition volume's intensity every 0.125 s.
        /// </summary>
        public record GlitchRun(List<(int Frame, float Intensity, Vector2 Direction, float Speed)> Pushed, float MaxIntensity, List<(float Time, float Intensity)> Pulse,
            Vector2 PulseDirection, float PulseSpeed);

        /// <summary>
        /// Dispatches and Copies count only what UpdateTexture added, because SetupPositionBaker
        /// subtracts the counts taken before the call.
        /// </summary>
        public record BakerRun(ComputeShader Shader, RenderTexture Input, RenderTexture Target, ComputeBuffer Buffer, List<Vector3> Positions, (int kernel, int x, int y, int z) Dispatch, int Dispatches, int Copies);

        /// <summary>
        /// The tracks GrowthDemoAudioSync registers, with the analysis and band that make each.
        /// </summary>
        public static readonly (string Name, FrequencyBandPreset Preset, bool Onsets)[] DemoTracks =
        {
            ("Bass Hits", FrequencyBandPreset.Bass, true), ("Bass", FrequencyBandPreset.Bass, false),
            ("High Energy", FrequencyBandPreset.HighMid, false), ("High Hits", FrequencyBandPreset.HighMid, true),
            ("Mid Energy", FrequencyBandPreset.Mid, false), ("Sub Bass Energy", FrequencyBandPreset.SubBass, false),
            ("Brilliance Energy", FrequencyBandPreset.Brilliance, false),
        };

        /// <summary>
        /// A mono clip whose sample at t seconds is signal(t).
        /// </summary>
        public static AudioClip Synth(string name, int rate, float seconds, Func<double, double> signal)
        {
            // The sample count truncates rate × seconds, for example 44100 × 6 = 264600 samples.
            var data = new float[(int)(rate * seconds)];
            for (int i = 0; i < data.Length; i++)
            {
                // Sample i lies at time i / rate seconds, so at 44100 Hz sample 22050 is t = 0.5
                // s. The double cast keeps the division from truncating to an integer.
                data[i] = (float)signal((double)i / rate);
            }

            // One channel and not streamed, so SetData at offset 0 writes the whole buffer in one
            // go.
            AudioClip clip = AudioClip.Create(name, data.Length, 1, rate, false);
            clip.SetData(data, 0);
            return clip;
        }

        /// <summary>
        /// A kick t seconds after it starts: a sine sweeping from 120 Hz down to 60 Hz, fading
        /// over a tenth of a second.
        /// </summary>
        public static double Kick(double t, double amplitude)
        {
            // Returns 0 outside [0, 0.5] s, so callers can shift t by a hit time without a guard.
            // The phase derivative gives an instantaneous frequency of 60 + 60·e^(−t/0.03) Hz,
            // which is 120 Hz at t = 0 and near 60 Hz after about 0.1 s. The e^(−t/0.1) envelope
            // leaves about 61% of the amplitude at 0.05 s.
            return t < 0 || t > 0.5 ? 0 : amplitude * Math.Exp(-t / 0.1) * Math.Sin(2 * Math.PI * (60 * t + 60 * 0.03 * (1 - Math.Exp(-t / 0.03))));
        }

        /// <summary>
        /// A plain sine with no envelope, where amplitude is the peak value.
        /// </summary>
        public static double Tone(double t, double frequency, double amplitude) => amplitude * Math.Sin(2 * Math.PI * frequency * t);

        /// <summary>
        /// One analysis component per track on one object, as in the editor, run by the analyser.
        /// </summary>
        public static RhythmData Analyze(AudioClip clip, int frameSize, int hopSize, params (string Name, FrequencyBandPreset Preset, bool Onsets)[] tracks)
        {
            // All the analysis components sit on one object, which RhythmAnalyzer.Analyze receives
            // with the clip, so every track comes from the same frame and hop sizes.
            GameObject analyses = Host.Create("Analyses");
            foreach ((string name, FrequencyBandPreset preset, bool onsets) in tracks)
            {
                // The Onsets flag picks FrequencyBandOnsets, otherwise FrequencyBandEnergy. The
                // TrackName set here is the name that GetTrack and Register look up later.
                Component analysis = onsets ? analyses.AddComponent<FrequencyBandOnsets>() : analyses.AddComponent<FrequencyBandEnergy>();
                Host.Set(analysis, "TrackName", name, "Preset", preset);
            }

            return RhythmAnalyzer.Analyze(clip, analyses, frameSize, hopSize);
        }

        // ---- audio-analysis

        public static AnalysisRun SetupAudioAnalysis()
        {
            // The hits are unevenly spaced, with gaps of 0.75, 0.75, 1, 0.5, 1.25 and 0.75 s.
            float[] hits = { 0.5f, 1.25f, 2f, 3f, 3.5f, 4.75f, 5.5f };
            // A 1 kHz tone at 0.1 runs under everything as a constant signal outside the bass
            // band. Each hit adds a 0.8 kick, and Sum adds any overlapping kicks together.
            AudioClip clip = Synth("Bass Hits", 44100, 6f, t => Tone(t, 1000, 0.1) + hits.Sum(hit => Kick(t - hit, 0.8)));
            // Both tracks use the Bass preset, so the energy curve and the onsets describe the
            // same band.
            RhythmData data = Analyze(clip, 2048, 512, ("Bass", FrequencyBandPreset.Bass, false), ("Bass Hits", FrequencyBandPreset.Bass, true));
            // 512 / 44100 ≈ 0.0116 s per hop.
            return new AnalysisRun(data, hits, 512f / 44100f);
        }

        [Scene("audio-analysis")]
        public static void AudioAnalysis()
        {
            Host.NewScene();
            AnalysisRun run = SetupAudioAnalysis();
            Track<Value> bass = run.Data.GetTrack<Value>("Bass");
            Track<Onset> onsets = run.Data.GetTrack<Onset>("Bass Hits");
            // The track is copied into a list so that Max, Average and ValueAt can enumerate it.
            var values = Enumerable.Range(0, bass.count).Select(i => bass[i]).ToList();
            Console.WriteLine($"clip: {run.Data.audioClip.length:F2} s at {run.Data.audioClip.frequency} Hz, frame {run.FrameSeconds * 1000:F1} ms");
            Console.WriteLine($"tracks: {string.Join(", ", run.Data.tracks.Select(t => $"{t.name} ({t.featureType.Name}, {t.count})"))}");
            Console.WriteLine($"Bass: {bass.count} values, peak {values.Max(v => v.value):F2}, mean {values.Average(v => v.value):F2}");
            // From the kick's envelope, the signal amplitude is about e^(−0.5) ≈ 0.61 of its start
            // 0.05 s after a hit and e^(−3) ≈ 0.05 after 0.3 s, so each pair should show the
            // decay.
            Console.WriteLine("Bass 0.05 s after each hit / 0.3 s after: " + string.Join(", ", run.HitTimes.Select(h =>
                $"{ValueAt(values, h + 0.05f):F2}/{ValueAt(values, h + 0.3f):F2}")));
            Console.WriteLine($"Bass Hits: {onsets.count} onsets");
            for (int i = 0; i < onsets.count; i++)
            {
                // Picks the hit nearest the onset. OrderBy is stable, so a tie goes to the earlier
                // hit in the array.
                float hit = run.HitTimes.OrderBy(h => Math.Abs(h - onsets[i].timestamp)).First();
                // The error in frames is (onset − hit) / FrameSeconds, so an onset 0.0116 s late
                // prints +1.0. The format string keeps the sign on both sides.
                Console.WriteLine($"  onset {onsets[i].timestamp:F3} s (strength {onsets[i].strength:F2}), hit {hit:F3} s, {(onsets[i].timestamp - hit) / run.FrameSeconds:+0.0;-0.0} frames");
            }
        }

        /// <summary>
        /// Takes the last value whose timestamp is at or before time. Last throws if no value comes
        /// that early.
        /// </summary>
        private static float ValueAt(List<Value> values, float time) => values.Last(v => v.timestamp <= time).value;

        // ---- audio-sync

        /// <summary>
        /// 45 s: kicks every second from 0.5 s, 3 kHz ticks every 2 s from 1 s, and 40 Hz, 1 kHz
        /// and 8 kHz tones swelling over 12, 20 and 15 s periods.
        /// </summary>
        public static double SongSignal(double t)
        {
            // t − 0.5 − floor(t − 0.5) is the time into the current second's kick, so t = 2.7
            // gives 0.2 s into the kick that started at 2.5 s.
            double kick = t < 0.5 ? 0 : Kick(t - 0.5 - Math.Floor(t - 0.5), 0.5);
            // The tick envelope restarts every 2 s from 1 s and has no cutoff. At t = 3.05 it is
            // 0.25·e^(−0.5) ≈ 0.15.
            double tick = t < 1 ? 0 : Tone(t, 3000, 0.25 * Math.Exp(-(t - 1 - 2 * Math.Floor((t - 1) / 2)) / 0.1));
            // The sub tone swells between 0 and 0.25 and starts halfway, at 0.125. The mid and
            // brilliance tones use 0.5 − 0.5·cos, so they start silent and peak at half their
            // period, at 10 s and 7.5 s.
            double sub = Tone(t, 40, 0.25 * (0.5 + 0.5 * Math.Sin(2 * Math.PI * t / 12)));
            double mid = Tone(t, 1000, 0.15 * (0.5 - 0.5 * Math.Cos(2 * Math.PI * t / 20)));
            double brilliance = Tone(t, 8000, 0.1 * (0.5 - 0.5 * Math.Cos(2 * Math.PI * t / 15)));
            return kick + tick + sub + mid + brilliance;
        }

        /// <summary>
        /// The demo's scene: a director playing a timeline whose audio track holds the rhythm data's
        /// clip at clipStart, a volume with the HDRP overrides, three materials and the effect.
        /// </summary>
        public static SyncScene BuildSync(RhythmData data, double clipStart = 3)
        {
            var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            // The clip starts at clipStart seconds of timeline time (3 by default), so the first
            // clipStart seconds of director time carry no song audio.
            timeline.CreateTrack<AudioTrack>("Audio").CreateClip(data.audioClip).start = clipStart;

            var volume = Host.Create("Volume").AddComponent<Volume>();
            // A fresh profile gets the four overrides that Sample reads back with TryGet.
            volume.sharedProfile = ScriptableObject.CreateInstance<VolumeProfile>();
            volume.sharedProfile.Add<Bloom>();
            volume.sharedProfile.Add<Exposure>();
            volume.sharedProfile.Add<ColorAdjustments>();
            volume.sharedProfile.Add<ChromaticAberration>();
            var effect = Host.Create("Blood Storm").AddComponent<VisualEffect>();
            // Declares the property that Sample later reads with GetFloat.
            effect.DeclareFloat("Frequency");

            // Created inactive so the components' references are all set before SetActive(true)
            // lets them wake.
            GameObject gameObject = Host.Create("Audio Sync", active: false);
            var director = gameObject.AddComponent<PlayableDirector>();
            director.playableAsset = timeline;
            var sync = Host.Set(gameObject.AddComponent<AudioSynch>(), "Director", director, "RhythmData", data, "ShowDebugView", true);
            var demo = gameObject.AddComponent<GrowthDemoAudioSync>();
            demo.AudioSynch = sync;
            demo.Volume = volume;
            // Each material gets its own MaxWobble (1, 0.5 and 2). Sample reads _Intensity from
            // each one.
            demo.BlobMaterialWobbleSync = new MaterialWobbleSync { Material = new Material { name = "Blob" }, MaxWobble = 1f };
            demo.RootsMaterialWobbleSync = new MaterialWobbleSync { Material = new Material { name = "Roots" }, MaxWobble = 0.5f };
            demo.TreeMaterialWobbleSync = new MaterialWobbleSync { Material = new Material { name = "Tree" }, MaxWobble = 2f };
            demo.BloodStorm = effect;
            // Activated only after every reference is wired, and played after that.
            gameObject.SetActive(true);
            director.Play();
            return new SyncScene(director, sync, demo, volume, effect, data);
        }

        /// <summary>
        /// Plays to song time 10 s at 30 frames a second, seeks 8 s ahead, plays to the timeline's
        /// end and one second past it, with a snapshot every 5 s. A listener on every track counts the callbacks.
        /// </summary>
        public static SyncRun SetupAudioSync()
        {
            // 30 frames a second, so 150 frames make 5 s.
            const float dt = 1f / 30f;
            AudioClip clip = Synth("Growth Demo Song", 24000, 45f, SongSignal);
            // The hop here is 1024 samples at 24 kHz, about 0.043 s, and all seven DemoTracks are
            // analysed.
            SyncScene scene = BuildSync(Analyze(clip, 2048, 1024, DemoTracks));
            AudioSynch sync = scene.Sync;
            var fired = DemoTracks.ToDictionary(t => t.Name, t => 0);
            var last = DemoTracks.ToDictionary(t => t.Name, t => 0f);
            var bassHits = new List<(float, float)>();
            bool allInSpan = true;
            // One listener per track. Each closure captures its own loop variable name, so it
            // counts only its own track's callbacks.
            foreach ((string name, _, _) in DemoTracks)
            {
                sync.Register<Feature>(feature =>
                {
                    fired[name]++;
                    // The &= keeps the flag false for good once a single callback falls outside
                    // the half-open span of its frame.
                    allInSpan &= feature.timestamp >= sync.PreviousSongTime && feature.timestamp < sync.SongTime;
                    // Only Value features carry a value. Onsets leave the last energy unchanged.
                    last[name] = feature is Value value ? value.value : last[name];
                    // Only the first three Bass Hits are recorded, each with the song time at
                    // which it fired.
                    if (name == "Bass Hits" && bassHits.Count < 3)
                    {
                        bassHits.Add((sync.SongTime, feature.timestamp));
                    }
                }, name);
            }

            var resets = new List<float>();
            var ends = new List<float>();
            sync.Reset += () => resets.Add(sync.SongTime);
            sync.SongEnded += () => ends.Add(sync.SongTime);
            // Zeroed so the count returned covers this run only.
            TrackDrawer.DrawCalls = 0;
            var samples = new List<SyncSample>();
            int frames = 0;
            void Frame()
            {
                Host.Frames(1, dt);
                // A snapshot every 150th frame, that is, every 5 s of frames.
                if (++frames % 150 == 0)
                {
                    samples.Add(Sample(scene, last));
                }
            }

            while (sync.SongTime < 10f)
            {
                Frame();
            }

            // Both readings are taken before the jump, so firedOnSeek counts only the callbacks
            // raised on the seek frame.
            float seekFrom = sync.SongTime;
            int firedBefore = fired.Values.Sum();
            // Moves the director 8 s ahead. The Frame that follows is the first one played at the
            // new time.
            scene.Director.time += 8;
            Frame();
            int firedOnSeek = fired.Values.Sum() - firedBefore;
            float seekTo = sync.SongTime;
            // The timeline's duration runs to the clip's end, 3 + 45 = 48 s of timeline time with
            // the default clipStart.
            while (scene.Director.time < scene.Director.playableAsset.duration)
            {
                Frame();
            }

            // Thirty more frames, one second past the end, show whether SongEnded fires again.
            for (int i = 0; i < 30; i++)
            {
                Frame();
            }

            // The expected total is the features between 0 and seekFrom plus those between seekTo
            // and the final song time, which leaves out the span skipped by the seek.
            var expected = DemoTracks.ToDictionary(t => t.Name, t => Count(scene.Data, t.Name, 0, seekFrom) + Count(scene.Data, t.Name, seekTo, sync.SongTime));
            return new SyncRun(scene, samples, fired, expected, allInSpan, bassHits, resets, seekFrom, seekTo, firedOnSeek, ends, frames, TrackDrawer.DrawCalls);
        }

        private static int Count(RhythmData data, string track, float start, float end)
        {
            var features = new List<Feature>();
            // First throws if no track has that name. GetFeatures fills the list with the features
            // in the given range.
            data.tracks.First(t => t.name == track).GetFeatures(features, start, end);
            return features.Count;
        }

        public static SyncSample Sample(SyncScene scene, Dictionary<string, float> last)
        {
            VolumeProfile profile = scene.Volume.profile;
            // The four overrides were added in BuildSync, so each TryGet finds its component.
            profile.TryGet(out Bloom bloom);
            profile.TryGet(out Exposure exposure);
            profile.TryGet(out ColorAdjustments colorAdjustments);
            profile.TryGet(out ChromaticAberration chromaticAberration);
            GrowthDemoAudioSync demo = scene.Demo;
            // The energy columns come from the listeners' last-value dictionary, not from the
            // sync, and the demo outputs are read from the volume, the materials and the effect.
            return new SyncSample(scene.Director.time, scene.Sync.SongTime, last["Bass"], last["Sub Bass Energy"], last["Mid Energy"], last["High Energy"], last["Brilliance Energy"],
                bloom.intensity.value, exposure.compensation.value, colorAdjustments.contrast.value, chromaticAberration.intensity.value,
                demo.BlobMaterialWobbleSync.Material.GetFloat("_Intensity"), demo.RootsMaterialWobbleSync.Material.GetFloat("_Intensity"),
                demo.TreeMaterialWobbleSync.Material.GetFloat("_Intensity"), scene.Effect.GetFloat("Frequency"));
        }

        [Scene("audio-sync")]
        public static void AudioSync()
        {
            Host.NewScene();
            SyncRun run = SetupAudioSync();
            Console.WriteLine($"tracks: {string.Join(", ", run.Scene.Data.tracks.Select(t => $"{t.name} {t.count}"))}");
            Console.WriteLine("director song | last bass sub mid high brilliance | bloom exposure contrast chroma | _Intensity blob roots tree | Frequency");
            foreach (SyncSample s in run.Samples)
            {
                Console.WriteLine($"  {s.Director,5:F2} {s.Song,5:F2} | {s.Bass:F2} {s.SubBass:F2} {s.Mid:F2} {s.High:F2} {s.Brilliance:F2} | {s.Bloom:F2} {s.Exposure:F2} {s.Contrast,5:F1} {s.Chroma:F2} | {s.Blob:F2} {s.Roots:F2} {s.Tree:F2} | {s.Frequency:F2}");
            }

            Console.WriteLine("callbacks fired (features in the played spans): " + string.Join(", ", run.Fired.Select(f => $"{f.Key} {f.Value} ({run.Expected[f.Key]})")));
            Console.WriteLine($"every callback inside its frame's song-time span: {run.AllInFrameSpan}");
            Console.WriteLine("first Bass Hits: " + string.Join(", ", run.BassHitsFired.Select(h => $"onset {h.Onset:F3} fired at song {h.Song:F3}")));
            Console.WriteLine($"seek: song {run.SeekFrom:F2} -> {run.SeekTo:F2}, callbacks on that frame: {run.FiredOnSeekFrame}");
            Console.WriteLine($"Reset at song: {string.Join(", ", run.Resets.Select(t => t.ToString("F2")))} (first frame, seek)");
            Console.WriteLine($"SongEnded: {run.SongEnds.Count} time(s), at song {string.Join(", ", run.SongEnds.Select(t => t.ToString("F2")))} (clip {run.Scene.Data.audioClip.length:F2} s)");
            Console.WriteLine($"debug view: {run.DrawCalls} TrackDrawer draws over {run.Frames} frames");
        }

        // ---- glitch

        /// <summary>
        /// One volume's glitch gets SetDirectionalGlitchValues' values for two frames, then an edit;
        /// another's gets DirectionalGlitchTransition's pulse, with a direction and speed of its own,
        /// sampled every eighth of a second.
        /// </summary>
        public static GlitchRun SetupGlitch()
        {
            // The values component is added to a volume that is already active.
            var values = GlitchVolume("Glitch Values").gameObject.AddComponent<SetDirectionalGlitchValues>();
            values.Volume = values.GetComponent<Volume>();
            values.Intensity = 4f;
            values.Direction = new Vector2(0f, 1f);
            values.Speed = 2f;
            // pushed is the glitch override that the component writes to, and it is re-read after
            // every frame.
            values.Volume.profile.TryGet(out DirectionalGlitch pushed);
            // Frame 0 is read before any frame has run.
            var pushes = new List<(int, float, Vector2, float)> { (0, pushed.intensity.value, pushed.direction.value, pushed.speed.value) };
            for (int frame = 1; frame <= 3; frame++)
            {
                // Intensity changes only before frame 3, so frame 3 shows whether edits made after
                // start are picked up.
                values.Intensity = frame == 3 ? 6f : values.Intensity;
                Host.Frames(1);
                pushes.Add((frame, pushed.intensity.value, pushed.direction.value, pushed.speed.value));
            }

            // The transition class is internal, so it is added by type, as a loaded scene does.
            Volume volume = GlitchVolume("Glitch Transition", active: false);
            // Looked up by full name in DirectionalGlitch's assembly. GetType returns null if the
            // name is not found.
            Type type = typeof(DirectionalGlitch).Assembly.GetType("Code.General.DirectionalGlitchTransition");
            // The fields are set while the volume is inactive and only then is it activated.
            Component transition = Host.Set(volume.gameObject.AddComponent(type), "Volume", volume, "MaxIntensity", 8f, "Direction", new Vector2(-1f, 0.5f), "Speed", 3f);
            volume.gameObject.SetActive(true);
            volume.profile.TryGet(out DirectionalGlitch glitch);
            var pulse = new List<(float, float)> { (0f, glitch.intensity.value) };
            // Twenty frames of 0.125 s cover 2.5 s, and each sample's time is frame × 0.125.
            for (int frame = 1; frame <= 20; frame++)
            {
                Host.Frames(1, 0.125f);
                pulse.Add((frame * 0.125f, glitch.intensity.value));
            }

            // MaxIntensity is read back from the component rather than restated.
            return new GlitchRun(pushes, Host.Get<float>(transition, "MaxIntensity"), pulse, glitch.direction.value, glitch.speed.value);
        }

        private static Volume GlitchVolume(string name, bool active = true)
        {
            // Each volume gets a fresh profile of its own, so the two glitch overrides never share
            // settings.
            var volume = Host.Create(name, active: active).AddComponent<Volume>();
            volume.sharedProfile = ScriptableObject.CreateInstance<VolumeProfile>();
            volume.sharedProfile.Add<DirectionalGlitch>();
            return volume;
        }

        [Scene("glitch")]
        public static void Glitch()
        {
            Host.NewScene();
            GlitchRun run = SetupGlitch();
            foreach ((int frame, float intensity, Vector2 direction, float speed) in run.Pushed)
            {
                Console.WriteLine($"values, frame {frame}{(frame == 3 ? " (Intensity edited to 6)" : "")}: intensity {intensity:F2}, direction ({direction.x:F2}, {direction.y:F2}), speed {speed:F2}");
            }

            Console.WriteLine($"transition, Direction (-1.00, 0.50), Speed 3.00: glitch direction ({run.PulseDirection.x:F2}, {run.PulseDirection.y:F2}), speed {run.PulseSpeed:F2}");
            // Even indices only, that is, one sample every 0.25 s.
            Console.WriteLine($"transition, MaxIntensity {run.MaxIntensity:F2}: " + string.Join(", ", run.Pulse.Where((_, i) => i % 2 == 0).Select(p => $"{p.Time:F2} s {p.Intensity:F2}")));
            (float time, float peak) = run.Pulse.OrderByDescending(p => p.Intensity).First();
            Console.WriteLine($"peak {peak:F2} at {time:F2} s, end {run.Pulse[^1].Intensity:F2}");
        }

        // ---- position-baker

        /// <summary>
        /// 200 points on a helix baked into a 16 x 16 position map.
        /// </summary>
        public static BakerRun SetupPositionBaker()
        {
            // A 16 × 16 map holds 256 texels, enough for the 200 positions with 56 to spare.
            var target = new RenderTexture(16, 16, 0, RenderTextureFormat.ARGBFloat) { name = "VFX Position Map" };
            // The angle advances 0.3 rad and the height 0.01 per point on a radius of 1, so point
            // 199 sits at y = 1.99.
            var positions = Enumerable.Range(0, 200).Select(i => new Vector3(Mathf.Cos(i * 0.3f), i * 0.01f, Mathf.Sin(i * 0.3f))).ToList();
            var baker = new PositionTextureBaker(target, 16);
            var shader = Host.Get<ComputeShader>(baker, "_bakerShader");
            // Counts taken before UpdateTexture, so the differences below isolate that one call.
            int dispatches = shader.Dispatches.Count;
            int copies = Graphics.CopyCount;
            baker.UpdateTexture(positions);
            // Buffers are keyed by (kernel, name), and Dispatches[^1] is the last dispatch
            // recorded.
            return new BakerRun(shader, Host.Get<RenderTexture>(baker, "_inputPositionTexture"), target, shader.Buffers[(0, "PositionBuffer")], positions,
                shader.Dispatches[^1], shader.Dispatches.Count - dispatches, Graphics.CopyCount - copies);
        }

        [Scene("position-baker")]
        public static void PositionBaker()
        {
            Host.NewScene();
            BakerRun run = SetupPositionBaker();
            Console.WriteLine($"compute shader: Resources/{run.Shader.name}.compute, kernels {string.Join(", ", run.Shader.kernels)}");
            Console.WriteLine($"ints: {string.Join(", ", run.Shader.Ints.Select(i => $"{i.Key} = {i.Value}"))}");
            Console.WriteLine($"textures: {string.Join(", ", run.Shader.Textures.Select(t => $"kernel {t.Key.kernel} {t.Key.name} = {t.Value.width}x{t.Value.height}"))}"
                + $" ({run.Input.format}, random write {run.Input.enableRandomWrite}, created {run.Input.IsCreated()})");
            Console.WriteLine($"buffers: kernel 0 PositionBuffer = {run.Buffer.count} x {run.Buffer.stride} bytes ({run.Positions.Count} positions), released after: {!run.Buffer.IsValid()}");
            // The thread count assumes 8 threads per group on x and y, as the print multiplies.
            Console.WriteLine($"dispatched {run.Dispatches}: kernel {run.Dispatch.kernel}, groups {run.Dispatch.x} x {run.Dispatch.y} x {run.Dispatch.z} = {run.Dispatch.x * 8} x {run.Dispatch.y * 8} threads");
            // Compares by reference whether the target's recorded copy source is the baked input
            // texture.
            Console.WriteLine($"copies: {run.Copies}, {run.Target.name} ({run.Target.width}x{run.Target.height}) copied from the baked texture: {run.Target.CopiedFrom == run.Input}");
        }
    }
}
