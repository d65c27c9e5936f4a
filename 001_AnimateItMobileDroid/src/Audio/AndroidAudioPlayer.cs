using System;
using System.Threading;
using Android.Media;
using NAudio.Wave;
using TwistedOak.Util;

namespace AnimateItMobile.Droid.Audio
{
    /// <summary>
    /// Plays a WaveStream through an AudioTrack on a thread of its own.
    /// </summary>
    public static class AndroidAudioPlayer
    {
        /// <summary>
        /// Plays the stream to its end, or until the lifetime ends, then disposes the stream and
        /// calls onDone, on the calling thread's SynchronizationContext when it has one.
        /// </summary>
        public static void PlayStream(WaveStream stream, Lifetime lifetime, Action onDone)
        {
            var context = SynchronizationContext.Current;
            IWaveProvider source = stream;
            if (stream.WaveFormat.Encoding != WaveFormatEncoding.Pcm || stream.WaveFormat.BitsPerSample != 16)
                source = stream.ToSampleProvider().ToWaveProvider16();

            var channelOut = source.WaveFormat.Channels == 1 ? ChannelOut.Mono : ChannelOut.Stereo;
            var bufferSize = AudioTrack.GetMinBufferSize(source.WaveFormat.SampleRate, channelOut, Encoding.Pcm16bit);
            var track = new AudioTrack(Stream.Music, source.WaveFormat.SampleRate, channelOut, Encoding.Pcm16bit, bufferSize * 2, AudioTrackMode.Stream);
            var trackLock = new object();
            bool released = false;
            // Silences the track at once; the playing thread then releases it.
            lifetime.WhenDead(() =>
            {
                lock (trackLock)
                {
                    if (!released)
                    {
                        track.Pause();
                        track.Flush();
                    }
                }
            });
            track.Play();

            var thread = new Thread(() =>
            {
                var buffer = new byte[bufferSize];
                long framesWritten = 0;
                int read;
                while (!lifetime.IsDead && (read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    track.Write(buffer, 0, read);
                    framesWritten += read / source.WaveFormat.BlockAlign;
                }
                // The last writes are still playing; done is reported once they have been heard.
                while (!lifetime.IsDead && track.PlaybackHeadPosition < framesWritten)
                    Thread.Sleep(10);

                lock (trackLock)
                {
                    released = true;
                    if (!lifetime.IsDead)
                        track.Stop();
                    track.Release();
                }
                stream.Dispose();

                if (context != null)
                    context.Post(_ => onDone(), null);
                else
                    onDone();
            });
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
