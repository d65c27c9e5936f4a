using System;
using System.Collections.Generic;
using System.IO;
using AnimateItMobile.Core.DataLayer;
using AnimateItMobile.Core.ViewModel;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace AnimateItMobile.Droid.Audio
{
    /// <summary>
    /// The mix of a set of audio clips, read as PCM at 44100 Hz stereo: each clip decoded (wav or
    /// mp3), entered at its ClipStartOffset, cut after MaxDuration, scaled by its Volume and placed
    /// at its TimelineStart. Playback (AudioSession) and the export's audio track both read this.
    /// </summary>
    public class AudioMix : IDisposable
    {
        public const int SampleRate = 44100;
        public const int Channels = 2;

        private readonly List<WaveStream> _readers = new List<WaveStream>();
        private readonly MixingSampleProvider _mixer;
        private float[] _samples = new float[0];

        public AudioMix(IEnumerable<AudioPlaybackMixClip> clips, SoundFilesMirror sfm, DataAccessLayer dataLayer, Guid projectId)
        {
            _mixer = new MixingSampleProvider(WaveFormat.CreateIeeeFloatWaveFormat(SampleRate, Channels));
            foreach (var clip in clips)
            {
                var input = OpenClip(clip, sfm, dataLayer, projectId);
                if (input != null)
                    _mixer.AddMixerInput(input);
            }
        }

        private ISampleProvider OpenClip(AudioPlaybackMixClip clip, SoundFilesMirror sfm, DataAccessLayer dataLayer, Guid projectId)
        {
            // Negative ids are the built-in sounds; the others are the project's imported files.
            var path = clip.ClipId < 0 ? sfm.GetSoundFilePath(clip.ClipId) : dataLayer.GetAudioPath(projectId, clip.ClipId);

            var skip = clip.ClipStartOffset;
            var take = clip.MaxDuration;
            WaveStream reader = string.Equals(Path.GetExtension(path), ".mp3", StringComparison.OrdinalIgnoreCase)
                ? (WaveStream)new Mp3WaveStream(path)
                : new WaveFileReader(path);
            _readers.Add(reader);
            // Nothing of the clip is left to hear.
            if (skip >= reader.TotalTime || take <= TimeSpan.Zero)
                return null;
            if (skip > TimeSpan.Zero)
                reader.CurrentTime = skip;

            var samples = reader.ToSampleProvider();
            if (samples.WaveFormat.Channels == 1)
                samples = samples.ToStereo();
            if (samples.WaveFormat.SampleRate != SampleRate)
                samples = new WdlResamplingSampleProvider(samples, SampleRate);

            if (take != null)
                samples = samples.Take(take.Value);
            // Placed after a stretch of silence rather than by OffsetSampleProvider's DelayBy:
            // NAudio 2.2.1 asks the source for 0 samples past the buffer's end when a delay ends
            // on a read's end, and a float source (mp3, float wav) throws there.
            if (clip.TimelineStart > TimeSpan.Zero)
                samples = new ConcatenatingSampleProvider(new[] { new SilenceProvider(samples.WaveFormat).ToSampleProvider().Take(clip.TimelineStart), samples });
            return new VolumeSampleProvider(samples) { Volume = clip.Volume };
        }

        /// <summary>
        /// Reads the next part of the mix in the given sample format; returns the bytes read, 0
        /// once every clip has ended.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count, AudioRenderOutput output)
        {
            int bytesPerSample = output == AudioRenderOutput.Signed16 ? 2 : 4;
            int sampleCount = count / (bytesPerSample * Channels) * Channels;
            if (_samples.Length < sampleCount)
                _samples = new float[sampleCount];

            int read = _mixer.Read(_samples, 0, sampleCount);
            if (output == AudioRenderOutput.Float32)
            {
                Buffer.BlockCopy(_samples, 0, buffer, offset, read * 4);
            }
            else
            {
                for (int i = 0; i < read; i++)
                {
                    var value = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, Math.Round(_samples[i] * 32768.0)));
                    buffer[offset + i * 2] = (byte)value;
                    buffer[offset + i * 2 + 1] = (byte)(value >> 8);
                }
            }
            return read * bytesPerSample;
        }

        public void Dispose()
        {
            foreach (var reader in _readers)
                reader.Dispose();
            _readers.Clear();
        }
    }
}
