// Stand-in for Android.Graphics.Canvas and Paint: text drawn into a bitmap through SkiaSharp.
using System;
using SkiaSharp;

namespace Android.Graphics
{
	[Flags]
	public enum PaintFlags
	{
		AntiAlias = 1,
		FilterBitmap = 2,
		Dither = 4,
	}

	public class Paint : Java.Lang.Object
	{
		public Paint() : this(0) { }

		public Paint(PaintFlags flags) { Flags = flags; }

		public PaintFlags Flags { get; set; }

		public Color Color { get; set; } = Color.Black;

		public float TextSize { get; set; } = 12;

		public Align TextAlign { get; set; } = Align.Left;

		public float Ascent()
		{
			using (var font = NewFont())
				return font.Metrics.Ascent;
		}

		public float Descent()
		{
			using (var font = NewFont())
				return font.Metrics.Descent;
		}

		public float MeasureText(string text)
		{
			using (var font = NewFont())
				return font.MeasureText(text);
		}

		internal SKFont NewFont()
		{
			return new SKFont(SKTypeface.Default, TextSize) {
				Edging = (Flags & PaintFlags.AntiAlias) != 0 ? SKFontEdging.Antialias : SKFontEdging.Alias
			};
		}

		internal SKPaint NewPaint()
		{
			return new SKPaint {
				Color = new SKColor((uint)Color.ToArgb()),
				IsAntialias = (Flags & PaintFlags.AntiAlias) != 0
			};
		}

		public sealed class Align : Java.Lang.Object
		{
			public static readonly Align Left = new Align(SKTextAlign.Left);
			public static readonly Align Center = new Align(SKTextAlign.Center);
			public static readonly Align Right = new Align(SKTextAlign.Right);

			internal readonly SKTextAlign Sk;

			Align(SKTextAlign sk) { Sk = sk; }
		}
	}

	public class Canvas : Java.Lang.Object
	{
		readonly Bitmap _bitmap;

		public Canvas(Bitmap bitmap)
		{
			if (!bitmap.IsMutable)
				throw new InvalidOperationException("Immutable bitmap passed to Canvas constructor");
			// A recycled bitmap is accepted here and fails only at DrawText, whereas Android's
			// constructor already throws for it.
			_bitmap = bitmap;
		}

		public void DrawText(string text, float x, float y, Paint paint)
		{
			using (var canvas = new SKCanvas(_bitmap.Pixels))
			using (var font = paint.NewFont())
			using (var skPaint = paint.NewPaint())
				canvas.DrawText(text, x, y, paint.TextAlign.Sk, font, skPaint);
			// The console names a bitmap by what it shows: a blank one by its text.
			var blank = _bitmap.Width + "x" + _bitmap.Height + " bitmap";
			_bitmap.StandInName = (_bitmap.StandInName == blank ? "" : _bitmap.StandInName + " + ") + "text \"" + text + "\"";
		}
	}
}
