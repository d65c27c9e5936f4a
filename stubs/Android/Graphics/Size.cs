// Stand-in for Android.Util.Size.
namespace Android.Util
{
	/// <summary>
	/// An immutable width and height, printed as "WxH".
	/// </summary>
	public sealed class Size : Java.Lang.Object
	{
		public Size(int width, int height)
		{
			Width = width;
			Height = height;
		}

		public int Width { get; private set; }

		public int Height { get; private set; }

		public override string ToString() { return Width + "x" + Height; }
	}
}
