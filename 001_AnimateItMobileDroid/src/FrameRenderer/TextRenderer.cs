using Android.Graphics;

namespace AnimateItMobile.Droid.FrameRenderer
{
	public static class TextRenderer
	{
		public static Bitmap TextToBitmap(string text, float textSize, Color textColor)
		{
			var paint = new Paint(PaintFlags.AntiAlias);
			paint.TextSize = textSize;
			paint.Color = textColor;
			paint.TextAlign = Paint.Align.Left;

			// Ascent is negative (it lies above the baseline), so negating it gives the distance
			// from the top of the bitmap to the baseline.
			float baseline = -paint.Ascent();
			// At least one pixel wide, as CreateBitmap throws for a zero dimension, so empty text
			// gives an empty image.
			int width = System.Math.Max(1, (int)(paint.MeasureText(text) + 0.5f));

			// max height of the bitmap is the baseline, plus the descent of any letter in the text.
			int height = (int)(baseline + paint.Descent() + 0.5f);

			Bitmap image = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
			image.EraseColor(Color.Transparent.ToArgb());

			Canvas canvas = new Canvas(image);

			canvas.DrawText(text, 0, baseline, paint);
			return image;
		}

	}
}
