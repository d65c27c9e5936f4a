// Stand-in for Android.Graphics.Drawables (Drawable, ColorDrawable, GradientDrawable, ShapeDrawable) and Drawables.Shapes (Shape, OvalShape): what they are set to, for views to show.
using Android.Graphics.Drawables.Shapes;

namespace Android.Graphics.Drawables
{
	public abstract partial class Drawable : Java.Lang.Object
	{
		internal Rect Bounds { get; private set; } = new Rect();

		public virtual int IntrinsicWidth { get { return -1; } }

		public virtual int IntrinsicHeight { get { return -1; } }

		public void SetBounds(int left, int top, int right, int bottom)
		{
			Bounds = new Rect(left, top, right, bottom);
		}

		/// <summary>
		/// Empty here; Android's InvalidateSelf asks the drawable's callback, usually its view, to
		/// redraw.
		/// </summary>
		public void InvalidateSelf() { }
	}

	public class ColorDrawable : Drawable
	{
		public ColorDrawable(Color color) { Color = color; }

		public Color Color { get; set; }

		public override string ToString() { return "colour " + Color; }
	}

	public class GradientDrawable : Drawable
	{
		float _cornerRadius;
		int _strokeWidth;
		Color _strokeColor;
		Color _fillColor;

		public void SetCornerRadius(float radius) { _cornerRadius = radius; }

		public void SetStroke(int width, Color color)
		{
			_strokeWidth = width;
			_strokeColor = color;
		}

		public void SetColor(int argb) { _fillColor = new Color(argb); }

		public override string ToString() { return "fill " + _fillColor + ", border " + _strokeWidth + "px " + _strokeColor + ", radius " + _cornerRadius; }
	}

	public class ShapeDrawable : Drawable
	{
		int _intrinsicWidth = -1;
		int _intrinsicHeight = -1;

		public ShapeDrawable(Shape shape) { Shape = shape; }

		public Shape Shape { get; set; }

		public Paint Paint { get; } = new Paint();

		public override int IntrinsicWidth { get { return _intrinsicWidth; } }

		public override int IntrinsicHeight { get { return _intrinsicHeight; } }

		public void SetIntrinsicWidth(int width) { _intrinsicWidth = width; }

		public void SetIntrinsicHeight(int height) { _intrinsicHeight = height; }

		public override string ToString() { return Shape + " " + Paint.Color; }
	}
}

namespace Android.Graphics.Drawables.Shapes
{
	public abstract class Shape : Java.Lang.Object
	{
	}

	public class OvalShape : Shape
	{
		public override string ToString() { return "oval"; }
	}
}
