// Stand-in for RhythmTool's analyser (audio analysis package): runs the Analysis components of an object over a clip.
using System;
using UnityEngine;

namespace RhythmTool
{
    public static class RhythmAnalyzer
    {
        /// <summary>
        /// Mixes the clip to mono and cuts it into frames of frameSize every hopSize samples, frame i
        /// centred on sample i * hopSize (zeros outside the clip). Each frame's Hann-windowed FFT
        /// magnitudes (frameSize / 2 bins, scaled so a full-scale sine peaks near 1) go to every
        /// Analysis on the object: Initialize, Process per frame, PostProcess. Returns their tracks and the clip.
        /// </summary>
        public static RhythmData Analyze(AudioClip clip, GameObject analysesObject, int frameSize = 2048, int hopSize = 512)
        {
            if (frameSize < 2 || (frameSize & (frameSize - 1)) != 0)
            {
                throw new ArgumentException("frameSize must be a power of two", nameof(frameSize));
            }

            int channels = Math.Max(1, clip.channels);
            float[] data = new float[clip.samples * channels];
            clip.GetData(data, 0);
            float[] mono = new float[clip.samples];
            for (int i = 0; i < mono.Length; i++)
            {
                float sum = 0;
                for (int c = 0; c < channels; c++)
                {
                    sum += data[i * channels + c];
                }
                mono[i] = sum / channels;
            }

            float[] window = new float[frameSize];
            float windowSum = 0;
            for (int i = 0; i < frameSize; i++)
            {
                window[i] = 0.5f - 0.5f * (float)Math.Cos(2 * Math.PI * i / frameSize);
                windowSum += window[i];
            }

            var analyses = analysesObject.GetComponents<Analysis>();
            foreach (Analysis analysis in analyses)
            {
                analysis.Initialize(clip.frequency, frameSize, hopSize);
            }

            int frameCount = mono.Length / hopSize + 1;
            float[] samples = new float[frameSize];
            float[] re = new float[frameSize];
            float[] im = new float[frameSize];
            float[] magnitude = new float[frameSize / 2];
            for (int frame = 0; frame < frameCount; frame++)
            {
                int offset = frame * hopSize - frameSize / 2;
                for (int i = 0; i < frameSize; i++)
                {
                    int j = offset + i;
                    samples[i] = j >= 0 && j < mono.Length ? mono[j] : 0;
                    re[i] = samples[i] * window[i];
                    im[i] = 0;
                }
                Fft(re, im);
                for (int i = 0; i < magnitude.Length; i++)
                {
                    magnitude[i] = (float)Math.Sqrt(re[i] * re[i] + im[i] * im[i]) * 2 / windowSum;
                }
                foreach (Analysis analysis in analyses)
                {
                    analysis.Process(samples, magnitude, frame);
                }
            }

            RhythmData rhythmData = ScriptableObject.CreateInstance<RhythmData>();
            rhythmData.name = clip.name;
            rhythmData.audioClip = clip;
            foreach (Analysis analysis in analyses)
            {
                analysis.PostProcess();
                rhythmData.tracks.Add(analysis.track);
            }
            return rhythmData;
        }

        /// <summary>In-place iterative radix-2 FFT; the length must be a power of two.</summary>
        private static void Fft(float[] re, float[] im)
        {
            int n = re.Length;
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                {
                    j ^= bit;
                }
                j |= bit;
                if (i < j)
                {
                    (re[i], re[j]) = (re[j], re[i]);
                    (im[i], im[j]) = (im[j], im[i]);
                }
            }
            for (int length = 2; length <= n; length <<= 1)
            {
                double angle = -2 * Math.PI / length;
                for (int i = 0; i < n; i += length)
                {
                    for (int k = 0; k < length / 2; k++)
                    {
                        float wr = (float)Math.Cos(angle * k);
                        float wi = (float)Math.Sin(angle * k);
                        int a = i + k;
                        int b = a + length / 2;
                        float xr = re[b] * wr - im[b] * wi;
                        float xi = re[b] * wi + im[b] * wr;
                        re[b] = re[a] - xr;
                        im[b] = im[a] - xi;
                        re[a] += xr;
                        im[a] += xi;
                    }
                }
            }
        }
    }
}
