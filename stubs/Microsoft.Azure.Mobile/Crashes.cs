// Stands in for Mobile Center's Crashes: once started, an unhandled exception is written to the device log.
using System;
using Android.Util;

namespace Microsoft.Azure.Mobile.Crashes
{
	public static class Crashes
	{
		const string Tag = "Crashes";

		static bool _enabled;

		internal static void Enable()
		{
			if (_enabled)
				return;
			_enabled = true;
			AppDomain.CurrentDomain.UnhandledException += (s, e) =>
				Log.Error(Tag, "{0}", "Crash: " + e.ExceptionObject);
		}
	}
}
