// The console's `screen`: the current activity, what shows on top of it, and every visible view with its id, class and state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;

namespace AndroidStub
{
	/// <summary>
	/// Builds the console's screen text: the top activity (state shown unless resumed), a pending
	/// chooser's prompt, or a closed-task note, then live toasts. Views print depth-first, two
	/// spaces per level, skipping non-Visible ones and their subtrees; list children get a
	/// [position] prefix, the list its item count and shown range.
	/// </summary>
	static class ScreenPrinter
	{
		/// <summary>How many items of a list show at once.</summary>
		internal const int VisibleItems = 12;

		internal static string Quote(string text)
		{
			return "\"" + (text ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";
		}

		internal static string Print()
		{
			var text = new StringBuilder();
			var record = ActivityManager.Top;
			if (record == null) {
				text.Append("no activity: the app's task is closed\n");
			} else if (record.Chooser != null) {
				var chooser = record.Chooser;
				var type = chooser.Target.Type ?? chooser.Target.Action;
				text.Append("chooser " + Quote(chooser.Title) + " for " + type + ": answer with `" + (chooser.WantsFile ? "pick PATH" : "pick TARGET") + "` or `cancel`\n");
			} else {
				text.Append("activity " + record.Name + (record.State == ActivityState.Resumed ? "" : " (" + record.State.ToString().ToLowerInvariant() + ")") + "\n");
				foreach (var child in record.Content.Children)
					PrintView(text, child, 1, null);
				foreach (var overlay in record.Overlays)
					PrintOverlay(text, overlay);
			}
			foreach (var toast in Host.Toasts)
				text.Append("toast " + Quote(toast) + "\n");
			return text.ToString();
		}

		static void PrintOverlay(StringBuilder text, ViewRoot overlay)
		{
			switch (overlay.Owner) {
				case PopupMenu menu:
					text.Append(menu.Describe() + "\n");
					return;
				case Dialog dialog:
					text.Append("dialog\n");
					break;
				case PopupWindow popup:
					text.Append("popup " + popup.GetType().Name + "\n");
					break;
				default:
					text.Append(overlay.Kind.ToString().ToLowerInvariant() + "\n");
					break;
			}
			foreach (var child in overlay.Decor.Children)
				PrintView(text, child, 1, null);
		}

		static void PrintView(StringBuilder text, View view, int depth, string prefix)
		{
			if (view.Visibility != ViewStates.Visible)
				return;
			var parts = new List<string> { AppResources.IdName(view.Id), ClassName(view.GetType()) };
			view.Describe(parts);
			var list = view as IStandInList;
			if (list != null)
				parts.Add(ListSummary(view as ViewGroup, list));
			var indent = new string(' ', depth * 2);
			text.Append(indent).Append(prefix).Append(string.Join(" ", parts)).Append('\n');
			foreach (var line in view.ScreenDetails())
				text.Append(indent).Append("  ").Append(line).Append('\n');
			if (!(view is ViewGroup group))
				return;
			foreach (var child in group.Children) {
				if (view is ViewPager pager && !pager.IsPageShown(child))
					continue;
				string childPrefix = null;
				if (list != null) {
					var position = list.PositionOf(child);
					childPrefix = position >= 0 ? "[" + position + "] " : null;
				}
				PrintView(text, child, depth + 1, childPrefix);
			}
		}

		static string ListSummary(ViewGroup group, IStandInList list)
		{
			var positions = group.Children.Select(list.PositionOf).Where(p => p >= 0).ToList();
			if (positions.Count == 0)
				return "items=" + list.ItemCount;
			return "items=" + list.ItemCount + " showing " + positions.Min() + "-" + positions.Max();
		}

		static string ClassName(Type type)
		{
			var name = type.Name;
			var tick = name.IndexOf('`');
			return tick < 0 ? name : name.Substring(0, tick);
		}
	}
}
