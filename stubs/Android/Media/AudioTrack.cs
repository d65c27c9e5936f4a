// Stand-in for Android.Media.AudioTrack, the speaker: plays in real time (paced by the sample rate) and appends what it plays to AndroidStub.Device.SpeakerWav while its device runs.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Android.Media
{
	public partial class AudioTrack : Java.Lang.Object
	{
		const int ErrorInvalidOperation = -3;
		// Pacing step: a write is played out in slices of this many milliseconds.
		const int SliceMs = 10;

		enum TrackState { Stopped, Playing, Paused, Released }

		readonly object _gate = new object();
		readonly int _sampleRate;
		readonly int _channels;
		readonly Encoding _encoding;
		readonly int _bytesPerFrame;
		TrackState _state = TrackState.Stopped;
		long _framesPlayed;
		long _framesAtPlay;
		readonly Stopwatch _clock = new Stopwatch();
		readonly object _device = AndroidStub.Host.Loop;

		public AudioTrack(Stream streamType, int sampleRateInHz, ChannelOut channelConfig, Encoding audioFormat, int bufferSizeInBytes, AudioTrackMode mode)
		{
			if (sampleRateInHz != Speaker.SampleRate)
				throw new ArgumentException("The stand-in speaker plays " + Speaker.SampleRate + " Hz only, not " + sampleRateInHz + " Hz.");
			if (audioFormat != Encoding.Pcm16bit && audioFormat != Encoding.PcmFloat)
				throw new ArgumentException("Unsupported encoding " + audioFormat);
			_sampleRate = sampleRateInHz;
			_channels = channelConfig == ChannelOut.Mono ? 1 : 2;
			_encoding = audioFormat;
			_bytesPerFrame = _channels * (audioFormat == Encoding.PcmFloat ? 4 : 2);
		}

		public static int GetMinBufferSize(int sampleRateInHz, ChannelOut channelConfig, Encoding audioFormat)
		{
			int bytesPerFrame = (channelConfig == ChannelOut.Mono ? 1 : 2) * (audioFormat == Encoding.PcmFloat ? 4 : 2);
			// About 40 ms, a typical minimum.
			return sampleRateInHz / 25 * bytesPerFrame;
		}

		/// <summary>Frames played since the track was created.</summary>
		public int PlaybackHeadPosition {
			get {
				lock (_gate) {
					if (_state != TrackState.Playing)
						return (int)_framesPlayed;
					long byClock = _framesAtPlay + (long)(_clock.Elapsed.TotalSeconds * _sampleRate);
					return (int)Math.Min(_framesPlayed, byClock);
				}
			}
		}

		public void Play()
		{
			lock (_gate) {
				if (_state == TrackState.Released)
					throw new InvalidOperationException("play() called on a released AudioTrack.");
				if (_state == TrackState.Playing)
					return;
				_state = TrackState.Playing;
				_framesAtPlay = _framesPlayed;
				_clock.Restart();
				Monitor.PulseAll(_gate);
			}
		}

		public void Pause()
		{
			SetState(TrackState.Paused);
		}

		public void Stop()
		{
			SetState(TrackState.Stopped);
		}

		public void Flush()
		{
			// Nothing is held back: a write plays each slice as its time comes.
		}

		public void Release()
		{
			SetState(TrackState.Released);
		}

		void SetState(TrackState state)
		{
			lock (_gate) {
				if (_state == TrackState.Released)
					return;
				_state = state;
				_clock.Stop();
				Monitor.PulseAll(_gate);
			}
		}

		/// <summary>
		/// Blocks while the data plays. Returns the bytes played, which is fewer than asked when the
		/// track is paused, stopped or released meanwhile; returns -3 when it is not playing.
		/// </summary>
		public int Write(byte[] audioData, int offsetInBytes, int sizeInBytes)
		{
			int frames = sizeInBytes / _bytesPerFrame;
			int sliceFrames = _sampleRate * SliceMs / 1000;
			int done = 0;
			while (done < frames) {
				int n = Math.Min(sliceFrames, frames - done);
				lock (_gate) {
					if (_state != TrackState.Playing)
						return done == 0 ? ErrorInvalidOperation : done * _bytesPerFrame;
					// The slice plays once the clock reaches its start.
					while (_state == TrackState.Playing) {
						double due = (double)(_framesPlayed - _framesAtPlay) / _sampleRate;
						int waitMs = (int)Math.Ceiling((due - _clock.Elapsed.TotalSeconds) * 1000);
						if (waitMs <= 0)
							break;
						Monitor.Wait(_gate, waitMs);
					}
					if (_state != TrackState.Playing)
						return done * _bytesPerFrame;
					Speaker.Append(_device, ToSpeakerFormat(audioData, offsetInBytes + done * _bytesPerFrame, n));
					_framesPlayed += n;
				}
				done += n;
			}
			return done * _bytesPerFrame;
		}

		byte[] ToSpeakerFormat(byte[] data, int offset, int frames)
		{
			var output = new byte[frames * 4];
			for (int f = 0; f < frames; f++) {
				for (int c = 0; c < 2; c++) {
					int channel = _channels == 1 ? 0 : c;
					int at = offset + f * _bytesPerFrame;
					short sample;
					if (_encoding == Encoding.PcmFloat) {
						float v = BitConverter.ToSingle(data, at + channel * 4);
						sample = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, Math.Round(v * 32768.0)));
					} else {
						sample = BitConverter.ToInt16(data, at + channel * 2);
					}
					output[f * 4 + c * 2] = (byte)sample;
					output[f * 4 + c * 2 + 1] = (byte)(sample >> 8);
				}
			}
			return output;
		}
	}

	/// <summary>The device's speaker: one WAV file that grows with everything played, its header kept valid after each append.</summary>
	static class Speaker
	{
		public const int SampleRate = 44100;
		const int Channels = 2;
		const int HeaderSize = 44;
		internal static readonly object Gate = new object();

		/// <summary>Adds what a track made on the device plays; once that device is switched off, nothing reaches its folder.</summary>
		public static void Append(object device, byte[] pcm16Stereo)
		{
			lock (Gate) {
				var running = AndroidStub.Host.Loop;
				if (device != running || (running != null && running.Stopped))
					return;
				using (var fs = new FileStream(AndroidStub.Device.SpeakerWav, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite)) {
					var w = new BinaryWriter(fs);
					if (fs.Length < HeaderSize) {
						fs.SetLength(0);
						w.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
						w.Write(0);
						w.Write(System.Text.Encoding.ASCII.GetBytes("WAVEfmt "));
						w.Write(16);
						w.Write((short)1);
						w.Write((short)Channels);
						w.Write(SampleRate);
						w.Write(SampleRate * Channels * 2);
						w.Write((short)(Channels * 2));
						w.Write((short)16);
						w.Write(System.Text.Encoding.ASCII.GetBytes("data"));
						w.Write(0);
					}
					fs.Seek(0, SeekOrigin.End);
					w.Write(pcm16Stereo);
					long length = fs.Length;
					fs.Seek(4, SeekOrigin.Begin);
					w.Write((int)(length - 8));
					fs.Seek(40, SeekOrigin.Begin);
					w.Write((int)(length - HeaderSize));
					w.Flush();
				}
			}
		}
	}
}
