// Stand-in for Android.Media.MediaCodecList and MediaCodecInfo (with Android.Util.Range): the device has a video/avc encoder up to 3840x2160 and an audio/mp4a-latm encoder.
using System;

namespace Android.Media
{
	public enum MediaCodecListKind { RegularCodecs = 0, AllCodecs = 1 }

	public sealed partial class MediaCodecList : Java.Lang.Object
	{
		internal static readonly MediaCodecInfo[] Codecs = {
			new MediaCodecInfo("OMX.standin.avc.encoder", "video/avc", new MediaCodecInfo.VideoCapabilities(3840, 2160)),
			new MediaCodecInfo("OMX.standin.aac.encoder", "audio/mp4a-latm", null),
		};

		public MediaCodecList(MediaCodecListKind kind) { }

		public MediaCodecInfo[] GetCodecInfos() { return (MediaCodecInfo[])Codecs.Clone(); }
	}

	public sealed partial class MediaCodecInfo : Java.Lang.Object
	{
		readonly string _type;
		readonly VideoCapabilities _video;

		internal MediaCodecInfo(string name, string type, VideoCapabilities video)
		{
			Name = name;
			_type = type;
			_video = video;
		}

		public string Name { get; private set; }

		public bool IsEncoder {
			get { return true; }
		}

		public string[] GetSupportedTypes() { return new[] { _type }; }

		public CodecCapabilities GetCapabilitiesForType(string type)
		{
			if (!string.Equals(type, _type, StringComparison.OrdinalIgnoreCase))
				throw new ArgumentException(Name + " does not support " + type);
			return new CodecCapabilities(_video);
		}

		public sealed partial class CodecCapabilities : Java.Lang.Object
		{
			internal CodecCapabilities(VideoCapabilities video)
			{
				VideoCapabilities = video;
			}

			/// <summary>Null for an audio codec.</summary>
			public VideoCapabilities VideoCapabilities { get; private set; }
		}

		public sealed partial class VideoCapabilities : Java.Lang.Object
		{
			internal VideoCapabilities(int maxWidth, int maxHeight)
			{
				SupportedWidths = new Android.Util.Range(2, maxWidth);
				SupportedHeights = new Android.Util.Range(2, maxHeight);
			}

			public Android.Util.Range SupportedWidths { get; private set; }

			public Android.Util.Range SupportedHeights { get; private set; }

			public bool IsSizeSupported(int width, int height)
			{
				// Sizes must be even, as for a typical H.264 encoder.
				return width % 2 == 0 && height % 2 == 0
					&& SupportedWidths.Contains(width) && SupportedHeights.Contains(height);
			}
		}
	}
}

namespace Android.Util
{
	/// <summary>An inclusive range of integers; Lower and Upper convert to int with an explicit cast, as Java.Lang.Object does.</summary>
	public sealed partial class Range : Java.Lang.Object
	{
		internal Range(int lower, int upper)
		{
			Lower = new IntValue(lower);
			Upper = new IntValue(upper);
		}

		public Java.Lang.Object Lower { get; private set; }

		public Java.Lang.Object Upper { get; private set; }

		internal bool Contains(int value)
		{
			return value >= (int)Lower && value <= (int)Upper;
		}

		/// <summary>A boxed Java int, as a Range hands out its ends.</summary>
		internal sealed class IntValue : Java.Lang.Object
		{
			internal readonly int Value;

			internal IntValue(int value) { Value = value; }

			public override string ToString() { return Value.ToString(); }
		}
	}
}
