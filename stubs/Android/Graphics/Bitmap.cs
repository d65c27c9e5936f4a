// Stand-in for Android.Graphics.Bitmap: pixels held in a SkiaSharp bitmap, with a short description (StandInName) the console shows.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
	public sealed class Bitmap : Java.Lang.Object
	{
		SKBitmap _pixels;
		bool _recycled;
		readonly int _allocationBytes;

		internal Bitmap(SKBitmap pixels, string name, bool mutable)
		{
			_pixels = pixels;
			_allocationBytes = pixels.ByteCount;
			Width = pixels.Width;
			Height = pixels.Height;
			StandInName = name;
			IsMutable = mutable;
		}

		/// <summary>What this bitmap shows, for the console: the file it was decoded from, "WxH bitmap", or the text drawn on it.</summary>
		public string StandInName { get; set; }

		public int Width { get; private set; }

		public int Height { get; private set; }

		internal bool IsMutable { get; private set; }

		internal bool IsRecycled { get { return _recycled; } }

		internal SKBitmap Pixels {
			get {
				if (_recycled)
					throw new InvalidOperationException("Can't use a recycled bitmap");
				return _pixels;
			}
		}

		/// <summary>Puts newly decoded pixels into this bitmap (BitmapFactory.Options.InBitmap).</summary>
		internal void Reuse(SKBitmap pixels, string name)
		{
			if (_recycled || !IsMutable || pixels.ByteCount > _allocationBytes)
				throw new ArgumentException("Problem decoding into existing bitmap");
			_pixels.Dispose();
			_pixels = pixels;
			Width = pixels.Width;
			Height = pixels.Height;
			StandInName = name;
		}

		public void Recycle()
		{
			if (!_recycled) {
				_recycled = true;
				_pixels.Dispose();
			}
		}

		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			if (_recycled)
				throw new InvalidOperationException("Can't compress a recycled bitmap");
			if (quality < 0 || quality > 100)
				throw new ArgumentException("quality must be 0..100");
			return _pixels.Encode(stream, format.Encoded, quality);
		}

		public void EraseColor(int color)
		{
			if (!IsMutable)
				throw new InvalidOperationException("Can't erase an immutable bitmap");
			Pixels.Erase(new SKColor((uint)color));
		}

		public static Bitmap CreateBitmap(int width, int height, Config config)
		{
			if (width <= 0 || height <= 0)
				throw new ArgumentException("width and height must be > 0");
			// The config argument is not read: every bitmap takes SkiaSharp's platform colour type
			// with premultiplied alpha, whereas Android allocates the pixels in the Config passed.
			var pixels = new SKBitmap(new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul));
			pixels.Erase(SKColors.Transparent);
			return new Bitmap(pixels, width + "x" + height + " bitmap", true);
		}

		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
		{
			if (dstWidth <= 0 || dstHeight <= 0)
				throw new ArgumentException("width and height must be > 0");
			// As on Android, an immutable source already of that size is handed back as it is.
			if (!src.IsMutable && dstWidth == src.Width && dstHeight == src.Height)
				return src;
			var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear) : new SKSamplingOptions(SKFilterMode.Nearest);
			var scaled = src.Pixels.Resize(new SKImageInfo(dstWidth, dstHeight, SKImageInfo.PlatformColorType, SKAlphaType.Premul), sampling);
			return new Bitmap(scaled, src.StandInName, false);
		}

		public sealed class Config : Java.Lang.Object
		{
			public static readonly Config Argb8888 = new Config();

			Config() { }
		}

		public sealed class CompressFormat : Java.Lang.Object
		{
			public static readonly CompressFormat Jpeg = new CompressFormat(SKEncodedImageFormat.Jpeg);
			public static readonly CompressFormat Png = new CompressFormat(SKEncodedImageFormat.Png);
			public static readonly CompressFormat Webp = new CompressFormat(SKEncodedImageFormat.Webp);

			internal readonly SKEncodedImageFormat Encoded;

			CompressFormat(SKEncodedImageFormat encoded) { Encoded = encoded; }
		}

		/// <summary>
		/// Gives the description here, whereas Android's Bitmap keeps Object's default text of
		/// class name and hash.
		/// </summary>
		public override string ToString() { return StandInName; }
	}
}
