/*
 * Works out preview and thumbnail sizes from an aspect ratio, and encodes bitmaps as JPEG at
 * quality 95.
 */
using System.IO;
using Android.Graphics;
using AnimateItMobile.Core.DataLayer;
using AnimateItMobile.Core.Util;

namespace AnimateItMobile.Droid.UI.Helpers
{
	public static class ImageHelpers
	{
		public static SizeInt GetPreviewSize(SizeInt rawRatio)
		{
			// The height is fixed and the width keeps the ratio. Integer division rounds the width
			// down.
			return new SizeInt(rawRatio.Width * DataConstants.PreviewHeight / rawRatio.Height, DataConstants.PreviewHeight);
		}

		public static SizeInt GetThumbSize(SizeInt rawRatio)
		{
			return new SizeInt(rawRatio.Width * DataConstants.ThumbnailHeight / rawRatio.Height, DataConstants.ThumbnailHeight);
		}

		public static byte[] RescaleEncode(Bitmap src, SizeInt size)
		{
			var scaled = Bitmap.CreateScaledBitmap(src, size.Width, size.Height, true);
			var bytes = ImageAsJpeg(scaled);
			// CreateScaledBitmap can return the source itself when no scaling is needed, and the
			// source must not be recycled here.
			if (scaled != src)
				scaled.Recycle();
			return bytes;
		}

		public static byte[] ImageAsJpeg(Bitmap img)
		{
			using (var memory = new MemoryStream()) {
				img.Compress(Bitmap.CompressFormat.Jpeg, 95, memory);
				return memory.ToArray();
			}
		}
	}
}
