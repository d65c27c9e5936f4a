// Stands in for Android's layouts: FrameLayout, LinearLayout and RelativeLayout with their LayoutParams (sizes and margins only; the stand-in lays nothing out).
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	/// <summary>
	/// Defines the layouts only by their default and XML layout params and, for LinearLayout, by
	/// how children add up along its orientation when it wraps its content.
	/// </summary>
	public enum Orientation { Horizontal = 0, Vertical = 1 }

	public enum LayoutRules { AlignParentLeft = 9, AlignParentTop = 10, AlignParentRight = 11, AlignParentBottom = 12, CenterInParent = 13 }

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context) { }
		public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
		{
			return new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
		}

		public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs)
		{
			return new LayoutParams(Context, attrs);
		}

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs) { }
		}
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }

		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			var a = attrs as AndroidStub.XmlAttributes;
			if (a != null && a.Get("orientation") == "vertical")
				Orientation = Orientation.Vertical;
		}

		public Orientation Orientation { get; set; }

		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
		{
			return Orientation == Orientation.Vertical
				? new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent)
				: new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
		}

		public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs)
		{
			return new LayoutParams(Context, attrs);
		}

		/// <summary>Children follow one another along the orientation.</summary>
		internal override int ContentSide(bool horizontal, int availableWidth, int availableHeight)
		{
			if (horizontal != (Orientation == Orientation.Horizontal))
				return base.ContentSide(horizontal, availableWidth, availableHeight);
			int size = 0;
			foreach (var child in Children) {
				if (child.Visibility == ViewStates.Gone)
					continue;
				var measured = child.MeasureIn(availableWidth, availableHeight);
				size += horizontal ? measured.Item1 : measured.Item2;
			}
			return size;
		}

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs) { }
		}
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context) { }
		public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs)
		{
			return new LayoutParams(Context, attrs);
		}

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs) { }

			/// <summary>
			/// The rule is discarded, so a RelativeLayout child keeps only its size and margins;
			/// Android stores the rule and positions the child by it.
			/// </summary>
			public void AddRule(LayoutRules verb)
			{
			}
		}
	}

	public abstract class AbsListView : AdapterView
	{
		protected AbsListView(Context context) : base(context) { }
		protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public new class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
		}
	}
}
