// One window of the stand-in device (Android's ViewRootImpl): an activity's window, a dialog, a popup, a popup menu or a snackbar, with its decor view, tree observer and layout passes.
using System;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace AndroidStub
{
	enum WindowKind { Activity, Dialog, Popup, Menu, Snackbar }

	sealed class ViewRoot
	{
		/// <summary>The stand-in's screen in pixels (landscape).</summary>
		internal static Tuple<int, int> ScreenSize {
			get { return Tuple.Create(Android.Util.DisplayMetrics.Device.WidthPixels, Android.Util.DisplayMetrics.Device.HeightPixels); }
		}

		bool _scheduled;

		internal ViewRoot(WindowKind kind, ActivityRecord record, object owner, Context context)
		{
			Kind = kind;
			Record = record;
			Owner = owner;
			Decor = new DecorView(context);
			TreeObserver = new ViewTreeObserver();
		}

		internal WindowKind Kind { get; private set; }

		/// <summary>The activity the window belongs to.</summary>
		internal ActivityRecord Record { get; private set; }

		/// <summary>The Activity, Dialog, PopupWindow, PopupMenu or Snackbar behind the window.</summary>
		internal object Owner { get; private set; }

		internal FrameLayout Decor { get; private set; }

		internal ViewTreeObserver TreeObserver { get; private set; }

		internal bool Attached { get; private set; }

		internal bool InTraversal { get; private set; }

		/// <summary>Popups, dialogs and menus take all input while they show; snackbars do not.</summary>
		internal bool Modal {
			get { return Kind == WindowKind.Dialog || Kind == WindowKind.Popup || Kind == WindowKind.Menu; }
		}

		internal int WindowX { get; set; }

		internal int WindowY { get; set; }

		/// <summary>A size the window's owner fixed (popup width, dialog layout); 0 or less for none.</summary>
		internal int FixedWidth { get; set; }

		internal int FixedHeight { get; set; }

		internal int WindowWidth {
			get {
				var screen = ScreenSize.Item1;
				var lp = Decor.LayoutParameters;
				if (lp != null && lp.Width > 0)
					return lp.Width;
				if (FixedWidth > 0)
					return FixedWidth;
				if (Kind == WindowKind.Activity || Kind == WindowKind.Snackbar || (lp != null && lp.Width == ViewGroup.LayoutParams.MatchParent))
					return screen;
				return Math.Min(screen, Decor.ContentSide(true, screen, ScreenSize.Item2));
			}
		}

		internal int WindowHeight {
			get {
				var screen = ScreenSize.Item2;
				var lp = Decor.LayoutParameters;
				if (lp != null && lp.Height > 0)
					return lp.Height;
				if (FixedHeight > 0)
					return FixedHeight;
				if (Kind == WindowKind.Activity || (lp != null && lp.Height == ViewGroup.LayoutParams.MatchParent))
					return screen;
				return Math.Min(screen, Decor.ContentSide(false, ScreenSize.Item1, screen));
			}
		}

		/// <summary>Runs once after the next layout pass (window focus for a resumed activity).</summary>
		internal Action AfterLayout { get; set; }

		internal void Attach()
		{
			if (Attached)
				return;
			Attached = true;
			Decor.DispatchAttachedToWindow(this);
			ScheduleTraversal();
		}

		internal void Detach()
		{
			if (!Attached)
				return;
			Attached = false;
			Decor.DispatchDetachedFromWindow();
		}

		/// <summary>Asks for a layout pass on the UI thread, unless one is pending or running.</summary>
		internal void ScheduleTraversal()
		{
			if (_scheduled || InTraversal || !Attached)
				return;
			_scheduled = true;
			Host.Loop.Enqueue(PerformTraversal);
		}

		void PerformTraversal()
		{
			_scheduled = false;
			if (!Attached)
				return;
			// A stopped activity's window is hidden; it is laid out again when the activity restarts.
			if (Record != null && Record.State == ActivityState.Stopped)
				return;
			InTraversal = true;
			try {
				Layout(Decor);
			} finally {
				InTraversal = false;
			}
			TreeObserver.DispatchOnGlobalLayout();
			var after = AfterLayout;
			AfterLayout = null;
			after?.Invoke();
		}

		static void Layout(View view)
		{
			if (view.Visibility == ViewStates.Gone)
				return;
			view.OnStandInLayout();
			if (view is ViewGroup group)
				foreach (var child in group.Children.ToArray())
					Layout(child);
		}
	}

	/// <summary>The root view of a window.</summary>
	sealed class DecorView : FrameLayout
	{
		internal DecorView(Context context) : base(context)
		{
		}
	}
}
