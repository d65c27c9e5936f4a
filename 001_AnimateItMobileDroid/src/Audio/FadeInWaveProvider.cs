/*
 * Read pulls a block from the wrapped source, scales it through ApplyGain while the running frame
 * count is still inside the fade, then advances that count by the whole frames read. The gain is
 * frame/_fadeFrames, so it climbs linearly from 0 at the first frame, and later frames pass
 * unchanged. ApplyGain always decodes two bytes per sample, so the source must be 16-bit.
 */
using System;
using NAudio.Wave;

namespace AnimateItMobile.Droid.Audio
{
    /// <summary>
    /// Passes 16-bit PCM through, its volume rising from silence to full over the first duration.
    /// </summary>
    public class FadeInWaveProvider : IWaveProvider
    {
        private readonly IWaveProvider _source;
        private readonly long _fadeFrames;
        private long _position;

        public FadeInWaveProvider(IWaveProvider source, TimeSpan duration)
        {
            _source = source;
            // At 0.5 s and 44100 Hz this gives 22050 fade frames; a zero duration gives 0, so Read
            // never scales.
            _fadeFrames = (long)(duration.TotalSeconds * source.WaveFormat.SampleRate);
        }

        public WaveFormat WaveFormat => _source.WaveFormat;

        public int Read(byte[] buffer, int offset, int count)
        {
            int read = _source.Read(buffer, offset, count);
            if (_position < _fadeFrames)
                ApplyGain(buffer, offset, read, WaveFormat.Channels, _position, frame => frame < _fadeFrames ? (float)frame / _fadeFrames : 1f);
            _position += read / WaveFormat.BlockAlign;
            return read;
        }

        /// <summary>
        /// Scales 16-bit frames; gain gets each frame's number counted from the start of the fade.
        /// </summary>
        internal static void ApplyGain(byte[] buffer, int offset, int count, int channels, long firstFrame, Func<long, float> gain)
        {
            int frames = count / (2 * channels);
            for (int f = 0; f < frames; f++)
            {
                float g = gain(firstFrame + f);
                for (int c = 0; c < channels; c++)
                {
                    int at = offset + (f * channels + c) * 2;
                    // Joins the low and high byte into a signed sample; 1000 at gain 0.25 becomes
                    // 250.
                    var sample = (short)(buffer[at] | (buffer[at + 1] << 8));
                    var scaled = (short)Math.Round(sample * g);
                    buffer[at] = (byte)scaled;
                    buffer[at + 1] = (byte)(scaled >> 8);
                }
            }
        }
    }
}
