// Stand-in for UnityEngine.AudioClip (Unity engine): interleaved sample data a host creates and fills.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private float[] _data;

        public int frequency { get; private set; }
        public int channels { get; private set; }
        public int samples { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples < 0 || channels < 1 || frequency < 1)
            {
                throw new ArgumentException("AudioClip.Create: bad length, channels or frequency");
            }
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, _data = new float[lengthSamples * channels] };
        }

        /// <summary>Copies interleaved data in from sample frame offsetSamples.</summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            int count = Math.Min(data.Length, _data.Length - start);
            if (count < 0) return false;
            Array.Copy(data, 0, _data, start, count);
            return true;
        }

        /// <summary>Copies interleaved data out from sample frame offsetSamples; the rest of data is zeroed.</summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            int count = Math.Max(0, Math.Min(data.Length, _data.Length - start));
            Array.Copy(_data, start, data, 0, count);
            Array.Clear(data, count, data.Length - count);
            return true;
        }
    }
}
