using System;
using NAudio.Wave;

namespace AnimateItMobile.Droid.Audio
{
    /// <summary>
    /// Reads just duration more of a 16-bit PCM source, its volume falling from full to silence;
    /// HasFinished once all of it has been read.
    /// </summary>
    public class FadeOutWaveProvider : IWaveProvider
    {
        private readonly IWaveProvider _source;
        private readonly long _fadeFrames;
        private long _position;

        public FadeOutWaveProvider(IWaveProvider source, TimeSpan duration)
        {
            _source = source;
            _fadeFrames = (long)(duration.TotalSeconds * source.WaveFormat.SampleRate);
        }

        public WaveFormat WaveFormat => _source.WaveFormat;

        public bool HasFinished => _position >= _fadeFrames;

        public int Read(byte[] buffer, int offset, int count)
        {
            int blockAlign = WaveFormat.BlockAlign;
            int toRead = (int)Math.Min(count / blockAlign, _fadeFrames - _position) * blockAlign;
            if (toRead <= 0)
                return 0;
            int read = _source.Read(buffer, offset, toRead);
            FadeInWaveProvider.ApplyGain(buffer, offset, read, WaveFormat.Channels, _position, frame => 1f - (float)frame / _fadeFrames);
            _position += read / blockAlign;
            return read;
        }
    }
}
