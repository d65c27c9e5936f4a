// Stands in for Android.Content.Res: Resources (display metrics, configuration, dimensions and strings from the app's values XML) and AssetManager.
using System;
using Android.Util;

namespace Android.Content.Res
{
	[Flags]
	public enum ScreenLayout { SizeMask = 0x0F, SizeUndefined = 0, SizeSmall = 1, SizeNormal = 2, SizeLarge = 3, SizeXlarge = 4, LongNo = 0x10, LongYes = 0x20 }

	public class Configuration : Java.Lang.Object
	{
		/// <summary>960 x 540 dp is a large, long screen.</summary>
		public ScreenLayout ScreenLayout {
			get { return ScreenLayout.SizeLarge | ScreenLayout.LongYes; }
		}
	}

	public class Resources : Java.Lang.Object
	{
		internal static readonly Resources Device = new Resources();

		public DisplayMetrics DisplayMetrics {
			get { return DisplayMetrics.Device; }
		}

		public Configuration Configuration {
			get { return new Configuration(); }
		}

		/// <summary>A dimension resource in whole pixels, rounded as Android does.</summary>
		public int GetDimensionPixelSize(int id)
		{
			var px = AndroidStub.AppResources.DimensionById(id);
			var size = (int)(px + 0.5f);
			return size != 0 ? size : px == 0 ? 0 : px > 0 ? 1 : -1;
		}

		public class NotFoundException : Exception
		{
			public NotFoundException(string message) : base(message)
			{
			}
		}
	}

	/// <summary>The app's assets; the app reads its bundled files as embedded resources instead.</summary>
	public sealed class AssetManager : Java.Lang.Object
	{
		internal static readonly AssetManager Device = new AssetManager();
	}
}
