// Stands in for AuditApp's AndroidPlaystoreAudit: counts the app's starts and the time since the first, and asks once for a store rating when both limits are passed.
using System;
using Android.App;
using Android.Content;
using Android.Preferences;

namespace AuditApp.Android
{
	public sealed class AndroidPlaystoreAudit
	{
		const string KeyUses = "AuditApp.Uses";
		const string KeyFirstStart = "AuditApp.FirstStartTicks";
		const string KeyAsked = "AuditApp.Asked";

		public static AndroidPlaystoreAudit Instance { get; } = new AndroidPlaystoreAudit();

		AndroidPlaystoreAudit()
		{
		}

		/// <summary>
		/// Starts that must come before the prompt.
		/// </summary>
		public int UsesUntilPrompt { get; set; }

		/// <summary>
		/// Time after the first start that must pass before the prompt.
		/// </summary>
		public TimeSpan TimeUntilPrompt { get; set; }

		/// <summary>
		/// Counts a start. Once UsesUntilPrompt starts have come before this one and
		/// TimeUntilPrompt has passed since the first, asks for a rating; it never asks again.
		/// The counts live in the app's preferences.
		/// </summary>
		public void Run(Activity activity)
		{
			var prefs = PreferenceManager.GetDefaultSharedPreferences(activity);
			if (prefs.GetBoolean(KeyAsked, false))
				return;

			var now = DateTime.UtcNow.Ticks;
			var firstStart = prefs.GetLong(KeyFirstStart, 0);
			if (firstStart == 0)
				firstStart = now;
			var earlierUses = prefs.GetInt(KeyUses, 0);

			var ask = earlierUses >= UsesUntilPrompt && TimeSpan.FromTicks(now - firstStart) >= TimeUntilPrompt;

			var editor = prefs.Edit();
			editor.PutLong(KeyFirstStart, firstStart);
			editor.PutInt(KeyUses, earlierUses + 1);
			editor.PutBoolean(KeyAsked, ask);
			editor.Commit();

			if (ask)
				AskForRating(activity);
		}

		static void AskForRating(Activity activity)
		{
			new AlertDialog.Builder(activity)
				.SetTitle("Rate this app")
				.SetMessage("If you enjoy using this app, please take a moment to rate it. Thanks for your support!")
				.SetPositiveButton("Rate it", (s, e) => OpenStorePage(activity))
				.SetNegativeButton("No, thanks", (s, e) => { })
				.Show();
		}

		static void OpenStorePage(Activity activity)
		{
			var intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse("market://details?id=" + activity.PackageName));
			try
			{
				activity.StartActivity(intent);
			}
			catch (ActivityNotFoundException)
			{
				// No store app on the device: nothing to open.
			}
		}
	}
}
