// Stands in for Mobile Center's MobileCenter.Start: turns on the given services, which write to the device log instead of sending anything.
using System;
using System.Linq;
using Android.Util;

namespace Microsoft.Azure.Mobile
{
	public static class MobileCenter
	{
		const string Tag = "MobileCenter";

		/// <summary>
		/// Starts each service named (typeof(Analytics), typeof(Crashes)). The app secret is not
		/// used: nothing leaves the device.
		/// </summary>
		public static void Start(string appSecret, params Type[] services)
		{
			foreach (var service in services)
			{
				if (service == typeof(Analytics.Analytics))
					Analytics.Analytics.Enable();
				else if (service == typeof(Crashes.Crashes))
					Crashes.Crashes.Enable();
			}
			Log.Info(Tag, "{0}", "Started " + string.Join(", ", services.Select(x => x.Name)));
		}
	}
}
