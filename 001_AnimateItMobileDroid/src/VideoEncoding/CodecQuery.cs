using System;
using System.Linq;
using Android.Media;

namespace AnimateItMobile.Droid.VideoEncoding
{
	/// <summary>
	/// What the device's encoder for a video type can do.
	/// </summary>
	public class VideoEncoderInfo
	{
		/// <summary>
		/// The tallest frame, in pixels, the encoder accepts.
		/// </summary>
		public int MaxHeight { get; private set; }

		public VideoEncoderInfo(int maxHeight)
		{
			MaxHeight = maxHeight;
		}
	}

	public static class CodecQuery
	{
		/// <summary>
		/// Describes the first encoder the device lists for the mime type, such as "video/avc";
		/// null when it has none.
		/// </summary>
		public static VideoEncoderInfo FindVideoEncoder(string mime)
		{
			var codecs = new MediaCodecList(MediaCodecListKind.RegularCodecs).GetCodecInfos();
			var encoder = codecs.FirstOrDefault(codec => codec.IsEncoder
				&& codec.GetSupportedTypes().Any(type => type.Equals(mime, StringComparison.OrdinalIgnoreCase)));
			if (encoder == null)
				return null;

			var videoCaps = encoder.GetCapabilitiesForType(mime).VideoCapabilities;
			return new VideoEncoderInfo((int)videoCaps.SupportedHeights.Upper);
		}
	}
}
