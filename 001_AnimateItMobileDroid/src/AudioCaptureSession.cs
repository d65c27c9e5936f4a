/*
 * Records audio into a temporary WAV file on a dedicated thread until the given lifetime ends, and
 * hands the file path back through a task. Samples flow from an AudioRecordWaveProvider through a
 * 20 ms fade-in into a WaveFileWriter. Once the lifetime is dead, the same chain is wrapped in a
 * fade-out and drained until the fade finishes, so the recording begins and ends with short ramps
 * rather than abrupt cuts.
 */
using System;
using System.IO;
using AnimateItMobile.Droid.Audio;
using System.Threading;
using System.Threading.Tasks;
using Java.IO;
using Android.Media;
using TwistedOak.Util;
using NAudio.Wave;


namespace AnimateItMobile.Droid
{
    public static class AudioCaptureSession
    {
        private static readonly TimeSpan FadeInOutDuration = TimeSpan.FromMilliseconds(20);
        // Returns a task that result in a file output with the audio content that was currently captured.
        public static Task<string> Start(Lifetime lifetime)
        {
            // Bridges the capture thread to the caller; the task completes only when the thread
            // reaches SetResult at the end of its body.
            var taskCompletion = new TaskCompletionSource<string>();
            var t = new Thread(() =>
            {
                var file = Java.IO.File.CreateTempFile("audioCapture", ".wav");

                using (var inputWaveProvider = new AudioRecordWaveProvider())
                {
                    var inWithFadeIn = new FadeInWaveProvider(inputWaveProvider, FadeInOutDuration);
                     
                    // Each read returns at most one provider buffer's worth of bytes.
                    var buffer = new byte[inputWaveProvider.BufferSize];
                    using (var writer = new WaveFileWriter(file.AbsolutePath, inputWaveProvider.WaveFormat))
                    {
                        // The lifetime is checked once per read, so capture stops after the read
                        // that follows its death.
                        while (!lifetime.IsDead)
                        {
                            int bytesRead = inWithFadeIn.Read(buffer, 0, buffer.Length);
                            if (bytesRead > 0)
                                writer.Write(buffer, 0, bytesRead);
                            if (bytesRead == 0)
                                Thread.Sleep(0);    // Sometimes the audio source isn't fully ready to go.

                        }

                        // Wrapping inWithFadeIn keeps reading from the same position, so the
                        // fade-out continues the recording without a gap.
                        var fadeOutProvider = new FadeOutWaveProvider(inWithFadeIn, FadeInOutDuration);
                        while(!fadeOutProvider.HasFinished)     // Finish off the fade.
                        {
                            int bytesRead = fadeOutProvider.Read(buffer, 0, buffer.Length);
                            if (bytesRead > 0)
                                writer.Write(buffer, 0, bytesRead);
                            if (bytesRead == 0)
                                Thread.Sleep(0);    // Sometimes the audio source isn't fully ready to go.
                        }

                    }
                }

                // The result is set only after both using blocks have closed, so the writer has
                // finished the WAV file before the caller receives its path.
                taskCompletion.SetResult(file.AbsolutePath);
            });          
            t.Start();
            return taskCompletion.Task;
        }
      
    }
}
