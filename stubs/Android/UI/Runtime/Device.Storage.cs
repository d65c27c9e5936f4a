// The stand-in device's storage folders and its log (what logcat reads back).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace AndroidStub
{
	public static partial class Device
	{
		static readonly List<string> _log = new List<string>();

		/// <summary>External storage (Environment.ExternalStorageDirectory).</summary>
		public static string ExternalFolder {
			get { return Sub("sdcard"); }
		}

		/// <summary>The app's private files folder (Context.FilesDir).</summary>
		public static string FilesFolder {
			get { return Sub("data", "files"); }
		}

		/// <summary>The app's cache folder (Context.CacheDir).</summary>
		public static string CacheFolder {
			get { return Sub("data", "cache"); }
		}

		/// <summary>Where shared preferences are kept.</summary>
		public static string PreferencesFolder {
			get { return Sub("data", "shared_prefs"); }
		}

		static string Sub(params string[] parts)
		{
			var list = new List<string> { Folder };
			list.AddRange(parts);
			var dir = Path.Combine(list.ToArray());
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>
		/// Posts work to the UI thread that repeats on its own (a camera's frames), so the console
		/// does not wait for it to stop before answering; runs it at once when no device runs.
		/// </summary>
		public static void PostRepeating(Action action)
		{
			var loop = Host.Loop;
			if (loop == null)
				action();
			else
				loop.Enqueue(action, false);
		}

		/// <summary>Adds a line to the device log, as Android.Util.Log does with priority I.</summary>
		public static void Log(string tag, string text)
		{
			Log('I', tag, text);
		}

		internal static void Log(char priority, string tag, string text)
		{
			var time = DateTime.Now.ToString("MM-dd HH:mm:ss.fff");
			lock (_log) {
				foreach (var line in (text ?? "").Split('\n'))
					_log.Add(string.Format("{0} {1}/{2}: {3}", time, priority, tag, line.TrimEnd('\r')));
			}
		}

		/// <summary>A device that starts has an empty log.</summary>
		internal static void ClearLog()
		{
			lock (_log)
				_log.Clear();
		}

		/// <summary>The whole log since the device started, one entry a line (logcat -d).</summary>
		public static string ReadLog()
		{
			var text = new StringBuilder();
			lock (_log) {
				foreach (var line in _log)
					text.Append(line).Append('\n');
			}
			return text.ToString();
		}
	}
}
