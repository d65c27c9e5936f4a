// Stand-in for Android.Media.MediaMuxer: writes the tracks and samples it gets to the output file as plain UTF-8 text lines:
//   "standin-mp4"
//   "track <index> <format as key=value pairs>"                          (one per track, at Start)
//   "sample <track> <presentation time us> <size> <flags> <base64 data>"  (one per WriteSampleData)
//   "end"                                                                  (at Stop)
// A video sample's data is the UTF-8 names of the bitmaps its frame drew, one a line; an audio sample's is its PCM.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Java.Nio;

namespace Android.Media
{
	public enum MuxerOutputType { Mpeg4 = 0 }

	public sealed partial class MediaMuxer : Java.Lang.Object
	{
		readonly object _gate = new object();
		StreamWriter _writer;
		readonly List<MediaFormat> _tracks = new List<MediaFormat>();
		bool _started;

		public MediaMuxer(string path, MuxerOutputType format)
		{
			_writer = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write), new UTF8Encoding(false));
		}

		public int AddTrack(MediaFormat format)
		{
			lock (_gate) {
				if (_started || _writer == null)
					throw new InvalidOperationException("Tracks can only be added before Start.");
				_tracks.Add(new MediaFormat(format));
				return _tracks.Count - 1;
			}
		}

		public void Start()
		{
			lock (_gate) {
				if (_started || _writer == null || _tracks.Count == 0)
					throw new InvalidOperationException("Start needs tracks and a muxer not started yet.");
				_started = true;
				_writer.WriteLine("standin-mp4");
				for (int i = 0; i < _tracks.Count; i++)
					_writer.WriteLine("track " + i + " " + _tracks[i]);
			}
		}

		public void WriteSampleData(int trackIndex, ByteBuffer byteBuf, MediaCodec.BufferInfo bufferInfo)
		{
			lock (_gate) {
				if (!_started)
					throw new InvalidOperationException("WriteSampleData before Start or after Stop.");
				if (trackIndex < 0 || trackIndex >= _tracks.Count)
					throw new ArgumentException("No track " + trackIndex);
				_writer.WriteLine("sample " + trackIndex + " " + bufferInfo.PresentationTimeUs + " " + bufferInfo.Size + " " + (int)bufferInfo.Flags + " "
					+ Convert.ToBase64String(byteBuf.Bytes, byteBuf.ByteOffset + bufferInfo.Offset, bufferInfo.Size));
			}
		}

		public void Stop()
		{
			lock (_gate) {
				if (!_started)
					throw new InvalidOperationException("Stop before Start.");
				_started = false;
				_writer.WriteLine("end");
				_writer.Dispose();
				_writer = null;
			}
		}

		public void Release()
		{
			lock (_gate) {
				_started = false;
				if (_writer != null)
					_writer.Dispose();
				_writer = null;
			}
		}
	}
}
