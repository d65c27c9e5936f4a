// Stand-in for Android.Graphics.Rect and Point.
namespace Android.Graphics
{
	public class Rect : Java.Lang.Object
	{
		public Rect() { }

		public Rect(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public int Left { get; set; }
		public int Top { get; set; }
		public int Right { get; set; }
		public int Bottom { get; set; }

		public int Width() { return Right - Left; }

		public int Height() { return Bottom - Top; }

		public override string ToString() { return "Rect(" + Left + ", " + Top + " - " + Right + ", " + Bottom + ")"; }
	}

	/// <summary>
	/// Unlike Android's Point, whose text reads "Point(x, y)", this stub does not override
	/// ToString.
	/// </summary>
	public class Point : Java.Lang.Object
	{
		public Point() { }

		public Point(int x, int y)
		{
			X = x;
			Y = y;
		}

		public int X { get; set; }
		public int Y { get; set; }
	}
}
