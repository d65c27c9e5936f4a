// Stands in for Android.Util: Log (the device log), DisplayMetrics of the stand-in's screen, IAttributeSet and ComplexUnitType.
using System;

namespace Android.Util
{
	/// <summary>The attributes of a layout element a view is built from.</summary>
	public interface IAttributeSet : Android.Runtime.IJavaObject
	{
	}

	public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }

	public class DisplayMetrics : Java.Lang.Object
	{
		/// <summary>The stand-in's screen: 1920 x 1080 pixels (landscape) at 320 dpi.</summary>
		internal static readonly DisplayMetrics Device = new DisplayMetrics {
			Density = 2.0f,
			ScaledDensity = 2.0f,
			WidthPixels = 1920,
			HeightPixels = 1080,
		};

		public float Density { get; set; }
		public float ScaledDensity { get; set; }
		public int WidthPixels { get; set; }
		public int HeightPixels { get; set; }
	}

	public static class Log
	{
		public static int Debug(string tag, string format, params object[] args) { return Write('D', tag, format, args); }
		public static int Info(string tag, string format, params object[] args) { return Write('I', tag, format, args); }
		public static int Error(string tag, string format, params object[] args) { return Write('E', tag, format, args); }

		static int Write(char priority, string tag, string format, object[] args)
		{
			var text = args == null || args.Length == 0 ? format : string.Format(format, args);
			AndroidStub.Device.Log(priority, tag, text);
			return text.Length;
		}
	}
}
