// Stands in for Android's PopupWindow, PopupMenu and Toast: windows shown over the current activity until dismissed (a toast until its time is up).
using System;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
	public class PopupWindow : Java.Lang.Object
	{
		readonly Context _context;
		AndroidStub.ViewRoot _root;

		public PopupWindow(Context context)
		{
			_context = context;
		}

		public View ContentView { get; set; }

		public int Width { get; set; }

		public int Height { get; set; }

		public bool OutsideTouchable { get; set; }

		public bool Focusable { get; set; }

		internal bool IsShowing {
			get { return _root != null; }
		}

		public event EventHandler DismissEvent;

		/// <summary>Shows the popup over the parent's window, its top left corner at x, y.</summary>
		public void ShowAtLocation(View parent, GravityFlags gravity, int x, int y)
		{
			if (IsShowing || ContentView == null)
				return;
			var record = AndroidStub.ActivityManager.RecordOf(parent, _context);
			_root = new AndroidStub.ViewRoot(AndroidStub.WindowKind.Popup, record, this, _context);
			// Gravity is ignored here, so x and y always place the popup's top left corner; in
			// Android the gravity picks the edges of the parent's window that x and y are measured
			// from.
			_root.WindowX = x;
			_root.WindowY = y;
			_root.FixedWidth = Width;
			_root.FixedHeight = Height;
			_root.Decor.AddView(ContentView, new FrameLayout.LayoutParams(
				Width == ViewGroup.LayoutParams.WrapContent ? ViewGroup.LayoutParams.WrapContent : ViewGroup.LayoutParams.MatchParent,
				Height == ViewGroup.LayoutParams.WrapContent ? ViewGroup.LayoutParams.WrapContent : ViewGroup.LayoutParams.MatchParent));
			record.ShowOverlay(_root);
		}

		public void Dismiss()
		{
			if (!IsShowing)
				return;
			var root = _root;
			_root = null;
			root.Record.RemoveOverlay(root);
			root.Decor.RemoveView(ContentView);
			DismissEvent?.Invoke(this, EventArgs.Empty);
		}
	}

	public class PopupMenu : Java.Lang.Object
	{
		readonly Context _context;
		readonly View _anchor;
		readonly AndroidStub.MenuImpl _menu = new AndroidStub.MenuImpl();
		// Android keeps its list helper in this field; apps reach it by reflection to show icons.
		readonly MenuPopupHelper mPopup = new MenuPopupHelper();
		AndroidStub.ViewRoot _root;

		public PopupMenu(Context context, View anchor)
		{
			_context = context;
			_anchor = anchor;
		}

		public IMenu Menu {
			get { return _menu; }
		}

		public MenuInflater MenuInflater {
			get { return new MenuInflater(_context); }
		}

		public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

		public void Show()
		{
			if (_root != null)
				return;
			var record = AndroidStub.ActivityManager.RecordOf(_anchor, _context);
			_root = new AndroidStub.ViewRoot(AndroidStub.WindowKind.Menu, record, this, _context);
			record.ShowOverlay(_root);
		}

		public void Dismiss()
		{
			if (_root == null)
				return;
			var root = _root;
			_root = null;
			root.Record.RemoveOverlay(root);
		}

		internal string Describe()
		{
			return "popup menu " + _menu.Describe(mPopup.ForceShowIcon);
		}

		/// <summary>Chooses an item (`menu ITEM`): tells the listener, then closes.</summary>
		internal string Choose(string name)
		{
			var item = _menu.Find(name);
			if (item == null || !item.IsVisible)
				return "no item " + name + " in the popup menu";
			if (!item.IsEnabled)
				return "item " + name + " is disabled";
			MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(true, item));
			Dismiss();
			return null;
		}

		public class MenuItemClickEventArgs : EventArgs
		{
			public MenuItemClickEventArgs(bool handled, IMenuItem item)
			{
				Handled = handled;
				Item = item;
			}

			public bool Handled { get; set; }
			public IMenuItem Item { get; private set; }
		}

		sealed class MenuPopupHelper : Java.Lang.Object
		{
			internal bool ForceShowIcon { get; private set; }

			void setForceShowIcon(bool forceShow)
			{
				ForceShowIcon = forceShow;
			}
		}
	}

	public enum ToastLength { Short = 0, Long = 1 }

	public class Toast : Java.Lang.Object
	{
		readonly string _text;
		readonly ToastLength _duration;

		Toast(string text, ToastLength duration)
		{
			_text = text;
			_duration = duration;
		}

		public static Toast MakeText(Context context, string text, ToastLength duration)
		{
			return new Toast(text, duration);
		}

		/// <summary>Shows the text for 2 s (Short) or 3.5 s (Long).</summary>
		public void Show()
		{
			AndroidStub.Host.ShowToast(_text, _duration == ToastLength.Long ? 3500 : 2000);
		}
	}
}
