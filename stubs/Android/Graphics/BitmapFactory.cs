// Stand-in for Android.Graphics.BitmapFactory: real decoding through SkiaSharp, with bounds-only decoding, sample size and bitmap reuse.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
	public class BitmapFactory : Java.Lang.Object
	{
		public class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds { get; set; }
			public int InSampleSize { get; set; }
			public bool InMutable { get; set; }
			public Bitmap InBitmap { get; set; }
			public int OutWidth { get; set; }
			public int OutHeight { get; set; }
			public string OutMimeType { get; set; }
		}

		public static Bitmap DecodeStream(Stream stream)
		{
			return DecodeStream(stream, null, null);
		}

		/// <summary>Reads the rest of the stream; a file stream's bitmap is named after its file.</summary>
		public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
		{
			if (stream == null)
				return null;
			var memory = new MemoryStream();
			stream.CopyTo(memory);
			var name = stream is FileStream file ? System.IO.Path.GetFileName(file.Name) : null;
			return Decode(memory.GetBuffer(), 0, (int)memory.Length, opts, name);
		}

		public static Bitmap DecodeFile(string pathName, Options opts)
		{
			byte[] data;
			try {
				// Only IO and access errors give null here, and a null or malformed path throws,
				// whereas Android's DecodeFile catches any exception and returns null.
				data = File.ReadAllBytes(pathName);
			} catch (IOException) {
				return Failed(opts);
			} catch (UnauthorizedAccessException) {
				return Failed(opts);
			}
			return Decode(data, 0, data.Length, opts, System.IO.Path.GetFileName(pathName));
		}

		public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
		{
			// A bad offset or length throws ArgumentOutOfRangeException from the span here, where
			// Android throws ArrayIndexOutOfBoundsException.
			return Decode(data, offset, length, null, null);
		}

		static Bitmap Failed(Options opts)
		{
			if (opts != null) {
				opts.OutWidth = -1;
				opts.OutHeight = -1;
				opts.OutMimeType = null;
			}
			return null;
		}

		static Bitmap Decode(byte[] data, int offset, int length, Options opts, string name)
		{
			using (var encoded = SKData.CreateCopy(new ReadOnlySpan<byte>(data, offset, length)))
			using (var codec = SKCodec.Create(encoded)) {
				if (codec == null)
					return Failed(opts);

				// Android rounds the sample size down to a power of two.
				int sample = 1;
				int asked = opts == null ? 1 : opts.InSampleSize;
				while (sample * 2 <= asked)
					sample *= 2;
				int width = Math.Max(1, codec.Info.Width / sample);
				int height = Math.Max(1, codec.Info.Height / sample);

				if (opts != null) {
					opts.OutWidth = width;
					opts.OutHeight = height;
					opts.OutMimeType = "image/" + codec.EncodedFormat.ToString().ToLowerInvariant();
					if (opts.InJustDecodeBounds)
						return null;
				}

				var pixels = SKBitmap.Decode(codec, new SKImageInfo(codec.Info.Width, codec.Info.Height, SKImageInfo.PlatformColorType, SKAlphaType.Premul));
				if (pixels == null)
					return Failed(opts);
				if (sample > 1) {
					var sampled = pixels.Resize(new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul), new SKSamplingOptions(SKFilterMode.Linear));
					pixels.Dispose();
					pixels = sampled;
				}

				name = name ?? width + "x" + height + " bitmap";
				if (opts != null && opts.InBitmap != null) {
					opts.InBitmap.Reuse(pixels, name);
					return opts.InBitmap;
				}
				return new Bitmap(pixels, name, opts != null && opts.InMutable);
			}
		}
	}
}
