// The running stand-in device: its UI thread, the app's package facts, toasts, delayed work, crash reports and what the device reports to the console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace AndroidStub
{
	static class Host
	{
		static readonly StringBuilder _reports = new StringBuilder();
		static readonly List<Tuple<string, DateTime>> _toasts = new List<Tuple<string, DateTime>>();

		internal static UiLoop Loop { get; private set; }

		internal static void Start()
		{
			lock (_reports)
				_reports.Clear();
			lock (_toasts)
				_toasts.Clear();
			Device.ClearLog();
			Loop = new UiLoop(Crash);
			Device.UiContext = Loop;
		}

		/// <summary>A line for the console with the current command's answer; it goes to the device log too.</summary>
		internal static void Report(string line)
		{
			Device.Log('I', "Device", line);
			lock (_reports)
				_reports.Append(line).Append('\n');
		}

		internal static string TakeReports()
		{
			lock (_reports) {
				var text = _reports.ToString();
				_reports.Clear();
				return text;
			}
		}

		internal static void Log(char priority, string tag, string text)
		{
			Device.Log(priority, tag, text);
		}

		/// <summary>An exception no one caught on the UI thread: Android would end the app; the device reports it and goes on.</summary>
		static void Crash(Exception e)
		{
			Device.Log('E', "AndroidRuntime", "FATAL EXCEPTION: main\n" + e);
			Report("crash: " + e.GetType().FullName + ": " + e.Message);
		}

		internal static void ShowToast(string text, int milliseconds)
		{
			lock (_toasts)
				_toasts.Add(Tuple.Create(text, DateTime.UtcNow.AddMilliseconds(milliseconds)));
		}

		internal static IEnumerable<string> Toasts {
			get {
				lock (_toasts) {
					_toasts.RemoveAll(t => t.Item2 < DateTime.UtcNow);
					return _toasts.Select(t => t.Item1).ToArray();
				}
			}
		}

		/// <summary>Runs the action on the UI thread after the delay.</summary>
		internal static void PostDelayed(Action action, int milliseconds)
		{
			var loop = Loop;
			Timer timer = null;
			timer = new Timer(_ => {
				timer.Dispose();
				loop.Enqueue(action);
			});
			timer.Change(milliseconds, Timeout.Infinite);
		}
	}

	/// <summary>The app's package: name and version from its AndroidManifest.xml, label from its [Application].</summary>
	static class AppPackage
	{
		internal static string Name { get; private set; }
		internal static string VersionName { get; private set; }
		internal static int VersionCode { get; private set; }
		internal static string Label { get; private set; }

		internal static void Load(Assembly app, Type applicationType)
		{
			var attribute = applicationType == null ? null : applicationType.GetCustomAttribute<Android.App.ApplicationAttribute>();
			Label = attribute != null && attribute.Label != null ? attribute.Label : app.GetName().Name;
			Name = app.GetName().Name.ToLowerInvariant();
			VersionName = "1.0";
			VersionCode = 1;
			var dirs = new[] { Path.GetDirectoryName(app.Location) ?? "", AppContext.BaseDirectory };
			var manifest = dirs.SelectMany(d => new[] { Path.Combine(d, "AndroidManifest.xml"), Path.Combine(d, "Properties", "AndroidManifest.xml") }).FirstOrDefault(File.Exists);
			if (manifest == null)
				return;
			var root = XDocument.Load(manifest).Root;
			Name = (string)root.Attribute("package") ?? Name;
			VersionName = (string)root.Attribute(AppResources.AndroidNs + "versionName") ?? VersionName;
			var code = (string)root.Attribute(AppResources.AndroidNs + "versionCode");
			if (code != null)
				VersionCode = int.Parse(code);
		}
	}

	/// <summary>Where the app's Console output goes: the device log, as on Android.</summary>
	sealed class LogWriter : TextWriter
	{
		readonly StringBuilder _line = new StringBuilder();

		public override Encoding Encoding {
			get { return Encoding.UTF8; }
		}

		public override void Write(char value)
		{
			lock (_line) {
				if (value == '\n') {
					Device.Log('I', "mono-stdout", _line.ToString().TrimEnd('\r'));
					_line.Clear();
				} else
					_line.Append(value);
			}
		}
	}
}
