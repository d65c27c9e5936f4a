// Stands in for Android.Views.ViewGroup and its LayoutParams: children, adding and removing views, and attaching them to the group's window.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
	/// <summary>
	/// Keeps its children in a list that AddView and RemoveView update together with each child's
	/// Parent. When the group is attached, it passes window attachment down to its children. A
	/// wrap_content group is sized by its largest visible child.
	/// </summary>
	public abstract class ViewGroup : View, IViewParent
	{
		internal readonly List<View> Children = new List<View>();

		protected ViewGroup(Context context) : base(context)
		{
		}

		protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		protected ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
		}

		protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public virtual void AddView(View child)
		{
			AddView(child, -1);
		}

		public virtual void AddView(View child, int index)
		{
			AddView(child, index, child.LayoutParameters ?? GenerateDefaultLayoutParams());
		}

		public virtual void AddView(View child, LayoutParams @params)
		{
			AddView(child, -1, @params);
		}

		public virtual void AddView(View child, int index, LayoutParams @params)
		{
			if (child.Parent != null)
				throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
			child.LayoutParameters = @params;
			child.Parent = this;
			// An index below zero appends, as in Android, but an index past the end also appends
			// here, where Android throws IndexOutOfBoundsException.
			if (index < 0 || index > Children.Count)
				Children.Add(child);
			else
				Children.Insert(index, child);
			if (AttachInfo != null)
				child.DispatchAttachedToWindow(AttachInfo);
			RequestLayout();
		}

		public virtual void RemoveView(View view)
		{
			if (!Children.Remove(view))
				return;
			if (view.AttachInfo != null)
				view.DispatchDetachedFromWindow();
			view.Parent = null;
			RequestLayout();
		}

		public virtual void RemoveAllViews()
		{
			foreach (var child in Children.ToArray())
				RemoveView(child);
		}

		protected virtual LayoutParams GenerateDefaultLayoutParams()
		{
			return new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
		}

		/// <summary>
		/// Android's ViewGroup returns a plain LayoutParams here; this stub returns
		/// MarginLayoutParams, so margins from XML are kept even in groups that would drop them.
		/// </summary>
		public virtual LayoutParams GenerateLayoutParams(IAttributeSet attrs)
		{
			return new MarginLayoutParams(Context, attrs);
		}

		internal override View FindViewTraversal(int id)
		{
			if (id == Id)
				return this;
			foreach (var child in Children) {
				var found = child.FindViewTraversal(id);
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>A group that wraps its content is as big as its biggest child.</summary>
		internal override int ContentSide(bool horizontal, int availableWidth, int availableHeight)
		{
			int size = 0;
			foreach (var child in Children) {
				if (child.Visibility == ViewStates.Gone)
					continue;
				var measured = child.MeasureIn(availableWidth, availableHeight);
				size = Math.Max(size, horizontal ? measured.Item1 : measured.Item2);
			}
			return size;
		}

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int WrapContent = -2;

			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public LayoutParams(Context c, IAttributeSet attrs)
			{
				var a = attrs as AndroidStub.XmlAttributes;
				Width = a == null ? WrapContent : a.GetLayoutSize("layout_width");
				Height = a == null ? WrapContent : a.GetLayoutSize("layout_height");
			}

			public int Width { get; set; }

			public int Height { get; set; }
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height)
			{
			}

			public MarginLayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
			{
				var a = attrs as AndroidStub.XmlAttributes;
				if (a == null)
					return;
				var all = a.GetDimension("layout_margin", 0);
				LeftMargin = a.GetDimension("layout_marginLeft", a.GetDimension("layout_marginStart", all));
				TopMargin = a.GetDimension("layout_marginTop", all);
				RightMargin = a.GetDimension("layout_marginRight", a.GetDimension("layout_marginEnd", all));
				BottomMargin = a.GetDimension("layout_marginBottom", all);
			}

			public int LeftMargin { get; set; }

			public int TopMargin { get; set; }

			public int RightMargin { get; set; }

			public int BottomMargin { get; set; }

			public void SetMargins(int left, int top, int right, int bottom)
			{
				LeftMargin = left;
				TopMargin = top;
				RightMargin = right;
				BottomMargin = bottom;
			}
		}
	}

	public enum MeasureSpecMode { Unspecified = 0, Exactly = 0x40000000, AtMost = unchecked((int)0x80000000) }

	public static class MeasureSpec
	{
		const int ModeMask = unchecked((int)0xC0000000);

		public static int MakeMeasureSpec(int size, MeasureSpecMode mode)
		{
			return (size & ~ModeMask) | ((int)mode & ModeMask);
		}

		public static int GetSize(int measureSpec)
		{
			return measureSpec & ~ModeMask;
		}

		public static MeasureSpecMode GetMode(int measureSpec)
		{
			return (MeasureSpecMode)(measureSpec & ModeMask);
		}
	}

	public sealed class ViewTreeObserver : Java.Lang.Object
	{
		readonly List<EventHandler> _globalLayout = new List<EventHandler>();

		public event EventHandler GlobalLayout {
			add { _globalLayout.Add(value); }
			remove { _globalLayout.Remove(value); }
		}

		internal void Merge(ViewTreeObserver other)
		{
			_globalLayout.AddRange(other._globalLayout);
			other._globalLayout.Clear();
		}

		internal void DispatchOnGlobalLayout()
		{
			foreach (var handler in _globalLayout.ToArray())
				handler(this, EventArgs.Empty);
		}
	}
}
