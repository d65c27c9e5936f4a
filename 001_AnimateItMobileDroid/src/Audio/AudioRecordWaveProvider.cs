using System;
using Android.Media;
using NAudio.Wave;

namespace AnimateItMobile.Droid.Audio
{
    /// <summary>
    /// The microphone as an IWaveProvider: 44100 Hz mono 16-bit PCM, recording from construction
    /// until Dispose. Read blocks until the asked bytes have been recorded.
    /// </summary>
    public class AudioRecordWaveProvider : IWaveProvider, IDisposable
    {
        private const int SampleRate = 44100;

        private readonly AudioRecord _record;

        public AudioRecordWaveProvider()
        {
            BufferSize = AudioRecord.GetMinBufferSize(SampleRate, ChannelIn.Mono, Encoding.Pcm16bit);
            WaveFormat = new WaveFormat(SampleRate, 16, 1);
            _record = new AudioRecord(AudioSource.Mic, SampleRate, ChannelIn.Mono, Encoding.Pcm16bit, BufferSize * 2);
            _record.StartRecording();
        }

        /// <summary>
        /// Bytes worth reading at a time.
        /// </summary>
        public int BufferSize { get; private set; }

        public WaveFormat WaveFormat { get; private set; }

        public int Read(byte[] buffer, int offset, int count)
        {
            int read = _record.Read(buffer, offset, count);
            // AudioRecord reports its errors as negative counts; they read as no data.
            return Math.Max(0, read);
        }

        public void Dispose()
        {
            _record.Stop();
            _record.Release();
        }
    }
}
