// Stands in for the support library's Toolbar: its title, navigation icon and menu, with MenuItemClick and NavigationClick.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Support.V7.Widget
{
	public class Toolbar : ViewGroup
	{
		readonly AndroidStub.MenuImpl _menu = new AndroidStub.MenuImpl();

		public Toolbar(Context context) : base(context) { }

		/// <summary>
		/// Only the title attribute is read here; the support library's Toolbar also takes its
		/// subtitle, navigation icon and other attributes from the layout.
		/// </summary>
		public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			var a = attrs as AndroidStub.XmlAttributes;
			if (a != null)
				Title = a.GetText("title");
		}

		public IMenu Menu {
			get { return _menu; }
		}

		public string Title { get; set; }

		/// <summary>The navigation icon's drawable name, null when there is none.</summary>
		internal string NavigationIcon { get; private set; }

		public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

		public event EventHandler<NavigationClickEventArgs> NavigationClick;

		public void InflateMenu(int resId)
		{
			new MenuInflater(Context).Inflate(resId, _menu);
		}

		public void SetNavigationIcon(int resId)
		{
			NavigationIcon = AndroidStub.AppResources.NameOf(resId);
		}

		/// <summary>The console's `menu ITEM` on this toolbar ("up" is the navigation icon); null or why not.</summary>
		internal string Choose(string name)
		{
			if (NavigationIcon != null && string.Equals(name, "up", StringComparison.OrdinalIgnoreCase)) {
				NavigationClick?.Invoke(this, new NavigationClickEventArgs(this));
				return null;
			}
			var item = _menu.Find(name);
			if (item == null || !item.IsVisible)
				return "no item " + name + " in the toolbar";
			if (!item.IsEnabled)
				return "item " + name + " is disabled";
			MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(true, item));
			return null;
		}

		internal override int ContentSide(bool horizontal, int availableWidth, int availableHeight)
		{
			return horizontal ? availableWidth : (int)(56 * Android.Util.DisplayMetrics.Device.Density);
		}

		internal override void Describe(List<string> parts)
		{
			if (Title != null)
				parts.Add("title=" + AndroidStub.ScreenPrinter.Quote(Title));
			if (NavigationIcon != null)
				parts.Add("up=" + NavigationIcon);
			parts.Add("menu=" + _menu.Describe(true));
			base.Describe(parts);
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

		public class NavigationClickEventArgs : EventArgs
		{
			public NavigationClickEventArgs(View view)
			{
				View = view;
			}

			public View View { get; private set; }
		}
	}
}

namespace Android.Support.V7.App
{
	public class AppCompatActivity : Android.App.Activity
	{
		public AppCompatActivity()
		{
		}

		protected AppCompatActivity(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}
	}

	public abstract class ActionBar : Java.Lang.Object
	{
	}
}
