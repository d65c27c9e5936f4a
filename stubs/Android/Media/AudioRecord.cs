// Stand-in for Android.Media.AudioRecord, the microphone: delivers in real time what the WAV file AndroidStub.Device.MicrophoneWav holds (from its start, silence before it is set and after its end).
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Android.Media
{
	public partial class AudioRecord : Java.Lang.Object
	{
		const int ErrorInvalidOperation = -3;

		readonly object _gate = new object();
		readonly int _sampleRate;
		readonly int _channels;
		readonly Encoding _encoding;
		readonly int _bytesPerFrame;
		bool _recording;
		long _framesDelivered;
		readonly Stopwatch _clock = new Stopwatch();
		MicrophoneSource _source;

		public AudioRecord(AudioSource audioSource, int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat, int bufferSizeInBytes)
		{
			if (audioFormat != Encoding.Pcm16bit && audioFormat != Encoding.PcmFloat)
				throw new ArgumentException("Unsupported encoding " + audioFormat);
			// audioSource and bufferSizeInBytes are not used in this stub, unlike Android, which
			// opens that input with a buffer of that size.
			_sampleRate = sampleRateInHz;
			_channels = channelConfig == ChannelIn.Mono ? 1 : 2;
			_encoding = audioFormat;
			_bytesPerFrame = _channels * (audioFormat == Encoding.PcmFloat ? 4 : 2);
		}

		/// <summary>
		/// Always returns a size computed from the arguments, never an error code, unlike Android,
		/// which asks the device and returns an error for unsupported parameters.
		/// </summary>
		public static int GetMinBufferSize(int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat)
		{
			int bytesPerFrame = (channelConfig == ChannelIn.Mono ? 1 : 2) * (audioFormat == Encoding.PcmFloat ? 4 : 2);
			// About 40 ms, a typical minimum.
			return sampleRateInHz / 25 * bytesPerFrame;
		}

		public void StartRecording()
		{
			lock (_gate) {
				_recording = true;
				_framesDelivered = 0;
				_source = null;
				_clock.Restart();
			}
		}

		public void Stop()
		{
			lock (_gate) {
				_recording = false;
				_clock.Stop();
				Monitor.PulseAll(_gate);
			}
		}

		public void Release()
		{
			Stop();
			lock (_gate) {
				if (_source != null)
					_source.Dispose();
				_source = null;
			}
		}

		/// <summary>
		/// Blocks until the asked bytes have been heard, then returns them. Returns -3 when not
		/// recording; fewer bytes when stopped meanwhile.
		/// </summary>
		public int Read(byte[] audioData, int offsetInBytes, int sizeInBytes)
		{
			int frames = sizeInBytes / _bytesPerFrame;
			lock (_gate) {
				if (!_recording)
					return ErrorInvalidOperation;
				while (_recording) {
					double due = (double)(_framesDelivered + frames) / _sampleRate;
					int waitMs = (int)Math.Ceiling((due - _clock.Elapsed.TotalSeconds) * 1000);
					if (waitMs <= 0)
						break;
					Monitor.Wait(_gate, waitMs);
				}
				if (!_recording) {
					// What has been heard up to the stop is still handed over.
					frames = (int)Math.Min(frames, Math.Max(0, (long)(_clock.Elapsed.TotalSeconds * _sampleRate) - _framesDelivered));
				}

				var wanted = AndroidStub.Device.MicrophoneWav;
				if (_source == null || _source.Path != wanted) {
					if (_source != null)
						_source.Dispose();
					_source = new MicrophoneSource(wanted, _sampleRate);
				}
				var samples = new float[_channels];
				for (int f = 0; f < frames; f++) {
					_source.ReadFrame(samples);
					for (int c = 0; c < _channels; c++) {
						int at = offsetInBytes + f * _bytesPerFrame;
						if (_encoding == Encoding.PcmFloat) {
							var bytes = BitConverter.GetBytes(samples[c]);
							Buffer.BlockCopy(bytes, 0, audioData, at + c * 4, 4);
						} else {
							short s = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, Math.Round(samples[c] * 32768.0)));
							audioData[at + c * 2] = (byte)s;
							audioData[at + c * 2 + 1] = (byte)(s >> 8);
						}
					}
				}
				_framesDelivered += frames;
				return frames * _bytesPerFrame;
			}
		}
	}

	/// <summary>Reads a PCM (8, 16, 24, 32-bit) or float WAV file frame by frame; silence when there is no file or it has ended.</summary>
	sealed class MicrophoneSource : IDisposable
	{
		public readonly string Path;
		readonly BinaryReader _reader;
		readonly int _fileChannels;
		readonly int _bitsPerSample;
		readonly bool _isFloat;
		long _bytesLeft;

		public MicrophoneSource(string path, int sampleRate)
		{
			Path = path;
			if (path == null)
				return;
			_reader = new BinaryReader(File.OpenRead(path));
			if (new string(_reader.ReadChars(4)) != "RIFF")
				throw new InvalidDataException(path + " is not a WAV file.");
			_reader.ReadInt32();
			if (new string(_reader.ReadChars(4)) != "WAVE")
				throw new InvalidDataException(path + " is not a WAV file.");
			bool haveFormat = false;
			while (true) {
				var id = new string(_reader.ReadChars(4));
				long size = _reader.ReadUInt32();
				if (id == "fmt ") {
					int tag = _reader.ReadUInt16();
					_fileChannels = _reader.ReadUInt16();
					int rate = _reader.ReadInt32();
					_reader.ReadInt32();
					_reader.ReadUInt16();
					_bitsPerSample = _reader.ReadUInt16();
					if (tag == 0xFFFE && size >= 40) {
						_reader.ReadBytes(8);
						tag = _reader.ReadUInt16();
						_reader.ReadBytes((int)size - 26);
					} else {
						_reader.ReadBytes((int)size - 16);
					}
					_isFloat = tag == 3;
					if (tag != 1 && tag != 3)
						throw new InvalidDataException(path + ": only PCM or float WAV files can be heard.");
					if (rate != sampleRate)
						throw new InvalidDataException(path + " is " + rate + " Hz; the app records at " + sampleRate + " Hz. The stand-in microphone does not resample.");
					haveFormat = true;
				} else if (id == "data" && haveFormat) {
					_bytesLeft = size;
					return;
				} else {
					_reader.ReadBytes((int)(size + (size & 1)));
				}
			}
		}

		public void ReadFrame(float[] output)
		{
			int frameBytes = _fileChannels * _bitsPerSample / 8;
			if (_reader == null || _bytesLeft < frameBytes || _reader.BaseStream.Position + frameBytes > _reader.BaseStream.Length) {
				Array.Clear(output, 0, output.Length);
				return;
			}
			float first = 0, second = 0, sum = 0;
			for (int c = 0; c < _fileChannels; c++) {
				float v = ReadSample();
				if (c == 0) first = v;
				if (c == 1) second = v;
				sum += v;
			}
			_bytesLeft -= frameBytes;
			if (output.Length == 1)
				output[0] = sum / _fileChannels;
			else {
				output[0] = first;
				output[1] = _fileChannels == 1 ? first : second;
			}
		}

		float ReadSample()
		{
			switch (_bitsPerSample) {
			case 8:
				return (_reader.ReadByte() - 128) / 128f;
			case 16:
				return _reader.ReadInt16() / 32768f;
			case 24:
				var b = _reader.ReadBytes(3);
				return ((b[2] << 24) | (b[1] << 16) | (b[0] << 8)) / 2147483648f;
			default:
				return _isFloat ? _reader.ReadSingle() : _reader.ReadInt32() / 2147483648f;
			}
		}

		public void Dispose()
		{
			if (_reader != null)
				_reader.Dispose();
		}
	}
}
