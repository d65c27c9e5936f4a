// Stands in for Android.App.Activity and Application: the life cycle callbacks the device calls, content views, activity starts and results, keys and back.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
	public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute
	{
		public string Label { get; set; }
		public string Theme { get; set; }
		public string Icon { get; set; }
		public bool Debuggable { get; set; }
		public bool LargeHeap { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
		public string Icon { get; set; }
	}

	public class Application : ContextWrapper
	{
		public Application()
		{
		}

		protected Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		/// <summary>The running app's Application object.</summary>
		public static Context Context { get; internal set; }

		public virtual void OnCreate()
		{
		}

		public virtual void OnTerminate()
		{
		}
	}

	public class Activity : ContextThemeWrapper
	{
		Window _window;
		MenuInflater _menuInflater;

		public Activity()
		{
		}

		protected Activity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		internal AndroidStub.ActivityRecord Record { get; set; }

		public Intent Intent { get; set; }

		public Application Application {
			get { return (Application)Android.App.Application.Context; }
		}

		public Window Window {
			get { return _window ?? (_window = new Window(Record.Window)); }
		}

		public IWindowManager WindowManager {
			get { return WindowManagerImpl.Instance; }
		}

		public MenuInflater MenuInflater {
			get { return _menuInflater ?? (_menuInflater = new MenuInflater(this)); }
		}

		/// <summary>
		/// Setting this only stores the value in this stub; on Android, setting the requested
		/// orientation can turn the screen or recreate the activity.
		/// </summary>
		public ScreenOrientation RequestedOrientation { get; set; }

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnStart()
		{
		}

		protected virtual void OnRestart()
		{
		}

		protected virtual void OnResume()
		{
		}

		protected virtual void OnPause()
		{
		}

		protected virtual void OnStop()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
		}

		public virtual void OnWindowFocusChanged(bool hasFocus)
		{
		}

		// The device drives the life cycle through these.
		internal void PerformCreate(Bundle state) { OnCreate(state); }
		internal void PerformStart() { OnStart(); }
		internal void PerformRestart() { OnRestart(); }
		internal void PerformResume() { OnResume(); }
		internal void PerformPause() { OnPause(); }
		internal void PerformStop() { OnStop(); }
		internal void PerformDestroy() { OnDestroy(); }
		internal void DispatchActivityResult(int requestCode, Result resultCode, Intent data) { OnActivityResult(requestCode, resultCode, data); }

		public virtual void SetContentView(int layoutResID)
		{
			var content = Record.Content;
			content.RemoveAllViews();
			LayoutInflater.From(this).Inflate(layoutResID, content, true);
		}

		public virtual void SetContentView(View view)
		{
			var content = Record.Content;
			content.RemoveAllViews();
			content.AddView(view, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
		}

		public View FindViewById(int id)
		{
			return Record.Window.Decor.FindViewById(id);
		}

		public T FindViewById<T>(int id) where T : View
		{
			return (T)FindViewById(id);
		}

		public void RunOnUiThread(Action action)
		{
			var loop = AndroidStub.Host.Loop;
			if (loop.IsCurrent)
				action();
			else
				loop.Enqueue(action);
		}

		public override void StartActivity(Intent intent)
		{
			AndroidStub.ActivityManager.StartActivity(Record, intent, -1);
		}

		public virtual void StartActivityForResult(Intent intent, int requestCode)
		{
			AndroidStub.ActivityManager.StartActivity(Record, intent, requestCode);
		}

		public void SetResult(Result resultCode)
		{
			SetResult(resultCode, null);
		}

		public void SetResult(Result resultCode, Intent data)
		{
			Record.ResultCode = resultCode;
			Record.ResultData = data;
		}

		public virtual void Finish()
		{
			AndroidStub.ActivityManager.Finish(Record);
		}

		public virtual void OnBackPressed()
		{
			Finish();
		}

		/// <summary>Keys go to OnKeyDown and OnKeyUp; releasing Back calls OnBackPressed.</summary>
		public virtual bool DispatchKeyEvent(KeyEvent e)
		{
			// In this stub, keys go straight to OnKeyDown and OnKeyUp. Android's
			// Activity.dispatchKeyEvent first offers them to the window and its focused views, and
			// calls these methods only if no view handles the key.
			return e.Action == KeyEventActions.Down ? OnKeyDown(e.KeyCode, e) : OnKeyUp(e.KeyCode, e);
		}

		public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			return keyCode == Keycode.Back;
		}

		public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e)
		{
			if (keyCode != Keycode.Back)
				return false;
			OnBackPressed();
			return true;
		}
	}
}

namespace Android.Views
{
	public class ContextThemeWrapper : ContextWrapper
	{
		public ContextThemeWrapper()
		{
		}

		protected ContextThemeWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}
	}
}

namespace Android.Runtime
{
	/// <summary>Marks an int parameter that Xamarin turned into an enum.</summary>
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute
	{
	}
}
