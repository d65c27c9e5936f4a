// Stands in for Android.Content.Intent: the target activity or action, type, data uri, flags and extras, and choosers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.OS;

namespace Android.Content
{
	[Flags]
	public enum ActivityFlags { GrantReadUriPermission = 0x1, ClearWhenTaskReset = 0x80000 }

	public class Intent : Java.Lang.Object, IParcelable
	{
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionGetContent = "android.intent.action.GET_CONTENT";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string ActionPickActivity = "android.intent.action.PICK_ACTIVITY";
		public const string ExtraSubject = "android.intent.extra.SUBJECT";
		public const string ExtraText = "android.intent.extra.TEXT";
		public const string ExtraStream = "android.intent.extra.STREAM";
		public const string ExtraEmail = "android.intent.extra.EMAIL";
		public const string ExtraTitle = "android.intent.extra.TITLE";
		public const string ExtraIntent = "android.intent.extra.INTENT";

		readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

		public Intent()
		{
		}

		public Intent(string action)
		{
			Action = action;
		}

		public Intent(string action, Android.Net.Uri uri)
		{
			Action = action;
			Data = uri;
		}

		public Intent(Context packageContext, System.Type type)
		{
			Component = type;
		}

		internal Intent(Intent other)
		{
			Action = other.Action;
			Type = other.Type;
			Data = other.Data;
			Flags = other.Flags;
			Component = other.Component;
			ExternalTarget = other.ExternalTarget;
			foreach (var pair in other._extras)
				_extras[pair.Key] = pair.Value;
		}

		/// <summary>The app's activity class this intent names, if any.</summary>
		internal System.Type Component { get; private set; }

		/// <summary>The other app a chooser picked (`pick TARGET`), if any.</summary>
		internal string ExternalTarget { get; set; }

		public string Action { get; private set; }

		public string Type { get; private set; }

		public Android.Net.Uri Data { get; private set; }

		public ActivityFlags Flags { get; private set; }

		public Intent SetAction(string action)
		{
			Action = action;
			return this;
		}

		public Intent SetType(string type)
		{
			Type = type;
			Data = null;
			return this;
		}

		public Intent SetData(Android.Net.Uri data)
		{
			Data = data;
			Type = null;
			return this;
		}

		public Intent AddFlags(ActivityFlags flags)
		{
			Flags |= flags;
			return this;
		}

		public static Intent CreateChooser(Intent target, string title)
		{
			var chooser = new Intent(ActionChooser);
			chooser.PutExtra(ExtraIntent, target);
			chooser.PutExtra(ExtraTitle, title);
			return chooser;
		}

		public Intent PutExtra(string name, byte[] value) { return Put(name, value); }
		public Intent PutExtra(string name, int value) { return Put(name, value); }
		public Intent PutExtra(string name, bool value) { return Put(name, value); }
		public Intent PutExtra(string name, string value) { return Put(name, value); }
		public Intent PutExtra(string name, string[] value) { return Put(name, value); }
		public Intent PutExtra(string name, IParcelable value) { return Put(name, value); }

		Intent Put(string name, object value)
		{
			_extras[name] = value;
			return this;
		}

		public byte[] GetByteArrayExtra(string name)
		{
			return _extras.TryGetValue(name, out var value) ? value as byte[] : null;
		}

		public int GetIntExtra(string name, int defaultValue)
		{
			return _extras.TryGetValue(name, out var value) && value is int i ? i : defaultValue;
		}

		public bool GetBooleanExtra(string name, bool defaultValue)
		{
			return _extras.TryGetValue(name, out var value) && value is bool b ? b : defaultValue;
		}

		public string GetStringExtra(string name)
		{
			return _extras.TryGetValue(name, out var value) ? value as string : null;
		}

		internal object GetExtra(string name)
		{
			return _extras.TryGetValue(name, out var value) ? value : null;
		}

		public override string ToString()
		{
			var parts = new List<string>();
			if (Action != null)
				parts.Add("act=" + Action);
			if (Type != null)
				parts.Add("typ=" + Type);
			if (Data != null)
				parts.Add("dat=" + Data);
			if (Component != null)
				parts.Add("cmp=" + Component.Name);
			if (ExternalTarget != null)
				parts.Add("cmp=" + ExternalTarget);
			foreach (var pair in _extras)
				parts.Add(ExtraName(pair.Key) + "=" + ExtraValue(pair.Value));
			// Every extra is listed with its value here. Android's Intent.toString only shows
			// "(has extras)".
			return "Intent { " + string.Join(" ", parts) + " }";
		}

		static string ExtraName(string key)
		{
			return key.StartsWith("android.intent.extra.") ? key.Substring(21) : key;
		}

		static string ExtraValue(object value)
		{
			switch (value) {
				case string s: return "\"" + s + "\"";
				case string[] a: return "[" + string.Join(", ", a) + "]";
				case byte[] b: return "bytes[" + b.Length + "]";
				case bool b: return b ? "true" : "false";
				case int i: return i.ToString(CultureInfo.InvariantCulture);
				default: return Convert.ToString(value, CultureInfo.InvariantCulture);
			}
		}
	}
}
