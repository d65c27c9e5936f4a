// The stand-in device's activity manager: the back stack, activity starts and finishes in Android's life-cycle order, results, choosers and intents for other apps.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace AndroidStub
{
	enum ActivityState { Initial, Created, Started, Resumed, Paused, Stopped, Destroyed }

	/// <summary>What a chooser waits for: a file (`pick PATH`) or another app (`pick TARGET`).</summary>
	sealed class Chooser
	{
		internal string Title;
		internal Intent Target;
		internal bool WantsFile;
		internal bool ReturnsChoice;
	}

	sealed class ActivityRecord
	{
		internal Activity Activity;
		internal Chooser Chooser;
		internal Intent Intent;
		internal ActivityRecord Caller;
		internal int RequestCode = -1;
		internal Result ResultCode = Result.Canceled;
		internal Intent ResultData;
		internal ActivityState State;
		internal bool Finishing;
		internal ViewRoot Window;
		internal FrameLayout Content;
		internal readonly List<ViewRoot> Overlays = new List<ViewRoot>();
		internal readonly List<Tuple<int, Result, Intent>> PendingResults = new List<Tuple<int, Result, Intent>>();

		internal string Name {
			get { return Activity != null ? Activity.GetType().Name : "chooser"; }
		}

		/// <summary>The window commands go to: the top dialog, popup or menu, else the activity's.</summary>
		internal ViewRoot InputWindow {
			get { return Overlays.LastOrDefault(o => o.Modal) ?? Window; }
		}

		internal void ShowOverlay(ViewRoot root)
		{
			Overlays.Add(root);
			root.Attach();
		}

		internal void RemoveOverlay(ViewRoot root)
		{
			Overlays.Remove(root);
			root.Detach();
		}
	}

	static class ActivityManager
	{
		internal static readonly List<ActivityRecord> Stack = new List<ActivityRecord>();

		internal static ActivityRecord Top {
			get { return Stack.Count == 0 ? null : Stack[Stack.Count - 1]; }
		}

		/// <summary>The activity a view or context belongs to; the top one when neither tells.</summary>
		internal static ActivityRecord RecordOf(View view, Context context)
		{
			var root = view == null ? null : view.RootView.AttachInfo;
			if (root != null && root.Record != null)
				return root.Record;
			if (context is Activity activity && activity.Record != null)
				return activity.Record;
			// A dialog built with a non-activity context goes onto the top activity here, or onto
			// a fresh record with no activity if the stack is empty. Android throws
			// BadTokenException when such a dialog is shown.
			return Top ?? new ActivityRecord();
		}

		internal static void Launch(Type activityType)
		{
			var intent = new Intent(Application.Context, activityType);
			intent.SetAction(Intent.ActionMain);
			Host.Loop.Enqueue(() => Start(null, intent, -1));
		}

		/// <summary>Starts it after the current UI work, as Android does.</summary>
		internal static void StartActivity(ActivityRecord from, Intent intent, int requestCode)
		{
			Host.Loop.Enqueue(() => Start(from, intent, requestCode));
		}

		static void Start(ActivityRecord from, Intent intent, int requestCode)
		{
			if (intent.Component != null && typeof(Activity).IsAssignableFrom(intent.Component)) {
				StartActivityRecord(from, intent, requestCode);
				return;
			}
			var chooser = ChooserFor(intent);
			if (chooser != null) {
				var prev = Top;
				if (prev != null && prev.State == ActivityState.Resumed)
					Pause(prev);
				Stack.Add(new ActivityRecord { Chooser = chooser, Intent = intent, Caller = from, RequestCode = requestCode, State = ActivityState.Resumed });
				return;
			}
			// An intent that no app activity or chooser takes never throws
			// ActivityNotFoundException here; it is only reported as sent. A requested result
			// comes back as Canceled at once, while the caller is still resumed. On Android,
			// results arrive just before onResume.
			SendToOtherApp(intent.ExternalTarget, intent);
			if (requestCode >= 0 && from != null && from.Activity != null)
				from.Activity.DispatchActivityResult(requestCode, Result.Canceled, null);
		}

		static Chooser ChooserFor(Intent intent)
		{
			var target = intent.Action == Intent.ActionChooser || intent.Action == Intent.ActionPickActivity ? intent.GetExtra(Intent.ExtraIntent) as Intent : intent;
			if (target == null || target.ExternalTarget != null)
				return null;
			var title = intent.GetStringExtra(Intent.ExtraTitle);
			if (target.Action == Intent.ActionGetContent)
				return new Chooser { Title = title ?? "Choose a file", Target = target, WantsFile = true };
			if (target.Action == Intent.ActionSend || intent.Action == Intent.ActionPickActivity)
				return new Chooser { Title = title ?? "Share", Target = target, ReturnsChoice = intent.Action == Intent.ActionPickActivity };
			return null;
		}

		/// <summary>Another app gets the intent: the device reports what was sent to whom.</summary>
		static void SendToOtherApp(string target, Intent intent)
		{
			Host.Report("sent to " + (target ?? "the device") + ": " + intent);
		}

		static void StartActivityRecord(ActivityRecord from, Intent intent, int requestCode)
		{
			var prev = Top;
			if (prev != null && prev.State == ActivityState.Resumed)
				Pause(prev);
			var record = new ActivityRecord { Intent = intent, Caller = requestCode >= 0 ? from : null, RequestCode = requestCode };
			var activity = (Activity)Activator.CreateInstance(intent.Component, true);
			record.Activity = activity;
			activity.Record = record;
			activity.Intent = intent;
			record.Window = new ViewRoot(WindowKind.Activity, record, activity, activity);
			record.Content = new FrameLayout(activity) { Id = Android.Resource.Id.Content };
			record.Window.Decor.AddView(record.Content);
			Stack.Add(record);
			activity.PerformCreate(null);
			record.State = ActivityState.Created;
			if (!record.Finishing) {
				activity.PerformStart();
				record.State = ActivityState.Started;
				Resume(record);
			}
			if (prev != null && prev.Activity != null && prev.State == ActivityState.Paused && Top != prev) {
				prev.Activity.OnWindowFocusChanged(false);
				prev.Activity.PerformStop();
				prev.State = ActivityState.Stopped;
			}
		}

		static void Pause(ActivityRecord record)
		{
			if (record.Activity != null)
				record.Activity.PerformPause();
			record.State = ActivityState.Paused;
		}

		/// <summary>Delivers waiting results, resumes, shows the window; focus follows the next layout pass.</summary>
		static void Resume(ActivityRecord record)
		{
			if (record.Activity == null) {
				record.State = ActivityState.Resumed;
				return;
			}
			if (record.State == ActivityState.Stopped) {
				record.Activity.PerformRestart();
				record.Activity.PerformStart();
				record.State = ActivityState.Started;
			}
			var results = record.PendingResults.ToArray();
			record.PendingResults.Clear();
			foreach (var result in results)
				record.Activity.DispatchActivityResult(result.Item1, result.Item2, result.Item3);
			record.Activity.PerformResume();
			record.State = ActivityState.Resumed;
			record.Window.AfterLayout = () => {
				if (record.State == ActivityState.Resumed)
					record.Activity.OnWindowFocusChanged(true);
			};
			if (record.Window.Attached)
				record.Window.ScheduleTraversal();
			else
				record.Window.Attach();
		}

		internal static void Finish(ActivityRecord record)
		{
			if (record == null || record.Finishing)
				return;
			record.Finishing = true;
			Host.Loop.Enqueue(() => CompleteFinish(record));
		}

		/// <summary>Pauses the finishing activity, resumes the one below with any result, then stops and destroys it.</summary>
		static void CompleteFinish(ActivityRecord record)
		{
			if (!Stack.Contains(record))
				return;
			var wasTop = record == Top;
			if (record.State == ActivityState.Resumed)
				Pause(record);
			Stack.Remove(record);
			if (record.Caller != null && record.RequestCode >= 0)
				record.Caller.PendingResults.Add(Tuple.Create(record.RequestCode, record.ResultCode, record.ResultData));
			if (wasTop && Top != null)
				Resume(Top);
			if (record.Activity == null)
				return;
			if (record.State == ActivityState.Paused || record.State == ActivityState.Started) {
				record.Activity.OnWindowFocusChanged(false);
				record.Activity.PerformStop();
				record.State = ActivityState.Stopped;
			}
			foreach (var overlay in record.Overlays.ToArray()) {
				Host.Log('E', "WindowManager", record.Activity.GetType().Name + " has leaked a window that was originally added here");
				record.RemoveOverlay(overlay);
			}
			record.Window.Detach();
			record.Activity.PerformDestroy();
			record.State = ActivityState.Destroyed;
		}

		/// <summary>Answers the chooser on top (`pick ...`, or `cancel` with a null choice); null or why not.</summary>
		internal static string AnswerChooser(string choice)
		{
			var record = Top;
			if (record == null || record.Chooser == null)
				return "no chooser is open";
			var chooser = record.Chooser;
			if (choice != null) {
				if (chooser.WantsFile) {
					var path = System.IO.Path.GetFullPath(choice);
					if (!System.IO.File.Exists(path))
						return "no such file: " + path;
					record.ResultCode = Result.Ok;
					record.ResultData = new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(path)));
				} else {
					var chosen = new Intent(chooser.Target) { ExternalTarget = choice };
					if (chooser.ReturnsChoice) {
						record.ResultCode = Result.Ok;
						record.ResultData = chosen;
					} else
						SendToOtherApp(choice, chosen);
				}
			}
			record.Finishing = true;
			CompleteFinish(record);
			return null;
		}

		/// <summary>Back: closes the top dialog or popup, cancels a chooser, else goes to the activity as the Back key.</summary>
		internal static void Back()
		{
			var record = Top;
			if (record == null)
				return;
			var overlay = record.Overlays.LastOrDefault(o => o.Modal);
			if (overlay != null) {
				switch (overlay.Owner) {
					case Dialog dialog: dialog.Cancel(); break;
					case PopupWindow popup: popup.Dismiss(); break;
					case PopupMenu menu: menu.Dismiss(); break;
				}
				return;
			}
			if (record.Chooser != null) {
				AnswerChooser(null);
				return;
			}
			record.Activity.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.Back));
			record.Activity.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, Keycode.Back));
		}
	}
}
