// Stands in for Mobile Center's Analytics: once started, each event is written to the device log.
using System.Collections.Generic;
using System.Linq;
using Android.Util;

namespace Microsoft.Azure.Mobile.Analytics
{
	public static class Analytics
	{
		const string Tag = "Analytics";

		static volatile bool _enabled;

		internal static void Enable()
		{
			_enabled = true;
		}

		/// <summary>
		/// Logs the event and its properties; before MobileCenter.Start has started Analytics the
		/// event is dropped.
		/// </summary>
		public static void TrackEvent(string name, IDictionary<string, string> properties = null)
		{
			if (!_enabled)
				return;
			var text = properties == null || properties.Count == 0
				? name
				: name + " " + string.Join(", ", properties.Select(x => x.Key + "=" + x.Value));
			Log.Info(Tag, "{0}", text);
		}
	}
}
