// Stands in for Android.Views.View: id, visibility, enabled state, layout parameters, the touch and click events, and attachment to a window.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
	/// <summary>
	/// Keeps view state in plain properties and works out sizes on each read: Width and Height
	/// measure the view inside its parent's size, all the way up the parent chain, and a layout
	/// request only reaches a ViewRoot when the top view is attached.
	/// </summary>
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

	[Flags]
	public enum StatusBarVisibility { Visible = 0, Hidden = 1 }

	[Flags]
	public enum SystemUiFlags { HideNavigation = 2, Fullscreen = 4, ImmersiveSticky = 4096 }

	public interface IViewParent : IJavaObject
	{
	}

	public partial class View
	{
		internal const int NoId = -1;

		ViewStates _visibility;
		ViewGroup.LayoutParams _layoutParameters;
		ViewTreeObserver _floatingObserver;

		public View(Context context)
		{
			Context = context;
			Id = NoId;
			Enabled = true;
			ScaleX = 1;
			ScaleY = 1;
		}

		public View(Context context, IAttributeSet attrs) : this(context)
		{
			var a = attrs as AndroidStub.XmlAttributes;
			if (a == null)
				return;
			Id = a.GetId("id", NoId);
			switch (a.Get("visibility")) {
				case "invisible": _visibility = ViewStates.Invisible; break;
				case "gone": _visibility = ViewStates.Gone; break;
			}
			Enabled = a.GetBool("enabled", true);
			var background = a.Get("background");
			if (background != null && background.StartsWith("@drawable/"))
				BackgroundResource = background.Substring(10);
		}

		/// <summary>
		/// defStyleAttr is ignored, so no style attributes are applied, unlike Android.
		/// </summary>
		public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
		{
		}

		protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
			Id = NoId;
			Enabled = true;
			ScaleX = 1;
			ScaleY = 1;
		}

		public Context Context { get; private set; }

		public virtual int Id { get; set; }

		public virtual ViewStates Visibility {
			get { return _visibility; }
			set {
				if (_visibility == value)
					return;
				_visibility = value;
				RequestLayout();
			}
		}

		public virtual bool Enabled { get; set; }

		public bool Focusable { get; set; }

		public bool FocusableInTouchMode { get; set; }

		public bool Clickable { get; set; }

		public float ScaleX { get; set; }

		public float ScaleY { get; set; }

		public StatusBarVisibility SystemUiVisibility { get; set; }

		Drawable _background;

		public Drawable Background {
			get { return _background; }
			set {
				_background = value;
				BackgroundResource = null;
			}
		}

		/// <summary>The drawable resource shown as background, by name, for the screen.</summary>
		internal string BackgroundResource { get; set; }

		/// <summary>
		/// The colour is dropped: this only clears BackgroundResource and leaves Background as it
		/// was, where Android replaces the background with the colour.
		/// </summary>
		public void SetBackgroundColor(Color color)
		{
			BackgroundResource = null;
		}

		public void SetBackgroundResource(int resid)
		{
			BackgroundResource = AndroidStub.AppResources.NameOf(resid);
		}

		public virtual ViewGroup.LayoutParams LayoutParameters {
			get { return _layoutParameters; }
			set { _layoutParameters = value; }
		}

		public IViewParent Parent { get; internal set; }

		/// <summary>The window this view is attached to, or null.</summary>
		internal AndroidStub.ViewRoot AttachInfo { get; private set; }

		/// <summary>Visible itself, and every parent up to an attached window.</summary>
		public bool IsShown {
			get {
				View v = this;
				for (;;) {
					if (v.Visibility != ViewStates.Visible)
						return false;
					var parent = v.Parent as View;
					if (parent == null)
						return v.AttachInfo != null;
					v = parent;
				}
			}
		}

		public ViewTreeObserver ViewTreeObserver {
			get {
				if (AttachInfo != null)
					return AttachInfo.TreeObserver;
				return _floatingObserver ?? (_floatingObserver = new ViewTreeObserver());
			}
		}

		internal View RootView {
			get {
				View v = this;
				while (v.Parent is View p)
					v = p;
				return v;
			}
		}

		// ---- sizes: no layout engine; each view is measured in its parent's size, as Android measures it.

		public Android.Content.Res.Resources Resources {
			get { return Context.Resources; }
		}

		/// <summary>
		/// Android returns the size from the last layout pass, which is 0 before any layout; this
		/// stub measures afresh on every read, so a value exists even before layout.
		/// </summary>
		public int Width {
			get { return SizeInWindow().Item1; }
		}

		public int Height {
			get { return SizeInWindow().Item2; }
		}

		public int MeasuredWidth { get; private set; }

		public int MeasuredHeight { get; private set; }

		public void Measure(int widthMeasureSpec, int heightMeasureSpec)
		{
			OnMeasure(widthMeasureSpec, heightMeasureSpec);
		}

		protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			SetMeasuredDimension(DefaultSize(true, widthMeasureSpec, heightMeasureSpec), DefaultSize(false, heightMeasureSpec, widthMeasureSpec));
		}

		protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
		{
			MeasuredWidth = measuredWidth;
			MeasuredHeight = measuredHeight;
		}

		/// <summary>An exact spec is the size; otherwise the content's size, within an at-most spec.</summary>
		int DefaultSize(bool horizontal, int spec, int otherSpec)
		{
			var mode = MeasureSpec.GetMode(spec);
			var size = MeasureSpec.GetSize(spec);
			if (mode == MeasureSpecMode.Exactly)
				return size;
			var screen = AndroidStub.ViewRoot.ScreenSize;
			var otherSize = MeasureSpec.GetMode(otherSpec) == MeasureSpecMode.Unspecified ? (horizontal ? screen.Item2 : screen.Item1) : MeasureSpec.GetSize(otherSpec);
			// An unspecified spec takes the whole screen side here, where Android's default
			// measure returns the view's suggested minimum size.
			var available = mode == MeasureSpecMode.Unspecified ? (horizontal ? screen.Item1 : screen.Item2) : size;
			var content = horizontal ? ContentSide(true, available, otherSize) : ContentSide(false, otherSize, available);
			return mode == MeasureSpecMode.AtMost ? Math.Min(size, content) : content;
		}

		/// <summary>The wrap_content size; a plain view takes what it is offered, as Android's default measure does.</summary>
		internal virtual int ContentSide(bool horizontal, int availableWidth, int availableHeight)
		{
			return horizontal ? availableWidth : availableHeight;
		}

		/// <summary>Measures the view as a child given this much room, by its layout params.</summary>
		internal Tuple<int, int> MeasureIn(int availableWidth, int availableHeight)
		{
			var lp = LayoutParameters;
			Measure(ChildSpec(lp == null ? ViewGroup.LayoutParams.WrapContent : lp.Width, availableWidth),
				ChildSpec(lp == null ? ViewGroup.LayoutParams.WrapContent : lp.Height, availableHeight));
			return Tuple.Create(MeasuredWidth, MeasuredHeight);
		}

		static int ChildSpec(int size, int available)
		{
			if (size >= 0)
				return MeasureSpec.MakeMeasureSpec(size, MeasureSpecMode.Exactly);
			if (size == ViewGroup.LayoutParams.MatchParent)
				return MeasureSpec.MakeMeasureSpec(available, MeasureSpecMode.Exactly);
			return MeasureSpec.MakeMeasureSpec(available, MeasureSpecMode.AtMost);
		}

		/// <summary>The view's size: the window's for a window's root, else measured in its parent's size.</summary>
		Tuple<int, int> SizeInWindow()
		{
			if (Parent is View parent) {
				var room = parent.SizeInWindow();
				return MeasureIn(room.Item1, room.Item2);
			}
			if (AttachInfo != null)
				return Tuple.Create(AttachInfo.WindowWidth, AttachInfo.WindowHeight);
			var screen = AndroidStub.ViewRoot.ScreenSize;
			return MeasureIn(screen.Item1, screen.Item2);
		}

		/// <summary>
		/// Only the margins of this view and its ancestors are summed; Android uses the positions
		/// set by layout, so padding, gravity, sibling offsets, scrolling and translation play no
		/// part here.
		/// </summary>
		public void GetLocationInWindow(int[] location)
		{
			int x = 0, y = 0;
			for (View v = this; v != null; v = v.Parent as View) {
				if (v.LayoutParameters is ViewGroup.MarginLayoutParams m) {
					x += m.LeftMargin;
					y += m.TopMargin;
				}
			}
			location[0] = x;
			location[1] = y;
		}

		public void GetLocationOnScreen(int[] location)
		{
			GetLocationInWindow(location);
			if (AttachInfo != null || RootView.AttachInfo != null) {
				var root = RootView.AttachInfo;
				location[0] += root.WindowX;
				location[1] += root.WindowY;
			}
		}

		// ---- finding views

		public View FindViewById(int id)
		{
			return FindViewTraversal(id);
		}

		public T FindViewById<T>(int id) where T : View
		{
			return (T)FindViewTraversal(id);
		}

		internal virtual View FindViewTraversal(int id)
		{
			return id == Id ? this : null;
		}

		// ---- events

		public event EventHandler Click;

		public event EventHandler<LongClickEventArgs> LongClick;

		public event EventHandler<TouchEventArgs> Touch;

		public class LongClickEventArgs : EventArgs
		{
			public LongClickEventArgs(bool handled)
			{
				Handled = handled;
			}

			public bool Handled { get; set; }
		}

		public class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(bool handled, MotionEvent e)
			{
				Handled = handled;
				Event = e;
			}

			public bool Handled { get; set; }

			public MotionEvent Event { get; private set; }
		}

		internal bool HasClickHandler {
			get { return Click != null; }
		}

		public virtual bool PerformClick()
		{
			var handler = Click;
			if (handler == null)
				return false;
			handler(this, EventArgs.Empty);
			return true;
		}

		public virtual bool PerformLongClick()
		{
			var handler = LongClick;
			if (handler == null)
				return false;
			var args = new LongClickEventArgs(true);
			handler(this, args);
			return args.Handled;
		}

		/// <summary>Hands a touch to the Touch listeners; true when one of them consumed it.</summary>
		internal bool DispatchTouch(MotionEvent e)
		{
			var handler = Touch;
			if (handler == null)
				return false;
			var args = new TouchEventArgs(true, e);
			handler(this, args);
			return args.Handled;
		}

		internal bool HasTouchHandler {
			get { return Touch != null; }
		}

		// ---- layout and attachment

		public void RequestLayout()
		{
			var root = RootView.AttachInfo;
			if (root != null)
				root.ScheduleTraversal();
		}

		internal void DispatchAttachedToWindow(AndroidStub.ViewRoot root)
		{
			AttachInfo = root;
			if (_floatingObserver != null) {
				root.TreeObserver.Merge(_floatingObserver);
				_floatingObserver = null;
			}
			OnAttachedToWindow();
			if (this is ViewGroup group)
				foreach (var child in group.Children.ToArray())
					child.DispatchAttachedToWindow(root);
		}

		internal void DispatchDetachedFromWindow()
		{
			if (this is ViewGroup group)
				foreach (var child in group.Children.ToArray())
					child.DispatchDetachedFromWindow();
			OnDetachedFromWindow();
			AttachInfo = null;
		}

		protected virtual void OnAttachedToWindow()
		{
		}

		protected virtual void OnDetachedFromWindow()
		{
		}

		/// <summary>The stand-in's layout pass: lists realise their items here.</summary>
		internal virtual void OnStandInLayout()
		{
		}

		/// <summary>What the console's `screen` shows after the view's id and class.</summary>
		internal virtual void Describe(List<string> parts)
		{
			if (BackgroundResource != null)
				parts.Add("background=" + BackgroundResource);
			if (!Enabled)
				parts.Add("disabled");
		}

		public override string ToString()
		{
			return GetType().FullName + "{" + AndroidStub.AppResources.IdName(Id) + "}";
		}
	}
}
