// The stand-in device's start and console: launches the app's [Application] and MainLauncher activity, then runs console commands on the UI thread.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace AndroidStub
{
	/// <summary>
	/// One run of the device. <see cref="Run"/> reads commands from a reader (the start program's
	/// standard input); a test can <see cref="Start"/> a device and <see cref="Execute"/> commands itself.
	/// </summary>
	public sealed class DeviceHost : IDisposable
	{
		const int QuietMs = 300;
		const int SettleMaxMs = 3000;

		static DeviceHost _running;
		readonly TextWriter _savedOut;
		bool _disposed;

		DeviceHost()
		{
			_savedOut = Console.Out;
		}

		/// <summary>True once `quit` has been given.</summary>
		public bool HasQuit { get; private set; }

		/// <summary>Starts the device with the app and runs the commands read from input, answering on output, until `quit` or the end of input.</summary>
		public static void Run(Assembly app, TextReader input, TextWriter output)
		{
			using (var device = Start(app)) {
				output.Write(Host.TakeReports());
				output.Flush();
				string line;
				while (!device.HasQuit && (line = input.ReadLine()) != null) {
					output.Write(device.Execute(line));
					output.Flush();
				}
			}
		}

		/// <summary>
		/// Starts the device: a UI thread, the app's [Application] object made through its
		/// (IntPtr, JniHandleOwnership) constructor and its OnCreate, then the MainLauncher activity.
		/// The app's Console output goes to the device log, as on Android.
		/// </summary>
		public static DeviceHost Start(Assembly app)
		{
			if (_running != null)
				throw new InvalidOperationException("A device is already running.");
			var device = new DeviceHost();
			_running = device;
			try {
				Console.SetOut(new LogWriter());
				AppResources.Load(app);
				SharedPreferences.Reset();
				ActivityManager.Stack.Clear();
				Host.Start();
				var types = app.GetTypes();
				var applicationType = types.FirstOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null && typeof(Application).IsAssignableFrom(t));
				var launcher = types.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
				if (launcher == null)
					throw new InvalidOperationException("The app has no activity with MainLauncher = true.");
				AppPackage.Load(app, applicationType);
				Host.Loop.Invoke(() => {
					Application application;
					if (applicationType == null)
						application = new Application();
					else
						application = (Application)Activator.CreateInstance(applicationType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
							new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer }, null);
					Application.Context = application;
					application.OnCreate();
					ActivityManager.Launch(launcher);
				});
			} catch {
				device.Dispose();
				throw;
			}
			Host.Loop.Settle(QuietMs, SettleMaxMs);
			return device;
		}

		/// <summary>Runs one console command on the UI thread, lets posted work settle, and returns the answer (with anything the device reported meanwhile).</summary>
		public string Execute(string command)
		{
			var line = (command ?? "").Trim();
			if (line.Length == 0 || line.StartsWith("#"))
				return "";
			var space = line.IndexOf(' ');
			var verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
			var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
			string answer;
			try {
				if (verb == "wait") {
					System.Threading.Thread.Sleep(Number(rest));
					answer = null;
				} else if (verb == "quit") {
					HasQuit = true;
					answer = null;
				} else {
					answer = null;
					Host.Loop.Invoke(() => answer = Dispatch(verb, rest));
				}
			} catch (CommandException e) {
				answer = "error: " + e.Message;
			} catch (Exception e) {
				// On Android an uncaught exception on the main thread ends the app's process; here
				// it is only logged and reported as a crash answer, and the device keeps taking
				// commands.
				Host.Log('E', "AndroidRuntime", "FATAL EXCEPTION: main\n" + e);
				answer = "crash: " + e.GetType().FullName + ": " + e.Message;
			}
			if (!HasQuit)
				Host.Loop.Settle(QuietMs, SettleMaxMs);
			var reports = Host.TakeReports();
			if (answer == null)
				answer = "ok";
			return reports + answer.TrimEnd('\n') + "\n";
		}

		/// <summary>Ends the device: its UI thread stops; the app's Console output goes back where it went.</summary>
		public void Dispose()
		{
			if (_disposed)
				return;
			_disposed = true;
			if (Host.Loop != null) {
				// The device is switched off: its windows go, so their render threads end, then the app
				// is told it terminates, so its data layer's worker stops.
				var application = Application.Context as Application;
				Host.Loop.Invoke(() => {
					foreach (var record in ActivityManager.Stack) {
						foreach (var overlay in record.Overlays)
							overlay.Detach();
						record.Window?.Detach();
					}
					// Android does not call OnTerminate on real devices, only in emulated process
					// environments; here it runs on every shutdown.
					application?.OnTerminate();
				});
				Application.Context = null;
				Host.Loop.Stop();
				// Sound still playing goes silent: a write to the speaker under way ends before this returns.
				lock (Android.Media.Speaker.Gate) { }
			}
			Console.SetOut(_savedOut);
			_running = null;
		}

		sealed class CommandException : Exception
		{
			public CommandException(string message) : base(message) { }
		}

		static int Number(string text)
		{
			if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n))
				throw new CommandException("not a number: " + text);
			return n;
		}

		static string[] Args(string rest, int min, int max, string usage)
		{
			var args = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (args.Length < min || args.Length > max)
				throw new CommandException("usage: " + usage);
			return args;
		}

		static ActivityRecord TopActivity()
		{
			var record = ActivityManager.Top;
			if (record == null)
				throw new CommandException("no activity");
			if (record.Chooser != null)
				throw new CommandException("a chooser is open: `pick ...` or `cancel`");
			return record;
		}

		string Dispatch(string verb, string rest)
		{
			switch (verb) {
				case "screen":
					return ScreenPrinter.Print();
				case "tap":
				case "longtap": {
					var args = Args(rest, 1, 3, verb + " ID [N [CHILD]]");
					var view = FindView(args[0]);
					if (args.Length >= 2) {
						if (!(view is IStandInList list))
							throw new CommandException(args[0] + " is not a list");
						var n = Number(args[1]);
						if (n < 0 || n >= list.ItemCount)
							throw new CommandException(args[0] + " has no item " + n);
						if (args.Length == 2) {
							list.Tap(n, verb == "longtap");
							return null;
						}
						// A view inside the item, by its id name.
						view = Walk(list.Show(n)).FirstOrDefault(v => v.IsShown && AppResources.IdName(v.Id) == args[2]);
						if (view == null)
							throw new CommandException("item " + n + " of " + args[0] + " has no view " + args[2]);
					}
					CheckEnabled(view, args[0]);
					if (verb == "longtap") {
						Touch(view, MotionEventActions.Down);
						// On Android a long click fires only after the press has been held past
						// the long-press timeout; here it runs at once, between Down and Up.
						view.PerformLongClick();
						Touch(view, MotionEventActions.Up);
					} else if (!(Touch(view, MotionEventActions.Down) | Touch(view, MotionEventActions.Up)))
						view.PerformClick();
					return null;
				}
				case "press":
				case "release": {
					var id = Args(rest, 1, 1, verb + " ID")[0];
					var view = FindView(id);
					CheckEnabled(view, id);
					Touch(view, verb == "press" ? MotionEventActions.Down : MotionEventActions.Up);
					return null;
				}
				case "text": {
					var space = rest.IndexOf(' ');
					if (space < 0)
						throw new CommandException("usage: text ID VALUE");
					var id = rest.Substring(0, space);
					if (!(FindView(id) is TextView view))
						throw new CommandException(id + " has no text");
					CheckEnabled(view, id);
					view.Text = rest.Substring(space + 1);
					return null;
				}
				case "check": {
					var id = Args(rest, 1, 1, "check ID")[0];
					if (!(FindView(id) is CompoundButton view))
						throw new CommandException(id + " cannot be checked");
					CheckEnabled(view, id);
					view.PerformClick();
					return null;
				}
				case "progress": {
					var args = Args(rest, 2, 2, "progress ID N");
					if (!(FindView(args[0]) is SeekBar view))
						throw new CommandException(args[0] + " is not a seek bar");
					CheckEnabled(view, args[0]);
					view.SetProgressInternal(Number(args[1]), true);
					return null;
				}
				case "drag": {
					var args = Args(rest, 3, 3, "drag ID FROM TO");
					var recycler = FindView(args[0]) as RecyclerView;
					if (recycler == null || recycler.TouchHelper == null)
						throw new CommandException(args[0] + " has no drag and swipe");
					return Fail(recycler.TouchHelper.Drag(recycler, ItemNumber(recycler, args[1]), ItemNumber(recycler, args[2])));
				}
				case "swipe": {
					var args = Args(rest, 2, 2, "swipe ID N");
					var view = FindView(args[0]);
					if (view is ViewPager pager) {
						pager.SetCurrentItem(Number(args[1]));
						return null;
					}
					var recycler = view as RecyclerView;
					if (recycler == null || recycler.TouchHelper == null)
						throw new CommandException(args[0] + " has no drag and swipe");
					return Fail(recycler.TouchHelper.Swipe(recycler, ItemNumber(recycler, args[1])));
				}
				case "scroll": {
					var args = Args(rest, 2, 2, "scroll ID N");
					if (!(FindView(args[0]) is IStandInList list))
						throw new CommandException(args[0] + " is not a list");
					var n = Number(args[1]);
					if (n < 0 || n >= list.ItemCount)
						throw new CommandException(args[0] + " has no item " + n);
					list.Show(n);
					return null;
				}
				case "menu":
					return Fail(ChooseMenuItem(rest));
				case "button":
					return Fail(PressButton(rest));
				case "item": {
					var n = Number(Args(rest, 1, 1, "item N")[0]);
					var record = TopActivity();
					var window = record.InputWindow;
					var list = window.Kind == WindowKind.Dialog ? window.Decor.FindViewById(Android.Resource.Id.List) as ListView : null;
					if (list == null)
						throw new CommandException("no dialog with a list is open");
					var items = (IStandInList)list;
					if (n < 0 || n >= items.ItemCount)
						throw new CommandException("the dialog has no item " + n);
					items.Tap(n, false);
					return null;
				}
				case "key": {
					Keycode code;
					switch (rest.ToLowerInvariant()) {
						case "enter": code = Keycode.Enter; break;
						case "space": code = Keycode.Space; break;
						default: throw new CommandException("usage: key Enter|Space");
					}
					var record = TopActivity();
					if (record.InputWindow != record.Window)
						throw new CommandException("a dialog or popup has the keys; `back` closes it");
					record.Activity.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, code));
					record.Activity.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, code));
					return null;
				}
				case "back":
					if (ActivityManager.Top == null)
						throw new CommandException("no activity");
					ActivityManager.Back();
					return null;
				case "pick":
					if (rest.Length == 0)
						throw new CommandException("usage: pick PATH|TARGET");
					return Fail(ActivityManager.AnswerChooser(rest));
				case "cancel":
					return Fail(ActivityManager.AnswerChooser(null));
				case "camera":
					Device.CameraImage = ExistingFile(rest, "camera IMAGE");
					return null;
				case "mic":
					Device.MicrophoneWav = ExistingFile(rest, "mic WAV");
					return null;
				default:
					throw new CommandException("unknown command " + verb + " (screen, tap, longtap, press, release, text, check, progress, drag, swipe, scroll, menu, button, item, key, back, pick, cancel, camera, mic, wait, quit)");
			}
		}

		static string Fail(string reason)
		{
			if (reason != null)
				throw new CommandException(reason);
			return null;
		}

		static string ExistingFile(string path, string usage)
		{
			if (path.Length == 0)
				throw new CommandException("usage: " + usage);
			var full = Path.GetFullPath(path);
			if (!File.Exists(full))
				throw new CommandException("no such file: " + full);
			return full;
		}

		static int ItemNumber(RecyclerView recycler, string text)
		{
			var n = Number(text);
			if (n < 0 || n >= ((IStandInList)recycler).ItemCount)
				throw new CommandException("the list has no item " + n);
			return n;
		}

		static void CheckEnabled(View view, string id)
		{
			if (!view.Enabled)
				throw new CommandException(id + " is disabled");
		}

		/// <summary>Hands a touch at the view's centre to its Touch listeners; true when they consumed it.</summary>
		static bool Touch(View view, MotionEventActions action)
		{
			if (!view.HasTouchHandler)
				return false;
			// Both the down time and the event time are 0 here, while a real touch carries the
			// device's uptime. The event also goes straight to this view instead of being
			// hit-tested down from the window.
			return view.DispatchTouch(MotionEvent.Obtain(0, 0, action, view.Width / 2f, view.Height / 2f, 0));
		}

		/// <summary>
		/// A shown view in the window that takes input (a dialog or popup on top, else the activity
		/// and its snackbar) by id name, else by its text, else (a view without id) by its class name.
		/// </summary>
		static View FindView(string name)
		{
			var record = TopActivity();
			var input = record.InputWindow;
			var roots = input != record.Window
				? new[] { input }
				: record.Overlays.Where(o => o.Kind == WindowKind.Snackbar).Reverse().Concat(new[] { record.Window }).ToArray();
			foreach (var exact in new[] { true, false }) {
				foreach (var root in roots) {
					var found = Walk(root.Decor).FirstOrDefault(v => v.IsShown && (exact
						? AppResources.IdName(v.Id) == name
						: string.Equals(AppResources.IdName(v.Id), name, StringComparison.OrdinalIgnoreCase) || (v is TextView t && t.Text == name)
							|| (v.Id == -1 && v.GetType().Name == name)));
					if (found != null)
						return found;
				}
			}
			throw new CommandException("no view " + name + (input != record.Window ? " in the " + input.Kind.ToString().ToLowerInvariant() + " on top (`back` closes it)" : " on the screen"));
		}

		static System.Collections.Generic.IEnumerable<View> Walk(View view)
		{
			yield return view;
			if (view is ViewGroup group)
				foreach (var child in group.Children.ToArray())
					foreach (var v in Walk(child))
						yield return v;
		}

		static string ChooseMenuItem(string name)
		{
			if (name.Length == 0)
				return "usage: menu ITEM";
			var record = TopActivity();
			var input = record.InputWindow;
			if (input.Owner is PopupMenu popup)
				return popup.Choose(name);
			if (input != record.Window)
				return "a dialog or popup is open; `back` closes it";
			var toolbars = Walk(record.Window.Decor).OfType<Toolbar>().Where(t => t.IsShown).ToList();
			if (toolbars.Count == 0)
				return "no menu is showing";
			string reason = null;
			foreach (var toolbar in toolbars) {
				reason = toolbar.Choose(name);
				if (reason == null)
					return null;
			}
			return reason;
		}

		static string PressButton(string text)
		{
			if (text.Length == 0)
				return "usage: button TEXT";
			var record = TopActivity();
			var input = record.InputWindow;
			var roots = input != record.Window
				? new[] { input }
				: record.Overlays.Where(o => o.Kind == WindowKind.Snackbar).Reverse().Concat(new[] { record.Window }).ToArray();
			foreach (var root in roots) {
				var button = Walk(root.Decor).OfType<Button>().FirstOrDefault(b => b.IsShown && string.Equals(b.Text, text, StringComparison.OrdinalIgnoreCase));
				if (button == null)
					continue;
				if (!button.Enabled)
					return "the button " + text + " is disabled";
				button.PerformClick();
				return null;
			}
			return "no button " + text;
		}
	}
}
