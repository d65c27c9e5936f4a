/*
 * Places a PopupWindow beside an anchor view on screen: above it, to its left or to its right.
 * Each Show method measures the popup and takes the screen strip on that side of the anchor as the
 * available space. Its Anchor helper shrinks the popup to fit that strip and centers it on the
 * anchor's midpoint, clamped to the strip's edges. The result sets the popup's size and its
 * top-left screen position.
 */
using System;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace AnimateItMobile.Droid.UI.Helpers
{
	public static class PopupAlignment
	{
		public static void ShowPopupAbove (IWindowManager windowManager, View anchor, PopupWindow popup)
		{
			// Measure(0, 0) measures with unspecified specs, which gives the content's natural
			// size. The larger of that and any size already set is used.
			popup.ContentView.Measure (0, 0);
			var width = Math.Max (popup.ContentView.MeasuredWidth, popup.Width);
			var height = Math.Max (popup.ContentView.MeasuredHeight, popup.Height);

			var anchorLocation = new int [2];
			anchor.GetLocationOnScreen (anchorLocation);

			var size = new Point ();
			windowManager.DefaultDisplay.GetSize (size);

			// The space is the full screen width above the anchor's top edge, so the popup's
			// bottom lands on the anchor's top.
			var space = new Rect (0, 0, size.X, anchorLocation [1]);
			var resultXY = AnchorAbove (space, new Point (width, height), anchorLocation [0] + anchor.Width / 2);

			popup.Width = resultXY.Width ();
			popup.Height = resultXY.Height ();

			popup.ShowAtLocation (anchor, GravityFlags.Top | GravityFlags.Left, resultXY.Left, resultXY.Top);
		}

		static Rect AnchorAbove (Rect availableSpace, Point size, int xCenterAlign)
		{
			var width = Math.Min (availableSpace.Width (), size.X);
			var height = Math.Min (availableSpace.Height (), size.Y);

			// Example: a space 1080 wide, a popup 400 wide and an anchor center at 1000 give x =
			// 800. Since 800 + 400 > 1080, x is pulled back to 680.
			var x = xCenterAlign - width / 2;
			if (x < 0)
				x = 0;
			if (x + width > availableSpace.Width ())
				x = availableSpace.Width () - width;

			var left = x;
			// Height was capped to the space, so top is never negative. An anchor at y = 300 with
			// a popup 500 tall gives a height of 300 and a top of 0.
			var top = availableSpace.Height () - height;
			return new Rect (left, top, left + width, top + height);
		}

		public static void ShowPopupLeft (IWindowManager windowManager, View anchor, PopupWindow popup)
		{
			popup.ContentView.Measure (0, 0);
			var width = Math.Max (popup.ContentView.MeasuredWidth, popup.Width);
			var height = Math.Max (popup.ContentView.MeasuredHeight, popup.Height);

			var anchorLocation = new int [2];
			anchor.GetLocationOnScreen (anchorLocation);

			var size = new Point ();
			windowManager.DefaultDisplay.GetSize (size);

			// The space runs from the screen's left edge to the anchor's left edge, over the full
			// screen height.
			var space = new Rect (0, 0, anchorLocation [0], size.Y);
			var resultXY = AnchorLeft (space, new Point (width, height), anchorLocation [1] + anchor.Height / 2);

			popup.Width = resultXY.Width ();
			popup.Height = resultXY.Height ();

			popup.ShowAtLocation (anchor, GravityFlags.Top | GravityFlags.Left, resultXY.Left, resultXY.Top);
		}

		static Rect AnchorLeft (Rect availableSpace, Point size, int yCenterAlign)
		{
			var height = Math.Min (availableSpace.Height (), size.Y);
			var y = yCenterAlign - height / 2;
			if (y < 0)
				y = 0;
			if (y + height > availableSpace.Height ())
				y = availableSpace.Height () - height;

			var top = y;
			var width = Math.Min (availableSpace.Width (), size.X);
			// The space starts at x = 0, so its width equals the anchor's x, and the popup's right
			// edge touches the anchor's left edge.
			var left = availableSpace.Width () - width;
			return new Rect (left, top, left + width, top + height);
		}

		public static void ShowPopupRight (IWindowManager windowManager, View anchor, PopupWindow popup)
		{
			popup.ContentView.Measure (0, 0);
			var width = Math.Max (popup.ContentView.MeasuredWidth, popup.Width);
			var height = Math.Max (popup.ContentView.MeasuredHeight, popup.Height);

			var anchorLocation = new int [2];
			anchor.GetLocationOnScreen (anchorLocation);

			var size = new Point ();
			windowManager.DefaultDisplay.GetSize (size);

			// The space starts at the anchor's right edge and runs to the screen's right edge.
			var space = new Rect (anchorLocation [0] + anchor.Width, 0, size.X, size.Y);
			var resultXY = AnchorRight (space, new Point (width, height), anchorLocation [1] + anchor.Height / 2);

			popup.Width = resultXY.Width ();
			popup.Height = resultXY.Height ();

			popup.ShowAtLocation (anchor, GravityFlags.Top | GravityFlags.Left, resultXY.Left, resultXY.Top);
		}

		static Rect AnchorRight (Rect availableSpace, Point size, int yCenterAlign)
		{
			var height = Math.Min (availableSpace.Height (), size.Y);
			var y = yCenterAlign - height / 2;
			if (y < 0)
				y = 0;
			if (y + height > availableSpace.Height ())
				y = availableSpace.Height () - height;

			var top = y;
			var width = Math.Min (availableSpace.Width (), size.X);
			// The left edge is the space's own left, which is the anchor's right edge. In
			// AnchorLeft, by contrast, the space begins at 0.
			var left = availableSpace.Left;
			return new Rect (left, top, left + width, top + height);
		}
	}
}
