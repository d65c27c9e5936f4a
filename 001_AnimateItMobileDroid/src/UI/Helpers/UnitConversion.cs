/*
 * Converts between dp and pixels using the display density.
 */
using Android.Content;

namespace AnimateItMobile.Droid.UI.Helpers
{
	public static class UnitConversion
	{
		public static int DpToPixels (this Context context, float dp)
		{
			float scale = context.Resources.DisplayMetrics.Density;
			// Adding 0.5 before the cast rounds the result: 3dp at density 1.5 gives 4.5 + 0.5,
			// which becomes 5.
			return (int)(dp * scale + 0.5f);
		}

		public static float PixelsToDp (Context context, float pixels)
		{
			float scale = context.Resources.DisplayMetrics.Density;
			return pixels / scale;
		}
	}
}
