using NAudio.Wave;
using NLayer;

namespace AnimateItMobile.Droid.Audio
{
    /// <summary>
    /// An mp3 file decoded by NLayer, as a WaveStream of 32-bit float samples.
    /// </summary>
    public class Mp3WaveStream : WaveStream
    {
        private readonly MpegFile _file;
        private readonly WaveFormat _waveFormat;

        public Mp3WaveStream(string path)
        {
            _file = new MpegFile(path);
            _waveFormat = WaveFormat.CreateIeeeFloatWaveFormat(_file.SampleRate, _file.Channels);
        }

        public override WaveFormat WaveFormat => _waveFormat;

        // NLayer counts length and position in bytes of float samples, as WaveStream does.
        public override long Length => _file.Length;

        public override long Position
        {
            get => _file.Position;
            set => _file.Position = value;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return _file.ReadSamples(buffer, offset, count);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _file.Dispose();
            base.Dispose(disposing);
        }
    }
}
