// Stand-in for Android.Media.MediaCodec (encoders only): hands out one output sample per input frame (surface input) or input buffer, with its presentation time. A video sample holds the names of the bitmaps its frame drew; an audio sample holds its input unchanged.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Views;
using Java.Nio;

namespace Android.Media
{
	[Flags]
	public enum MediaCodecBufferFlags { None = 0, KeyFrame = 1, SyncFrame = 1, CodecConfig = 2, EndOfStream = 4 }

	[Flags]
	public enum MediaCodecConfigFlags { None = 0, Encode = 1 }

	public enum MediaCodecInfoState { OutputBuffersChanged = -3, OutputFormatChanged = -2, TryAgainLater = -1 }

	public enum MediaCodecCapabilities { Formatsurface = 0x7F000789 }

	public enum MediaCodecProfileType { Aacobjectlc = 2 }

	public sealed partial class MediaCrypto : Java.Lang.Object
	{
	}

	public sealed partial class MediaCodec : Java.Lang.Object
	{
		const int InputBufferCount = 4;
		const int DefaultMaxInputSize = 65536;

		class Sample
		{
			public byte[] Data;
			public long PresentationTimeUs;
			public MediaCodecBufferFlags Flags;
		}

		public sealed partial class BufferInfo : Java.Lang.Object
		{
			public int Offset;
			public int Size;
			public long PresentationTimeUs;
			public MediaCodecBufferFlags Flags;

			public void Set(int newOffset, int newSize, long newTimeUs, MediaCodecBufferFlags newFlags)
			{
				Offset = newOffset;
				Size = newSize;
				PresentationTimeUs = newTimeUs;
				Flags = newFlags;
			}
		}

		readonly object _gate = new object();
		readonly MediaCodecInfo _info;
		readonly string _mime;
		MediaFormat _format;
		Surface _inputSurface;
		bool _started;
		bool _formatReported;
		ByteBuffer[] _inputBuffers;
		bool[] _inputHeld;
		readonly Queue<Sample> _pending = new Queue<Sample>();
		readonly Dictionary<int, ByteBuffer> _outputHeld = new Dictionary<int, ByteBuffer>();
		int _nextOutputIndex;
		long _lastPresentationTimeUs;

		MediaCodec(MediaCodecInfo info, string mime)
		{
			_info = info;
			_mime = mime;
		}

		public static MediaCodec CreateEncoderByType(string type)
		{
			var info = MediaCodecList.Codecs.FirstOrDefault(c => c.IsEncoder && c.GetSupportedTypes().Contains(type, StringComparer.OrdinalIgnoreCase));
			if (info == null)
				throw new IOException("No encoder for " + type);
			return new MediaCodec(info, type);
		}

		bool IsVideo {
			get { return _mime.StartsWith("video/", StringComparison.OrdinalIgnoreCase); }
		}

		public void Configure(MediaFormat format, Surface surface, MediaCrypto crypto, MediaCodecConfigFlags flags)
		{
			if ((flags & MediaCodecConfigFlags.Encode) == 0)
				throw new InvalidOperationException(_info.Name + " can only encode.");
			if (IsVideo) {
				int width = format.GetInteger(MediaFormat.KeyWidth), height = format.GetInteger(MediaFormat.KeyHeight);
				if (!_info.GetCapabilitiesForType(_mime).VideoCapabilities.IsSizeSupported(width, height))
					throw new ArgumentException(_info.Name + " does not support " + width + "x" + height);
			}
			lock (_gate) {
				_format = new MediaFormat(format);
				int size = format.ContainsKey(MediaFormat.KeyMaxInputSize) ? format.GetInteger(MediaFormat.KeyMaxInputSize) : DefaultMaxInputSize;
				_inputBuffers = new ByteBuffer[InputBufferCount];
				_inputHeld = new bool[InputBufferCount];
				for (int i = 0; i < InputBufferCount; i++)
					_inputBuffers[i] = ByteBuffer.AllocateDirect(size);
			}
		}

		/// <summary>The surface to draw the frames on; each frame queued on it (eglSwapBuffers) becomes one output sample.</summary>
		public Surface CreateInputSurface()
		{
			lock (_gate) {
				if (!IsVideo || _format == null || _started || _inputSurface != null)
					throw new InvalidOperationException("CreateInputSurface needs a configured, not yet started video encoder.");
				_inputSurface = new Surface();
				_inputSurface.FrameQueued += OnFrameQueued;
				return _inputSurface;
			}
		}

		void OnFrameQueued(long presentationTimeNs)
		{
			var sources = _inputSurface.LastFrameSources ?? new string[0];
			var data = System.Text.Encoding.UTF8.GetBytes(string.Join("\n", sources));
			// Every frame is flagged as a key frame here, unlike an Android encoder, which marks
			// key frames as the i-frame interval sets.
			AddOutput(new Sample { Data = data, PresentationTimeUs = presentationTimeNs / 1000, Flags = MediaCodecBufferFlags.KeyFrame });
		}

		void AddOutput(Sample sample)
		{
			lock (_gate) {
				if (!_started)
					return;
				_lastPresentationTimeUs = sample.PresentationTimeUs;
				_pending.Enqueue(sample);
				Monitor.PulseAll(_gate);
			}
		}

		public void Start()
		{
			lock (_gate) {
				if (_format == null)
					throw new InvalidOperationException("Start before Configure.");
				_started = true;
			}
		}

		public MediaFormat OutputFormat {
			get {
				lock (_gate) {
					if (_format == null)
						throw new InvalidOperationException("The codec is not configured.");
					// The output format is the configured one unchanged, unlike Android encoders,
					// which report their own format with codec-specific data added.
					return new MediaFormat(_format);
				}
			}
		}

		public int DequeueInputBuffer(long timeoutUs)
		{
			lock (_gate) {
				if (!_started || _inputSurface != null)
					throw new InvalidOperationException("The codec takes no input buffers now.");
				var deadline = DateTime.UtcNow.AddTicks(Math.Max(0, timeoutUs) * 10);
				while (true) {
					int free = Array.IndexOf(_inputHeld, false);
					if (free >= 0) {
						_inputHeld[free] = true;
						return free;
					}
					var wait = deadline - DateTime.UtcNow;
					if (timeoutUs >= 0 && wait <= TimeSpan.Zero)
						return (int)MediaCodecInfoState.TryAgainLater;
					Monitor.Wait(_gate, timeoutUs < 0 ? Timeout.InfiniteTimeSpan : wait);
				}
			}
		}

		public ByteBuffer GetInputBuffer(int index)
		{
			lock (_gate) {
				if (index < 0 || index >= InputBufferCount || !_inputHeld[index])
					throw new InvalidOperationException("Input buffer " + index + " is not dequeued.");
				// Handed out cleared, ready to be filled from its start.
				_inputBuffers[index].Position(0);
				return _inputBuffers[index];
			}
		}

		public void QueueInputBuffer(int index, int offset, int size, long presentationTimeUs, MediaCodecBufferFlags flags)
		{
			byte[] data;
			lock (_gate) {
				if (index < 0 || index >= InputBufferCount || !_inputHeld[index])
					throw new InvalidOperationException("Input buffer " + index + " is not dequeued.");
				data = new byte[size];
				var input = _inputBuffers[index];
				System.Buffer.BlockCopy(input.Bytes, input.ByteOffset + offset, data, 0, size);
				_inputHeld[index] = false;
				Monitor.PulseAll(_gate);
			}
			AddOutput(new Sample { Data = data, PresentationTimeUs = presentationTimeUs, Flags = flags & MediaCodecBufferFlags.EndOfStream });
		}

		public void SignalEndOfInputStream()
		{
			long time;
			lock (_gate) {
				if (_inputSurface == null)
					throw new InvalidOperationException("SignalEndOfInputStream needs surface input.");
				_inputSurface.FrameQueued -= OnFrameQueued;
				time = _lastPresentationTimeUs;
			}
			AddOutput(new Sample { Data = new byte[0], PresentationTimeUs = time, Flags = MediaCodecBufferFlags.EndOfStream });
		}

		/// <summary>
		/// First reports the output format (OutputFormatChanged), then hands out the samples in
		/// order; TryAgainLater when none comes within the timeout (negative: wait for ever).
		/// </summary>
		public int DequeueOutputBuffer(BufferInfo info, long timeoutUs)
		{
			lock (_gate) {
				if (!_started)
					throw new InvalidOperationException("The codec is not started.");
				// No codec config sample ever follows, unlike Android encoders, which usually hand
				// out a buffer flagged CodecConfig first.
				if (!_formatReported) {
					_formatReported = true;
					return (int)MediaCodecInfoState.OutputFormatChanged;
				}
				var deadline = DateTime.UtcNow.AddTicks(Math.Max(0, timeoutUs) * 10);
				while (_pending.Count == 0) {
					var wait = deadline - DateTime.UtcNow;
					if (timeoutUs >= 0 && wait <= TimeSpan.Zero)
						return (int)MediaCodecInfoState.TryAgainLater;
					Monitor.Wait(_gate, timeoutUs < 0 ? Timeout.InfiniteTimeSpan : wait);
				}
				var sample = _pending.Dequeue();
				var buffer = ByteBuffer.AllocateDirect(sample.Data.Length);
				System.Buffer.BlockCopy(sample.Data, 0, buffer.Bytes, buffer.ByteOffset, sample.Data.Length);
				// Indices keep growing here, unlike Android, which reuses a fixed set of output
				// buffer indices.
				int index = _nextOutputIndex++;
				_outputHeld[index] = buffer;
				info.Set(0, sample.Data.Length, sample.PresentationTimeUs, sample.Flags);
				return index;
			}
		}

		public ByteBuffer GetOutputBuffer(int index)
		{
			lock (_gate) {
				ByteBuffer buffer;
				if (!_outputHeld.TryGetValue(index, out buffer))
					throw new InvalidOperationException("Output buffer " + index + " is not dequeued.");
				return buffer;
			}
		}

		public void ReleaseOutputBuffer(int index, bool render)
		{
			lock (_gate) {
				if (!_outputHeld.Remove(index))
					throw new InvalidOperationException("Output buffer " + index + " is not dequeued.");
			}
		}

		public void Stop()
		{
			lock (_gate) {
				// The format stays, so Start may directly follow Stop here; on Android, stop
				// leaves the codec uninitialized and configure must come before start again.
				_started = false;
				_formatReported = false;
				_pending.Clear();
				_outputHeld.Clear();
				if (_inputHeld != null)
					Array.Clear(_inputHeld, 0, _inputHeld.Length);
				if (_inputSurface != null)
					_inputSurface.FrameQueued -= OnFrameQueued;
				Monitor.PulseAll(_gate);
			}
		}

		public void Release()
		{
			Stop();
			lock (_gate) {
				_format = null;
				_inputSurface = null;
			}
		}
	}
}
