// Stand-in for Android.Graphics.YuvImage: real NV21 to RGB conversion and JPEG encoding through SkiaSharp.
using System;
using System.IO;
using System.Runtime.InteropServices;
using SkiaSharp;

namespace Android.Graphics
{
	public class YuvImage : Java.Lang.Object
	{
		readonly byte[] _data;
		readonly int _width;
		readonly int _height;
		readonly int[] _strides;

		public YuvImage(byte[] yuv, ImageFormatType format, int width, int height, int[] strides)
		{
			if (format != ImageFormatType.Nv21)
				throw new ArgumentException("only support ImageFormat.NV21 for now");
			if (width <= 0 || height <= 0)
				throw new ArgumentException("width and height must large than 0");
			if (yuv == null)
				throw new ArgumentException("yuv cannot be null");
			_data = yuv;
			_width = width;
			_height = height;
			_strides = strides ?? new[] { width, width };
		}

		public bool CompressToJpeg(Rect rectangle, int quality, Stream stream)
		{
			if (rectangle.Left < 0 || rectangle.Top < 0 || rectangle.Right > _width || rectangle.Bottom > _height || rectangle.Width() <= 0 || rectangle.Height() <= 0)
				throw new ArgumentException("rectangle is not inside the image");
			if (quality < 0 || quality > 100)
				throw new ArgumentException("quality must be 0..100");
			if (stream == null)
				throw new ArgumentException("stream cannot be null");
			// As on Android, the corner is moved to even coordinates so each pixel keeps its own chroma sample.
			int left = rectangle.Left & ~1;
			int top = rectangle.Top & ~1;
			using (var bitmap = Nv21.ToBitmap(_data, _strides, _height, left, top, rectangle.Right - left, rectangle.Bottom - top))
				return bitmap.Encode(stream, SKEncodedImageFormat.Jpeg, quality);
		}
	}

	/// <summary>NV21 (full-range YCbCr as JPEG uses it: a Y plane, then interleaved V and U at half resolution) to and from RGB.</summary>
	internal static class Nv21
	{
		static byte Clamp(int v) { return (byte)(v < 0 ? 0 : v > 255 ? 255 : v); }

		/// <summary>The given part of an NV21 image of <paramref name="imageHeight"/> rows as an RGB bitmap.</summary>
		public static SKBitmap ToBitmap(byte[] data, int[] strides, int imageHeight, int left, int top, int width, int height)
		{
			int yStride = strides[0];
			int vuStride = strides.Length > 1 ? strides[1] : yStride;
			int vuStart = yStride * imageHeight;
			var bitmap = new SKBitmap(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Opaque));
			var row = new byte[width * 4];
			for (int y = 0; y < height; y++) {
				int yRow = (top + y) * yStride;
				int vuRow = vuStart + (top + y) / 2 * vuStride;
				for (int x = 0; x < width; x++) {
					int sx = left + x;
					int luma = data[yRow + sx];
					int c = vuRow + (sx & ~1);
					int v = data[c] - 128;
					int u = data[c + 1] - 128;
					int o = x * 4;
					row[o] = Clamp(luma + ((359 * v) >> 8));
					row[o + 1] = Clamp(luma - ((88 * u + 183 * v) >> 8));
					row[o + 2] = Clamp(luma + ((454 * u) >> 8));
					row[o + 3] = 255;
				}
				Marshal.Copy(row, 0, bitmap.GetPixels() + y * bitmap.RowBytes, row.Length);
			}
			return bitmap;
		}

		/// <summary>An RGBA bitmap of even width and height as NV21 with tight strides.</summary>
		public static byte[] FromBitmap(SKBitmap rgba)
		{
			int width = rgba.Width;
			int height = rgba.Height;
			var data = new byte[width * height * 3 / 2];
			var pixels = new byte[rgba.RowBytes * height];
			Marshal.Copy(rgba.GetPixels(), pixels, 0, pixels.Length);
			int rowBytes = rgba.RowBytes;
			for (int y = 0; y < height; y++) {
				for (int x = 0; x < width; x++) {
					int p = y * rowBytes + x * 4;
					data[y * width + x] = Clamp((77 * pixels[p] + 150 * pixels[p + 1] + 29 * pixels[p + 2]) >> 8);
				}
			}
			int vuStart = width * height;
			for (int y = 0; y < height; y += 2) {
				for (int x = 0; x < width; x += 2) {
					int r = 0, g = 0, b = 0;
					for (int dy = 0; dy < 2; dy++)
						for (int dx = 0; dx < 2; dx++) {
							int p = (y + dy) * rowBytes + (x + dx) * 4;
							r += pixels[p];
							g += pixels[p + 1];
							b += pixels[p + 2];
						}
					r /= 4;
					g /= 4;
					b /= 4;
					int c = vuStart + y / 2 * width + x;
					data[c] = Clamp(((128 * r - 107 * g - 21 * b) >> 8) + 128);
					data[c + 1] = Clamp(((-43 * r - 85 * g + 128 * b) >> 8) + 128);
				}
			}
			return data;
		}
	}
}
