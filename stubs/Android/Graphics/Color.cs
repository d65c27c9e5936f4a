// Stand-in for Android.Graphics.Color, Xamarin's ARGB colour struct.
namespace Android.Graphics
{
	public struct Color
	{
		readonly int _argb;

		public Color(int argb) { _argb = argb; }

		public Color(int r, int g, int b) : this(r, g, b, 255) { }

		public Color(int r, int g, int b, int a)
		{
			_argb = ((a & 0xff) << 24) | ((r & 0xff) << 16) | ((g & 0xff) << 8) | (b & 0xff);
		}

		public int ToArgb() { return _argb; }

		/// <summary>
		/// Xamarin's Color offers more named colours, such as Red; only four exist here.
		/// </summary>
		public static Color Black { get { return new Color(0, 0, 0); } }
		public static Color White { get { return new Color(255, 255, 255); } }
		public static Color Yellow { get { return new Color(255, 255, 0); } }
		public static Color Transparent { get { return new Color(0); } }

		public override string ToString() { return "#" + ((uint)_argb).ToString("X8"); }
	}
}
