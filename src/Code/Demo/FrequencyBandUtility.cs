/*
 * Measures the energy of a frequency band in a magnitude spectrum. A preset or custom range in Hz
 * is converted to a half-open range of bins, and the root mean square of those bins' magnitudes is
 * returned.
 */
using RhythmTool;
using UnityEngine;

namespace Code.Demo
{
    internal static class FrequencyBandUtility
    {
        /// <summary>
        /// Any value not listed, custom ones included, passes customLow and customHigh through
        /// unchanged; GetBinRange does the clamping.
        /// </summary>
        public static void GetFrequencyRange(FrequencyBandPreset preset, float customLow, float customHigh, out float low, out float high)
        {
            switch (preset)
            {
                case FrequencyBandPreset.SubBass:
                    low = 20;
                    high = 60;
                    break;
                case FrequencyBandPreset.Bass:
                    low = 60;
                    high = 250;
                    break;
                case FrequencyBandPreset.LowMid:
                    low = 250;
                    high = 500;
                    break;
                case FrequencyBandPreset.Mid:
                    low = 500;
                    high = 2000;
                    break;
                case FrequencyBandPreset.HighMid:
                    low = 2000;
                    high = 4000;
                    break;
                case FrequencyBandPreset.Presence:
                    low = 4000;
                    high = 6000;
                    break;
                case FrequencyBandPreset.Brilliance:
                    low = 6000;
                    high = 12000;
                    break;
                default:
                    low = customLow;
                    high = customHigh;
                    break;
            }
        }

        /// <summary>
        /// A frequency maps to bin frequency × frameSize / sampleRate, with the start floored and
        /// the end ceiled and exclusive. At 44100 Hz with frameSize 1024, 60 to 250 Hz gives 1.39 →
        /// 1 and 5.80 → 6, so bins 1 to 5. At least one bin below magnitudeLength is always
        /// returned.
        /// </summary>
        public static void GetBinRange(float lowFrequency, float highFrequency, int sampleRate, int frameSize, int magnitudeLength, out int startBin, out int endBin)
        {
            float nyquist = sampleRate * 0.5f;
            lowFrequency = Mathf.Clamp(lowFrequency, 0, nyquist);
            // High is pushed at least 1 Hz above low before both are held to the Nyquist limit.
            highFrequency = Mathf.Clamp(Mathf.Max(highFrequency, lowFrequency + 1), 1, nyquist);

            startBin = Mathf.FloorToInt(lowFrequency * frameSize / sampleRate);
            endBin = Mathf.CeilToInt(highFrequency * frameSize / sampleRate);
            startBin = Mathf.Clamp(startBin, 0, magnitudeLength - 1);
            endBin = Mathf.Clamp(Mathf.Max(endBin, startBin + 1), startBin + 1, magnitudeLength);
        }

        /// <summary>
        /// Root mean square of magnitude[startBin] up to magnitude[endBin - 1]; a range from
        /// GetBinRange always has at least one bin.
        /// </summary>
        public static float GetBandEnergy(float[] magnitude, int startBin, int endBin)
        {
            float sum = 0;
            for (int i = startBin; i < endBin; i++)
            {
                sum += magnitude[i] * magnitude[i];
            }
            return Mathf.Sqrt(sum / (endBin - startBin));
        }

        /// <summary>
        /// Falls back to the preset's enum name when no track name is given.
        /// </summary>
        public static string GetTrackName(string trackName, FrequencyBandPreset preset)
        {
            if (!string.IsNullOrEmpty(trackName))
            {
                return trackName;
            }

            return preset.ToString();
        }
    }
}
