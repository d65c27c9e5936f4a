// Stand-in for Android.Media.MediaActionSound: plays a short click through the speaker (AudioTrack) without blocking the caller.
using System;
using System.Threading;

namespace Android.Media
{
	public partial class MediaActionSound : Java.Lang.Object
	{
		const int ClickMs = 60;

		public void Play(MediaActionSoundType soundName)
		{
			var thread = new Thread(() => {
				int frames = Speaker.SampleRate * ClickMs / 1000;
				var pcm = new byte[frames * 2];
				var random = new Random(1);
				for (int i = 0; i < frames; i++) {
					// A burst of noise that dies away.
					double envelope = Math.Exp(-8.0 * i / frames);
					short s = (short)(envelope * (random.NextDouble() * 2 - 1) * 16000);
					pcm[i * 2] = (byte)s;
					pcm[i * 2 + 1] = (byte)(s >> 8);
				}
				var track = new AudioTrack(Stream.System, Speaker.SampleRate, ChannelOut.Mono, Encoding.Pcm16bit, pcm.Length, AudioTrackMode.Stream);
				track.Play();
				track.Write(pcm, 0, pcm.Length);
				track.Stop();
				track.Release();
			});
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>Each click makes and releases its own track, so nothing is held here.</summary>
		public void Release()
		{
		}
	}
}
