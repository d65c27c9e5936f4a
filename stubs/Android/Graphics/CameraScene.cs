// What the stand-in device's cameras see: the image file AndroidStub.Device.CameraImage (re-read when it changes), or a plain grey before one is chosen.
using System;
using System.IO;
using Android.Graphics;
using SkiaSharp;

namespace AndroidStub
{
	internal static class CameraScene
	{
		static readonly object Gate = new object();
		static readonly SKColor PlainColour = new SKColor(0x80, 0x80, 0x80);

		static bool _loaded;
		static string _path;
		static DateTime _written;
		static SKBitmap _image;
		static string _nv21Size;
		static byte[] _nv21;

		/// <summary>How a frame of the scene is named on the console.</summary>
		public static string Name {
			get {
				lock (Gate) {
					Load();
					return "camera preview: " + (_image == null ? "plain colour" : System.IO.Path.GetFileName(_path));
				}
			}
		}

		/// <summary>The scene as an NV21 preview frame; shared, so copy it before handing it out.</summary>
		public static byte[] PreviewNv21(int width, int height)
		{
			lock (Gate) {
				Load();
				var size = width + "x" + height;
				if (_nv21 == null || _nv21Size != size) {
					using (var frame = Render(width, height))
						_nv21 = Nv21.FromBitmap(frame);
					_nv21Size = size;
				}
				return _nv21;
			}
		}

		public static byte[] Jpeg(int width, int height, int quality)
		{
			lock (Gate) {
				Load();
				using (var picture = Render(width, height))
				using (var memory = new MemoryStream()) {
					picture.Encode(memory, SKEncodedImageFormat.Jpeg, quality);
					return memory.ToArray();
				}
			}
		}

		static void Load()
		{
			var path = Device.CameraImage;
			var written = path != null && File.Exists(path) ? File.GetLastWriteTimeUtc(path) : default(DateTime);
			if (_loaded && path == _path && written == _written)
				return;
			if (_image != null)
				_image.Dispose();
			_image = null;
			if (path != null) {
				try {
					_image = SKBitmap.Decode(path);
				} catch (Exception) {
					_image = null;
				}
			}
			_path = path;
			_written = written;
			_loaded = true;
			_nv21 = null;
		}

		/// <summary>The scene filling a frame of the given size, cropped to its aspect about the centre.</summary>
		static SKBitmap Render(int width, int height)
		{
			var frame = new SKBitmap(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Opaque));
			using (var canvas = new SKCanvas(frame)) {
				canvas.Clear(PlainColour);
				if (_image != null) {
					float scale = Math.Max((float)width / _image.Width, (float)height / _image.Height);
					float w = _image.Width * scale;
					float h = _image.Height * scale;
					var dest = SKRect.Create((width - w) / 2, (height - h) / 2, w, h);
					using (var image = SKImage.FromBitmap(_image))
						canvas.DrawImage(image, dest, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None));
				}
			}
			return frame;
		}
	}
}
