using System;
using System.Collections.Generic;
using System.Threading;
using Android.Media;
using AnimateItMobile.Core.DataLayer;
using AnimateItMobile.Core.ViewModel;

namespace AnimateItMobile.Droid.Audio
{
    /// <summary>
    /// Plays the mix of a set of clips through an AudioTrack on a thread of its own. onEnd (may be
    /// null) is called once the whole mix has played, on the thread that called Play when it has a
    /// SynchronizationContext; Dispose stops the sound at once and no onEnd follows.
    /// </summary>
    public class AudioSession : IDisposable
    {
        private readonly AudioMix _mix;
        private readonly Action _onEnd;
        private readonly object _lock = new object();
        private AudioTrack _track;
        private bool _playing;
        private volatile bool _disposed;

        public AudioSession(IEnumerable<AudioPlaybackMixClip> clips, SoundFilesMirror sfm, DataAccessLayer dataLayer, Guid projectId, Action onEnd)
        {
            _mix = new AudioMix(clips, sfm, dataLayer, projectId);
            _onEnd = onEnd;
        }

        public void Play()
        {
            var context = SynchronizationContext.Current;
            var bufferSize = AudioTrack.GetMinBufferSize(AudioMix.SampleRate, ChannelOut.Stereo, Encoding.Pcm16bit);
            lock (_lock)
            {
                if (_disposed || _playing)
                    return;
                _playing = true;
                _track = new AudioTrack(Stream.Music, AudioMix.SampleRate, ChannelOut.Stereo, Encoding.Pcm16bit, bufferSize * 2, AudioTrackMode.Stream);
                _track.Play();
            }
            var thread = new Thread(() => PlayMix(bufferSize, context));
            thread.IsBackground = true;
            thread.Start();
        }

        private void PlayMix(int bufferSize, SynchronizationContext context)
        {
            var buffer = new byte[bufferSize];
            long framesWritten = 0;
            while (!_disposed)
            {
                int read = _mix.Read(buffer, 0, buffer.Length, AudioRenderOutput.Signed16);
                if (read == 0)
                    break;
                _track.Write(buffer, 0, read);
                framesWritten += read / (2 * AudioMix.Channels);
            }
            // The last writes are still playing; the end is reported once they have been heard.
            while (!_disposed && _track.PlaybackHeadPosition < framesWritten)
                Thread.Sleep(10);

            bool reachedEnd;
            lock (_lock)
            {
                reachedEnd = !_disposed;
                if (reachedEnd)
                    _track.Stop();
                _track.Release();
                _track = null;
                _mix.Dispose();
            }

            if (!reachedEnd || _onEnd == null)
                return;
            if (context != null)
                context.Post(_ => { if (!_disposed) _onEnd(); }, null);
            else
                _onEnd();
        }

        public void Dispose()
        {
            lock (_lock)
            {
                if (_disposed)
                    return;
                _disposed = true;
                if (_track != null)
                {
                    // Silences the track at once; the playing thread then releases it.
                    _track.Pause();
                    _track.Flush();
                }
                else if (!_playing)
                {
                    _mix.Dispose();
                }
            }
        }
    }
}
