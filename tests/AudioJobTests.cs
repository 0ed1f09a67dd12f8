/*
 * Runs the audio analysis, audio sync, glitch and position-baker scene setups from AudioScenes and
 * checks what each run records, and drives two hand-built sync scenes frame by frame to check
 * effect values and resets. xUnit makes a new instance for every test, so the constructor gives
 * each test its own Host.NewScene. The Host collection keeps these tests from running in parallel
 * with other tests in that collection. The hand-built scenes get their data from Values tracks.
 * PlayTo and Host.Frames step their time, and Near compares several floats at once.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Melberex.Framework.Effects;
using Code.Demo;
using Example;
using RhythmTool;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The audio and effect jobs through their scenes' setups, and the AudioSynch and
    /// GrowthDemoAudioSync rules they rest on.
    /// </summary>
    [Collection("Host")]
    public class AudioJobTests
    {
        public AudioJobTests() => Host.NewScene();

        [Fact]
        public void BassOnsetsFallOnTheHitsAndEnergyPeaksAtOne()
        {
            AudioScenes.AnalysisRun run = AudioScenes.SetupAudioAnalysis();
            Track<Onset> onsets = run.Data.GetTrack<Onset>("Bass Hits");
            Track<Value> bass = run.Data.GetTrack<Value>("Bass");
            Assert.Equal(run.HitTimes.Length, onsets.count);
            for (int i = 0; i < onsets.count; i++)
            {
                // The i-th onset is paired with the i-th hit, so onsets must come in hit order,
                // one per hit, each within two analysis frames of its hit.
                Assert.InRange(onsets[i].timestamp - run.HitTimes[i], -2 * run.FrameSeconds, 2 * run.FrameSeconds);
            }

            // The largest Bass value must be exactly 1, with no tolerance.
            Assert.Equal(1f, Enumerable.Range(0, bass.count).Max(i => bass[i].value));
        }

        [Fact]
        public void SyncFiresPlayedFeaturesResetsOnSeekAndEndsOnce()
        {
            AudioScenes.SyncRun run = AudioScenes.SetupAudioSync();
            Assert.Equal(run.Expected, run.Fired);
            Assert.True(run.AllInFrameSpan && run.Fired.Values.All(n => n > 0));
            // Exactly two resets are expected, one at song time 0 and one at the seek target.
            Assert.Equal(new[] { 0f, run.SeekTo }, run.Resets);
            // Nothing may fire on the frame of the seek itself.
            Assert.Equal(0, run.FiredOnSeekFrame);
            Assert.Equal(new[] { run.Scene.Data.audioClip.length }, run.SongEnds);
            // Exactly seven draw calls for every frame run.
            Assert.Equal(7 * run.Frames, run.DrawCalls);
            AudioScenes.SyncSample end = run.Samples[^1];
            // On the last sample Frequency is six times Bass, to four decimals; for Bass 0.5 that
            // gives 3.
            Assert.Equal(6 * end.Bass, end.Frequency, 4);
            Assert.Equal(Mathf.Clamp01(end.Bass) * 2f, end.Tree, 4);
            Assert.Contains(run.Samples, s => s.Song >= 15 && s.Song <= 40 && s.Bloom > 0.4f);
            Assert.Contains(run.Samples, s => s.Exposure > 0 && s.Contrast > 30 && s.Chroma > 0.5f);
        }

        [Fact]
        public void DemoOverridesFollowEnergyOnlyInsideTheirWindows()
        {
            var data = ScriptableObject.CreateInstance<RhythmData>();
            // AudioClip.Create takes sample count, channels and frequency, so 6000 mono samples at
            // 100 Hz make a 60-second clip, long enough for the last track points at 55 s.
            data.audioClip = AudioClip.Create("Silence", 6000, 1, 100, false);
            data.tracks.Add(Values("Sub Bass Energy", (10, 1), (20, 1), (45, 1)));
            data.tracks.Add(Values("High Energy", (10, 1), (25, 0.1f)));
            data.tracks.Add(Values("Mid Energy", (30, 0.8f), (55, 0.8f)));
            data.tracks.Add(Values("Brilliance Energy", (35, 0.3f), (36, 0.05f), (55, 0.3f)));
            AudioScenes.SyncScene scene = AudioScenes.BuildSync(data);
            scene.Volume.profile.TryGet(out Bloom bloom);
            scene.Volume.profile.TryGet(out Exposure exposure);
            scene.Volume.profile.TryGet(out ColorAdjustments colorAdjustments);
            scene.Volume.profile.TryGet(out ChromaticAberration chromatic);
            // PlayTo runs one frame at a time until SongTime reaches song, so it can stop at any
            // point from song up to one frame past it.
            void PlayTo(float song)
            {
                while (scene.Sync.SongTime < song)
                {
                    Host.Frames(1, 0.25f);
                }
            }

            // Each check comes half a second after a track point (10, 25, 36 and 55 s), so the
            // values read follow that point's energy.
            PlayTo(10.5f);
            Near(new[] { 0.4f, 0f, 1f }, bloom.intensity.value, chromatic.intensity.value, scene.Demo.BlobMaterialWobbleSync.Material.GetFloat("_Intensity"));
            PlayTo(25.5f);
            Near(new[] { 0.9f, 0.4f }, bloom.intensity.value, chromatic.intensity.value);
            PlayTo(36.5f);
            Near(new[] { 3f, 70f }, exposure.compensation.value, colorAdjustments.contrast.value);
            PlayTo(55.5f);
            Near(new[] { 0.4f, 0f, 70f }, bloom.intensity.value, exposure.compensation.value, colorAdjustments.contrast.value);
        }

        [Fact]
        public void RewindResetsAndLetsTheSongEndAgain()
        {
            var data = ScriptableObject.CreateInstance<RhythmData>();
            // 200 samples at 100 Hz make a 2-second clip.
            data.audioClip = AudioClip.Create("Short", 200, 1, 100, false);
            data.tracks.Add(Values("Bass", (0.5f, 0.5f)));
            AudioScenes.SyncScene scene = AudioScenes.BuildSync(data, clipStart: 1);
            int resets = 0, ends = 0;
            scene.Sync.Reset += () => resets++;
            scene.Sync.SongEnded += () => ends++;
            Host.Frames(20, 0.25f);
            // After twenty frames the song has reset once and ended once. Frequency 3 is the 6 ×
            // Bass rule with the single Bass value 0.5.
            Assert.Equal((1, 1, 3f), (resets, ends, scene.Effect.GetFloat("Frequency")));
            // Moving the director back to 1 is a rewind. Zeroing Frequency shows whether anything
            // is pushed on the rewind frame.
            scene.Director.time = 1;
            scene.Effect.SetFloat("Frequency", 0f);
            Host.Frames(1, 0.25f);
            // The rewind counts as a second reset without a new end, and leaves Frequency at 0 for
            // that frame.
            Assert.Equal((2, 1, 0f), (resets, ends, scene.Effect.GetFloat("Frequency")));
            Host.Frames(8, 0.25f);
            // Eight more frames reach the end again, and SongEnded fires a second time.
            Assert.Equal((2, 2, 3f), (resets, ends, scene.Effect.GetFloat("Frequency")));
        }

        [Fact]
        public void GlitchValuesArePushedAndThePulsePeaksAfterOneSecond()
        {
            AudioScenes.GlitchRun run = AudioScenes.SetupGlitch();
            Assert.Equal((4f, new Vector2(0f, 1f), 2f), (run.Pushed[1].Intensity, run.Pushed[1].Direction, run.Pushed[1].Speed));
            Assert.Equal(6f, run.Pushed[3].Intensity);
            Assert.Equal((new Vector2(-1f, 0.5f), 3f), (run.PulseDirection, run.PulseSpeed));
            Assert.Equal(1f, run.Pulse.OrderByDescending(p => p.Intensity).First().Time);
            // Every fourth pulse sample, five in all, must rise evenly from 0 through half to
            // MaxIntensity and fall back to 0. The line above puts the peak at time 1.
            Near(new[] { 0f, run.MaxIntensity / 2, run.MaxIntensity, run.MaxIntensity / 2, 0f }, run.Pulse.Where((_, i) => i % 4 == 0).Take(5).Select(p => p.Intensity).ToArray());
        }

        [Fact]
        public void BakerSetsDispatchesAndCopiesThePositions()
        {
            AudioScenes.BakerRun run = AudioScenes.SetupPositionBaker();
            Assert.Equal(new[] { "CSMain" }, run.Shader.kernels);
            Assert.Equal(16, run.Shader.Ints["dim"]);
            // Textures are keyed by kernel index and property name, here kernel 0.
            Assert.Same(run.Input, run.Shader.Textures[(0, "PositionTexture")]);
            // Stride 12 is one Vector3 of three 4-byte floats. The buffer must no longer be valid
            // once the run is over.
            Assert.Equal((200, 12, false), (run.Buffer.count, run.Buffer.stride, run.Buffer.IsValid()));
            // One dispatch of kernel 0 with thread groups (3, 3, 1), and one copy into the target.
            Assert.Equal(((0, 3, 3, 1), 1, 1), (run.Dispatch, run.Dispatches, run.Copies));
            Assert.Same(run.Input, run.Target.CopiedFrom);

            // No assertion follows: an empty position list must only not throw.
            new PositionTextureBaker(run.Target, 16).UpdateTexture(new List<Vector3>());
        }

        /// <summary>
        /// The lengths must match first, so a missing value fails instead of being skipped. Each
        /// pair is then compared to three decimal places.
        /// </summary>
        private static void Near(float[] expected, params float[] actual)
        {
            Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; i++)
            {
                Assert.Equal(expected[i], actual[i], 3);
            }
        }

        /// <summary>
        /// Points are added in the order given, and the result is typed as the base Track so it
        /// fits into RhythmData.tracks.
        /// </summary>
        private static Track Values(string name, params (float Time, float Value)[] values)
        {
            var track = new Track<Value>(name);
            foreach ((float time, float value) in values)
            {
                track.Add(new Value { timestamp = time, value = value });
            }

            return track;
        }
    }
}
