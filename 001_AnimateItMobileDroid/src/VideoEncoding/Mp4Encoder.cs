using System;
using System.Collections.Generic;
using Android.Media;
using Android.Views;

namespace AnimateItMobile.Droid.VideoEncoding
{
	/// <summary>
	/// Encodes the frames drawn on InputSurface (H.264) and 16-bit stereo PCM at 44100 Hz (AAC)
	/// into an mp4 file. The encoders and the muxer are released on Dispose.
	/// </summary>
	public class Mp4Encoder : IDisposable
	{
		const string VideoMime = "video/avc";
		const string AudioMime = "audio/mp4a-latm";
		public const int AudioSampleRate = 44100;
		public const int AudioChannels = 2;
		const int AudioBytesPerFrame = 2 * AudioChannels;
		const int AudioChunkBytes = 4096;
		const long TimeoutUs = 10000;

		readonly MediaCodec _videoEncoder;
		readonly MediaCodec _audioEncoder;
		readonly MediaMuxer _muxer;
		readonly MediaCodec.BufferInfo _info = new MediaCodec.BufferInfo ();
		readonly byte[] _audioChunk = new byte[AudioChunkBytes];
		int _videoTrack = -1;
		int _audioTrack = -1;
		bool _muxerStarted;
		long _audioFramesQueued;
		bool _audioEnded;

		public Mp4Encoder (string path, int width, int height, int frameRate)
		{
			var videoFormat = MediaFormat.CreateVideoFormat (VideoMime, width, height);
			videoFormat.SetInteger (MediaFormat.KeyColorFormat, (int)MediaCodecCapabilities.Formatsurface);
			// About a quarter of a bit per pixel.
			videoFormat.SetInteger (MediaFormat.KeyBitRate, width * height * frameRate / 4);
			videoFormat.SetInteger (MediaFormat.KeyFrameRate, frameRate);
			videoFormat.SetInteger (MediaFormat.KeyIFrameInterval, 1);
			_videoEncoder = MediaCodec.CreateEncoderByType (VideoMime);
			_videoEncoder.Configure (videoFormat, null, null, MediaCodecConfigFlags.Encode);
			InputSurface = _videoEncoder.CreateInputSurface ();
			_videoEncoder.Start ();

			var audioFormat = MediaFormat.CreateAudioFormat (AudioMime, AudioSampleRate, AudioChannels);
			audioFormat.SetInteger (MediaFormat.KeyAacProfile, (int)MediaCodecProfileType.Aacobjectlc);
			audioFormat.SetInteger (MediaFormat.KeyBitRate, 128000);
			audioFormat.SetInteger (MediaFormat.KeyMaxInputSize, AudioChunkBytes);
			_audioEncoder = MediaCodec.CreateEncoderByType (AudioMime);
			_audioEncoder.Configure (audioFormat, null, null, MediaCodecConfigFlags.Encode);
			_audioEncoder.Start ();

			_muxer = new MediaMuxer (path, MuxerOutputType.Mpeg4);
		}

		/// <summary>
		/// Each frame drawn on it and stamped (eglPresentationTimeANDROID, eglSwapBuffers) is encoded.
		/// </summary>
		public Surface InputSurface { get; private set; }

		/// <summary>
		/// Asks for each frame in turn with its presentation time (renderFrame draws it on
		/// InputSurface, or returns false to stop), with the audio up to it from fillAudio, then the
		/// audio up to duration, and finishes the file. Returns false when renderFrame stopped it.
		/// </summary>
		public bool Encode (IEnumerable<TimeSpan> frameTimes, TimeSpan duration, FrameRenderRequest renderFrame, FillAudioBuffer fillAudio)
		{
			foreach (var time in frameTimes) {
				if (!renderFrame (time))
					return false;
				QueueAudio (time, fillAudio);
				Drain (_videoEncoder, ref _videoTrack, false);
				Drain (_audioEncoder, ref _audioTrack, false);
			}
			QueueAudio (duration, fillAudio);

			int index = _audioEncoder.DequeueInputBuffer (-1);
			_audioEncoder.QueueInputBuffer (index, 0, 0, AudioTimeUs, MediaCodecBufferFlags.EndOfStream);
			_videoEncoder.SignalEndOfInputStream ();
			bool videoDone = false, audioDone = false;
			while (!videoDone || !audioDone) {
				if (!videoDone)
					videoDone = Drain (_videoEncoder, ref _videoTrack, true);
				if (!audioDone)
					audioDone = Drain (_audioEncoder, ref _audioTrack, true);
			}
			_muxer.Stop ();
			return true;
		}

		long AudioTimeUs {
			get { return _audioFramesQueued * 1000000 / AudioSampleRate; }
		}

		void QueueAudio (TimeSpan until, FillAudioBuffer fillAudio)
		{
			long untilFrames = (long)(until.TotalSeconds * AudioSampleRate);
			while (!_audioEnded && _audioFramesQueued < untilFrames) {
				int index = _audioEncoder.DequeueInputBuffer (TimeoutUs);
				if (index < 0) {
					// Every input buffer is busy: taking output frees them.
					Drain (_audioEncoder, ref _audioTrack, false);
					continue;
				}
				int bytes = (int)Math.Min (AudioChunkBytes, (untilFrames - _audioFramesQueued) * AudioBytesPerFrame);
				var chunk = bytes == AudioChunkBytes ? _audioChunk : new byte[bytes];
				int filled = Math.Max (0, fillAudio (chunk));
				// No more audio: the track ends early.
				if (filled == 0)
					_audioEnded = true;
				_audioEncoder.GetInputBuffer (index).Put (chunk, 0, filled);
				_audioEncoder.QueueInputBuffer (index, 0, filled, AudioTimeUs, MediaCodecBufferFlags.None);
				_audioFramesQueued += filled / AudioBytesPerFrame;
			}
		}

		/// <summary>
		/// Writes the encoder's waiting output to the muxer; at the end of the stream waits for all
		/// of it. Returns true once the encoder's last output has been taken.
		/// </summary>
		bool Drain (MediaCodec encoder, ref int track, bool endOfStream)
		{
			while (true) {
				// The muxer starts once both tracks are known; until then output waits in the encoder.
				if (track >= 0 && !_muxerStarted)
					return false;
				int index = encoder.DequeueOutputBuffer (_info, endOfStream ? TimeoutUs : 0);
				if (index == (int)MediaCodecInfoState.TryAgainLater) {
					if (!endOfStream)
						return false;
					continue;
				}
				if (index == (int)MediaCodecInfoState.OutputFormatChanged) {
					track = _muxer.AddTrack (encoder.OutputFormat);
					if (_videoTrack >= 0 && _audioTrack >= 0) {
						_muxer.Start ();
						_muxerStarted = true;
					}
					continue;
				}
				if (index < 0)
					continue;

				if ((_info.Flags & MediaCodecBufferFlags.CodecConfig) == 0 && _info.Size > 0)
					_muxer.WriteSampleData (track, encoder.GetOutputBuffer (index), _info);
				encoder.ReleaseOutputBuffer (index, false);
				if ((_info.Flags & MediaCodecBufferFlags.EndOfStream) != 0)
					return true;
			}
		}

		public void Dispose ()
		{
			_videoEncoder.Stop ();
			_videoEncoder.Release ();
			_audioEncoder.Stop ();
			_audioEncoder.Release ();
			_muxer.Release ();
		}
	}
}
