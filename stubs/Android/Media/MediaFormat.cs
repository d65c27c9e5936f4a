// Stand-in for Android.Media.MediaFormat: a map of format keys to values, as the encoders and the muxer pass them on.
using System.Collections.Generic;
using System.Linq;

namespace Android.Media
{
	public sealed partial class MediaFormat : Java.Lang.Object
	{
		public const string KeyMime = "mime";
		public const string KeyWidth = "width";
		public const string KeyHeight = "height";
		public const string KeySampleRate = "sample-rate";
		public const string KeyChannelCount = "channel-count";
		public const string KeyBitRate = "bitrate";
		public const string KeyFrameRate = "frame-rate";
		public const string KeyIFrameInterval = "i-frame-interval";
		public const string KeyColorFormat = "color-format";
		public const string KeyAacProfile = "aac-profile";
		public const string KeyMaxInputSize = "max-input-size";

		readonly SortedDictionary<string, object> _values = new SortedDictionary<string, object>();

		public MediaFormat() { }

		internal MediaFormat(MediaFormat copy)
		{
			foreach (var pair in copy._values)
				_values[pair.Key] = pair.Value;
		}

		public static MediaFormat CreateVideoFormat(string mime, int width, int height)
		{
			var format = new MediaFormat();
			format.SetString(KeyMime, mime);
			format.SetInteger(KeyWidth, width);
			format.SetInteger(KeyHeight, height);
			return format;
		}

		public static MediaFormat CreateAudioFormat(string mime, int sampleRate, int channelCount)
		{
			var format = new MediaFormat();
			format.SetString(KeyMime, mime);
			format.SetInteger(KeySampleRate, sampleRate);
			format.SetInteger(KeyChannelCount, channelCount);
			return format;
		}

		public bool ContainsKey(string name) { return _values.ContainsKey(name); }

		public void SetInteger(string name, int value) { _values[name] = value; }

		public void SetString(string name, string value) { _values[name] = value; }

		public int GetInteger(string name)
		{
			object value;
			// A missing key and a non-integer value both throw NullReferenceException here;
			// Android throws ClassCastException for a value of another type.
			if (!_values.TryGetValue(name, out value) || !(value is int))
				throw new System.NullReferenceException("No integer " + name + " in the format.");
			return (int)value;
		}

		/// <summary>"key=value" pairs in key order, separated by spaces, as the muxer writes them.</summary>
		public override string ToString()
		{
			// Android's MediaFormat instead prints its map in braces, with entries separated by
			// commas.
			return string.Join(" ", _values.Select(pair => pair.Key + "=" + pair.Value));
		}
	}
}
