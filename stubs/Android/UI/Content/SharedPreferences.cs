// Stands in for Android's shared preferences (ISharedPreferences, its editor, PreferenceManager): kept in an XML file in the device folder, so a second run remembers them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using Android.Content;

namespace Android.Content
{
	public interface ISharedPreferences : Android.Runtime.IJavaObject
	{
		bool GetBoolean(string key, bool defValue);
		int GetInt(string key, int defValue);
		long GetLong(string key, long defValue);
		string GetString(string key, string defValue);
		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
	{
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		ISharedPreferencesEditor PutInt(string key, int value);
		ISharedPreferencesEditor PutLong(string key, long value);
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor Remove(string key);
		bool Commit();
		void Apply();
	}
}

namespace Android.Preferences
{
	public static class PreferenceManager
	{
		public static ISharedPreferences GetDefaultSharedPreferences(Context context)
		{
			return AndroidStub.SharedPreferences.Open(context.PackageName + "_preferences");
		}
	}
}

namespace AndroidStub
{
	sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
	{
		static readonly Dictionary<string, SharedPreferences> _open = new Dictionary<string, SharedPreferences>();

		readonly string _file;
		readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		SharedPreferences(string file)
		{
			_file = file;
			if (!File.Exists(file))
				return;
			foreach (var e in XDocument.Load(file).Root.Elements()) {
				var name = (string)e.Attribute("name");
				var value = (string)e.Attribute("value");
				switch (e.Name.LocalName) {
					case "boolean": _values[name] = value == "true"; break;
					case "int": _values[name] = int.Parse(value, CultureInfo.InvariantCulture); break;
					case "long": _values[name] = long.Parse(value, CultureInfo.InvariantCulture); break;
					case "string": _values[name] = e.Value; break;
				}
			}
		}

		/// <summary>The one instance per name, read from its file on first use.</summary>
		internal static SharedPreferences Open(string name)
		{
			var file = Path.Combine(Device.PreferencesFolder, name + ".xml");
			lock (_open) {
				if (!_open.TryGetValue(file, out var prefs))
					_open[file] = prefs = new SharedPreferences(file);
				return prefs;
			}
		}

		/// <summary>Forgets the instances, so a new device run reads the files again.</summary>
		internal static void Reset()
		{
			lock (_open)
				_open.Clear();
		}

		T Get<T>(string key, T defValue)
		{
			lock (_values)
				return _values.TryGetValue(key, out var value) ? (T)value : defValue;
		}

		public bool GetBoolean(string key, bool defValue) { return Get(key, defValue); }
		public int GetInt(string key, int defValue) { return Get(key, defValue); }
		public long GetLong(string key, long defValue) { return Get(key, defValue); }
		public string GetString(string key, string defValue) { return Get(key, defValue); }

		public ISharedPreferencesEditor Edit()
		{
			return new Editor(this);
		}

		void Write(Dictionary<string, object> changes, HashSet<string> removals)
		{
			XElement root;
			lock (_values) {
				foreach (var key in removals)
					_values.Remove(key);
				foreach (var pair in changes)
					_values[pair.Key] = pair.Value;
				root = new XElement("map");
				foreach (var pair in _values) {
					switch (pair.Value) {
						case string s: root.Add(new XElement("string", new XAttribute("name", pair.Key), s)); break;
						case bool b: root.Add(new XElement("boolean", new XAttribute("name", pair.Key), new XAttribute("value", b ? "true" : "false"))); break;
						case int i: root.Add(new XElement("int", new XAttribute("name", pair.Key), new XAttribute("value", i))); break;
						case long l: root.Add(new XElement("long", new XAttribute("name", pair.Key), new XAttribute("value", l))); break;
					}
				}
			}
			lock (this)
				new XDocument(root).Save(_file);
		}

		sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			readonly SharedPreferences _prefs;
			readonly Dictionary<string, object> _changes = new Dictionary<string, object>();
			readonly HashSet<string> _removals = new HashSet<string>();

			internal Editor(SharedPreferences prefs)
			{
				_prefs = prefs;
			}

			ISharedPreferencesEditor Put(string key, object value)
			{
				_changes[key] = value;
				return this;
			}

			public ISharedPreferencesEditor PutBoolean(string key, bool value) { return Put(key, value); }
			public ISharedPreferencesEditor PutInt(string key, int value) { return Put(key, value); }
			public ISharedPreferencesEditor PutLong(string key, long value) { return Put(key, value); }
			public ISharedPreferencesEditor PutString(string key, string value) { return Put(key, value); }

			public ISharedPreferencesEditor Remove(string key)
			{
				_removals.Add(key);
				return this;
			}

			public bool Commit()
			{
				_prefs.Write(_changes, _removals);
				// This is always true here: a failing save throws instead. On Android, Commit
				// returns false when the write fails.
				return true;
			}

			public void Apply()
			{
				// Apply writes the file at once on the caller's thread. Android updates memory at
				// once and writes the file in the background.
				_prefs.Write(_changes, _removals);
			}
		}
	}
}
