/*
 * Turns the spectrum of one frequency band into a smoothed energy track for RhythmTool. Initialize
 * maps the preset or custom range to FFT bins. Process measures and smooths the band energy every
 * frame and emits a value every Interval frames. PostProcess rescales the whole track once
 * analysis ends. TrackName and Preset form the track name that listeners look up.
 */
using UnityEngine;

namespace Code.Demo
{
    [AddComponentMenu("RhythmTool/Frequency Band Energy")]
    public class FrequencyBandEnergy : RhythmTool.Analysis<RhythmTool.Value>
    {
        [SerializeField]
        private string TrackName = "Bass";

        [SerializeField]
        private FrequencyBandPreset Preset = FrequencyBandPreset.Bass;

        [SerializeField]
        [Min(0)]
        private float CustomLowFrequency = 60;

        [SerializeField]
        [Min(1)]
        private float CustomHighFrequency = 250;

        [SerializeField]
        [Range(1, 64)]
        [Tooltip("How often to emit a value, in analysis frames.")]
        private int Interval = 4;

        [SerializeField]
        [Range(0, 0.98f)]
        private float Smoothing = 0.65f;

        [SerializeField]
        [Tooltip("Use the band's share of total energy instead of raw band energy.")]
        private bool RelativeToFullSpectrum = false;

        [SerializeField]
        private bool NormalizeToPeak = true;

        [SerializeField]
        [Min(0.01f)]
        private float Gain = 1;

        [SerializeField]
        [Min(0.01f)]
        [Tooltip("Values below 1 exaggerate quiet details. Values above 1 emphasize peaks.")]
        private float ResponsePower = 1;

        /// <summary>
        /// Bin range of the band in the magnitude spectrum, set by Initialize; Initialize must run
        /// before Process.
        /// </summary>
        private int _startBin;
        private int _endBin;
        /// <summary>
        /// Running smoothed energy, updated on every frame, including frames that emit no value.
        /// </summary>
        private float _smoothedEnergy;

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
            // The bin count is frameSize / 2, the usable half of the FFT.
            FrequencyBandUtility.GetBinRange(lowFrequency, highFrequency, sampleRate, frameSize, frameSize / 2, out _startBin, out _endBin);
            _smoothedEnergy = 0;
        }

        public override void Process(float[] samples, float[] magnitude, int frameIndex)
        {
            base.Process(samples, magnitude, frameIndex);

            float energy = FrequencyBandUtility.GetBandEnergy(magnitude, _startBin, _endBin);

            if (RelativeToFullSpectrum)
            {
                float totalEnergy = FrequencyBandUtility.GetBandEnergy(magnitude, 0, magnitude.Length);
                // A silent frame keeps its raw band energy instead of being divided by nearly
                // zero.
                if (totalEnergy > Mathf.Epsilon)
                {
                    energy /= totalEnergy;
                }
            }

            // Frame 0 starts fresh. After that, new = energy * (1 - Smoothing) + old * Smoothing.
            // With Smoothing 0.65, old 1 and energy 0, the result is 0.65.
            _smoothedEnergy = (frameIndex == 0) ? energy : Mathf.Lerp(energy, _smoothedEnergy, Smoothing);

            // With Interval 4, values are emitted at frames 0, 4, 8 and so on.
            if ((frameIndex % Interval) != 0)
            {
                return;
            }

            track.Add(new RhythmTool.Value()
            {
                timestamp = FrameIndexToSeconds(frameIndex),
                value = _smoothedEnergy
            });
        }

        public override void PostProcess()
        {
            float max = 0;
            for (int i = 0; i < track.count; ++i)
            {
                max = Mathf.Max(max, track[i].value);
            }

            // An all-silent track is left as it is.
            if (max <= Mathf.Epsilon)
            {
                return;
            }

            for (int i = 0; i < track.count; ++i)
            {
                RhythmTool.Value entry = track[i];
                // Example: with NormalizeToPeak, a value at a quarter of the peak, Gain 1 and
                // ResponsePower 0.5 gives 0.25^0.5 = 0.5. The result is then clamped to 0..1.
                float value = NormalizeToPeak ? entry.value / max : entry.value;
                value = Mathf.Pow(Mathf.Max(0, value * Gain), ResponsePower);
                entry.value = Mathf.Clamp01(value);
            }
        }
    }
}
