/*
 * Detects hits in one frequency band and records them as RhythmTool onsets. Each frame, the band's
 * spectral flux is partly standardised against a running mean and deviation and written to a ring
 * buffer of BufferSize frames. A frame becomes an onset when, half a window later, it is the
 * window's largest value, beats the window mean by Threshold and lies at least MinimumInterval
 * after the last onset. PostProcess can scale strengths to 0..1 by the strongest hit. Initialize
 * must run before Process, since it sizes the buffers and bins.
 */
using UnityEngine;

namespace Code.Demo
{
    [AddComponentMenu("RhythmTool/Frequency Band Onsets")]
    public class FrequencyBandOnsets : RhythmTool.Analysis<RhythmTool.Onset>
    {
        [SerializeField]
        private string TrackName = "Bass Hits";

        [SerializeField]
        private FrequencyBandPreset Preset = FrequencyBandPreset.Bass;

        [SerializeField]
        [Min(0)]
        private float CustomLowFrequency = 60;

        [SerializeField]
        [Min(1)]
        private float CustomHighFrequency = 250;

        [SerializeField]
        [Range(0, 1)]
        [Tooltip("A higher value helps find hits in quiet bands, but can add false positives.")]
        private float Normalization = 0.35f;

        [SerializeField]
        [Range(0, 3)]
        [Tooltip("Lower values make hit detection more sensitive.")]
        private float Threshold = 0.35f;

        [SerializeField]
        [Range(4, 64)]
        [Tooltip("Minimum spacing and local peak window, in analysis frames.")]
        private int BufferSize = 12;

        [SerializeField]
        [Min(0)]
        private float MinimumInterval = 0.08f;

        [SerializeField]
        private bool NormalizeStrength = true;

        private int _startBin;
        private int _endBin;
        /// <summary>
        /// Minimum spacing between onsets in analysis frames, derived from MinimumInterval in
        /// seconds.
        /// </summary>
        private int _minimumIntervalFrames;
        private int _lastOnsetFrame;
        /// <summary>
        /// Running mean and sum of squared deviations of the flux, updated online in Normalize.
        /// </summary>
        private float _mean;
        private float _m2;
        /// <summary>
        /// Ring buffer indexed by frameIndex % BufferSize.
        /// </summary>
        private float[] _buffer;
        /// <summary>
        /// Band magnitudes of the previous frame. They start at zero, so the first frame's flux is
        /// its full band power.
        /// </summary>
        private float[] _previousMagnitude;

        public override string name
        {
            get { return FrequencyBandUtility.GetTrackName(TrackName, Preset); }
        }

        public override void Initialize(int sampleRate, int frameSize, int hopSize)
        {
            base.Initialize(sampleRate, frameSize, hopSize);

            float lowFrequency;
            float highFrequency;
            FrequencyBandUtility.GetFrequencyRange(Preset, CustomLowFrequency, CustomHighFrequency, out lowFrequency, out highFrequency);
            FrequencyBandUtility.GetBinRange(lowFrequency, highFrequency, sampleRate, frameSize, frameSize / 2, out _startBin, out _endBin);

            // Frames per second are sampleRate / hopSize. For example, 0.08 s at 44100 Hz with a
            // hop of 512 is 6.89 frames, rounded to 7 and never below 1.
            _minimumIntervalFrames = Mathf.Max(1, Mathf.RoundToInt(MinimumInterval * sampleRate / hopSize));
            // Places the last onset BufferSize frames before frame 0. With BufferSize 12, a hit at
            // frame 0 is then 12 frames away and passes a 7-frame minimum.
            _lastOnsetFrame = -BufferSize;
            // The initial mean of 1 is overwritten by the first sample, since that update divides
            // by 1.
            _mean = 1;
            _m2 = 0;
            _buffer = new float[BufferSize];
            _previousMagnitude = new float[frameSize / 2];
        }

        public override void Process(float[] samples, float[] magnitude, int frameIndex)
        {
            base.Process(samples, magnitude, frameIndex);

            float sample = Normalize(SpectralFlux(magnitude));
            if (!IsFinite(sample))
            {
                sample = 0;
            }
            _buffer[frameIndex % BufferSize] = sample;

            int maxIndex = RhythmTool.Util.MaxIndex(_buffer, 0, BufferSize);
            // Finds the slot of the frame BufferSize / 2 frames back, the centre of the window.
            // With BufferSize 12 and frameIndex 30, that is frame 24 in slot 0, compared against
            // frames 19 to 30. C# % keeps a negative sign, so early frames wrap: frameIndex 2
            // gives -4, which becomes 8.
            int offset = (frameIndex - BufferSize / 2) % BufferSize;
            if (offset < 0)
            {
                offset += BufferSize;
            }

            // Only a centre frame that is the window's maximum can be an onset, which delays
            // detection by half a window.
            if (offset != maxIndex)
            {
                return;
            }

            float peak = _buffer[maxIndex];
            float mean = RhythmTool.Util.Mean(_buffer, 0, BufferSize);
            // The hit is timed at the peak's frame, not at the current frame.
            int onsetFrame = frameIndex - BufferSize / 2;

            // Example: a window mean of 0.2 with Threshold 0.35 needs a peak above 0.55.
            if (!IsFinite(peak) || peak <= mean + Threshold || onsetFrame - _lastOnsetFrame < _minimumIntervalFrames)
            {
                return;
            }

            track.Add(new RhythmTool.Onset()
            {
                timestamp = FrameIndexToSeconds(onsetFrame),
                strength = peak
            });
            _lastOnsetFrame = onsetFrame;
        }

        public override void PostProcess()
        {
            if (!NormalizeStrength)
            {
                return;
            }

            // Non-finite strengths are left out of the maximum and set to 0 below.
            float max = 0;
            for (int i = 0; i < track.count; ++i)
            {
                if (!IsFinite(track[i].strength))
                {
                    continue;
                }

                max = Mathf.Max(max, track[i].strength);
            }

            if (max <= Mathf.Epsilon)
            {
                return;
            }

            for (int i = 0; i < track.count; ++i)
            {
                if (!IsFinite(track[i].strength))
                {
                    track[i].strength = 0;
                    continue;
                }

                track[i].strength = Mathf.Clamp01(track[i].strength / max);
            }
        }

        private float SpectralFlux(float[] magnitude)
        {
            float flux = 0;
            // Only increases in power count, so falling energy adds nothing.
            for (int i = _startBin; i < _endBin; ++i)
            {
                float power = magnitude[i] * magnitude[i];
                float previousPower = _previousMagnitude[i] * _previousMagnitude[i];
                if (!IsFinite(power) || !IsFinite(previousPower))
                {
                    continue;
                }

                flux += Mathf.Max(power - previousPower, 0);
            }

            // Only the band bins are copied, since they are the only ones ever read.
            CopyBandToPreviousMagnitude(magnitude);
            // Averaged per bin, so wide and narrow bands are comparable. A zero-width band gives a
            // non-finite value, which Normalize turns into 0.
            return flux / (_endBin - _startBin);
        }

        private void CopyBandToPreviousMagnitude(float[] magnitude)
        {
            for (int i = _startBin; i < _endBin; ++i)
            {
                _previousMagnitude[i] = magnitude[i];
            }
        }

        private float Normalize(float sample)
        {
            // Non-finite input returns before the statistics are updated, so it never enters the
            // mean.
            if (!IsFinite(sample))
            {
                return 0;
            }

            float delta = sample - _mean;
            // Welford's online update over frameIndex + 1 samples; std is the population
            // deviation.
            _mean = _mean + delta / (frameIndex + 1);
            _m2 = _m2 + delta * (sample - _mean);
            float std = Mathf.Sqrt(_m2 / (frameIndex + 1));
            if (!IsFinite(std) || std <= Mathf.Epsilon)
            {
                // The first sample always lands here: the mean becomes the sample and _m2 stays 0,
                // so it returns 0.
                return 0;
            }

            // Blends the raw flux with its z-score; Normalization 0.35 gives 0.65 * raw + 0.35 *
            // z.
            return Mathf.Lerp(sample, (sample - _mean) / std, Normalization);
        }

        private static bool IsFinite(float value)
        {
            return !float.IsNaN(value) && !float.IsInfinity(value);
        }
    }
}
