// The stand-in's resource table: the app's aapt-made Resource class read by reflection, its layout, menu and values XML read from the build output's Resources folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace AndroidStub
{
	static class AppResources
	{
		internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

		static Assembly _app;
		static string _folder;
		static readonly Dictionary<int, Tuple<string, string>> _byId = new Dictionary<int, Tuple<string, string>>();
		static readonly Dictionary<string, int> _byName = new Dictionary<string, int>(StringComparer.Ordinal);
		static Dictionary<string, string> _values;

		/// <summary>The app's assembly, whose Resource class names the ids.</summary>
		internal static Assembly App {
			get { return _app; }
		}

		internal static void Load(Assembly app)
		{
			_app = app;
			_byId.Clear();
			_byName.Clear();
			_values = null;
			var resource = app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && !t.IsNested && t.GetNestedType("Id") != null);
			if (resource != null) {
				foreach (var nested in resource.GetNestedTypes()) {
					var kind = nested.Name;
					foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int))) {
						var id = (int)field.GetValue(null);
						if (!_byId.ContainsKey(id))
							_byId[id] = Tuple.Create(kind, field.Name);
						_byName[kind + "/" + field.Name] = id;
					}
				}
			}
			var candidates = new[] {
				Path.Combine(Path.GetDirectoryName(app.Location) ?? "", "Resources"),
				Path.Combine(AppContext.BaseDirectory, "Resources"),
			};
			_folder = candidates.FirstOrDefault(Directory.Exists) ?? candidates[0];
		}

		/// <summary>The resource's name ("HomeScreenView"), or its number when the app has none by that id.</summary>
		internal static string NameOf(int id)
		{
			if (_byId.TryGetValue(id, out var entry))
				return entry.Item2;
			var framework = Android.Resource.NameOf(id);
			return framework != null ? "android:" + framework : id.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>An id's name for the console; "-" for a view without id.</summary>
		internal static string IdName(int id)
		{
			return id == -1 ? "-" : NameOf(id);
		}

		/// <summary>The value of Resource.KIND.NAME ("Id", "Layout", "Drawable", ...), or null.</summary>
		internal static int? IdOf(string kind, string name)
		{
			if (_byName.TryGetValue(kind + "/" + name, out var id))
				return id;
			return null;
		}

		/// <summary>Resolves "@+id/x", "@id/x", "@android:id/text1" and "@drawable/x" style references to an id.</summary>
		internal static int? Reference(string value)
		{
			if (value == null || !value.StartsWith("@"))
				return null;
			var body = value.TrimStart('@', '+');
			var slash = body.IndexOf('/');
			if (slash < 0)
				return null;
			var type = body.Substring(0, slash);
			var name = body.Substring(slash + 1);
			if (type.StartsWith("android:"))
				return Android.Resource.IdOf(type.Substring(8), name);
			var kind = type == "dimen" ? "Dimension" : type == "attr" ? "Attribute" : char.ToUpperInvariant(type[0]) + type.Substring(1);
			return IdOf(kind, name);
		}

		internal static XDocument LoadXml(string folder, int id)
		{
			if (!_byId.TryGetValue(id, out var entry))
				throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
			var path = Path.Combine(_folder, folder, entry.Item2 + ".xml");
			if (!File.Exists(path))
				throw new Android.Content.Res.Resources.NotFoundException("File " + path + " from xml type " + folder + " resource ID #0x" + id.ToString("x"));
			return XDocument.Load(path);
		}

		/// <summary>"string/name" and "dimen/name" from Resources/values/*.xml.</summary>
		internal static string Value(string type, string name)
		{
			if (_values == null) {
				_values = new Dictionary<string, string>();
				var dir = Path.Combine(_folder, "values");
				if (Directory.Exists(dir)) {
					foreach (var file in Directory.GetFiles(dir, "*.xml")) {
						foreach (var element in XDocument.Load(file).Root.Elements()) {
							var n = (string)element.Attribute("name");
							if (n != null)
								_values[element.Name.LocalName + "/" + n] = element.Value;
						}
					}
				}
			}
			return _values.TryGetValue(type + "/" + name, out var value) ? value : null;
		}

		/// <summary>A text attribute: itself, or the string it references.</summary>
		internal static string Text(string value)
		{
			if (value == null || !value.StartsWith("@string/"))
				return value == null ? null : value.Replace("\\n", "\n").Replace("\\'", "'");
			return Text(Value("string", value.Substring(8)) ?? "");
		}

		/// <summary>A dimension ("12dp", "3px", "14sp", "@dimen/x") in pixels.</summary>
		internal static float Dimension(string value)
		{
			if (value.StartsWith("@dimen/")) {
				var v = Value("dimen", value.Substring(7));
				if (v == null)
					throw new Android.Content.Res.Resources.NotFoundException(value);
				return Dimension(v);
			}
			var density = Android.Util.DisplayMetrics.Device.Density;
			foreach (var unit in new[] { "dip", "dp", "sp", "px", "pt" }) {
				if (value.EndsWith(unit)) {
					var number = float.Parse(value.Substring(0, value.Length - unit.Length), CultureInfo.InvariantCulture);
					// Here sp scales by Density alone, while Android uses scaledDensity, which
					// includes the user's font scale. For pt this code uses 160 × density as the
					// dots per inch, where Android uses xdpi. The units in and mm, which Android
					// accepts, are not matched here and reach the plain float.Parse, which throws.
					return unit == "px" ? number : unit == "pt" ? number * 160 * density / 72 : number * density;
				}
			}
			return float.Parse(value, CultureInfo.InvariantCulture);
		}

		internal static float DimensionById(int id)
		{
			if (!_byId.TryGetValue(id, out var entry) || entry.Item1 != "Dimension")
				throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
			return Dimension("@dimen/" + entry.Item2);
		}
	}

	/// <summary>The attributes of one layout or menu element (the IAttributeSet views are built from).</summary>
	sealed class XmlAttributes : Java.Lang.Object, Android.Util.IAttributeSet
	{
		readonly XElement _element;

		internal XmlAttributes(XElement element)
		{
			_element = element;
		}

		internal XElement Element {
			get { return _element; }
		}

		/// <summary>An attribute by its local name, in the android namespace first, then in any.</summary>
		internal string Get(string name)
		{
			var attribute = _element.Attribute(AppResources.AndroidNs + name)
				?? _element.Attributes().FirstOrDefault(x => x.Name.LocalName == name);
			return attribute == null ? null : attribute.Value;
		}

		internal string GetText(string name)
		{
			return AppResources.Text(Get(name));
		}

		internal int GetId(string name, int fallback)
		{
			var value = Get(name);
			return AppResources.Reference(value) ?? fallback;
		}

		internal bool GetBool(string name, bool fallback)
		{
			var value = Get(name);
			return value == null ? fallback : value == "true";
		}

		internal int GetInt(string name, int fallback)
		{
			var value = Get(name);
			return value == null ? fallback : int.Parse(value, CultureInfo.InvariantCulture);
		}

		internal int GetDimension(string name, int fallback)
		{
			var value = Get(name);
			return value == null ? fallback : (int)AppResources.Dimension(value);
		}

		internal int GetLayoutSize(string name)
		{
			switch (Get(name)) {
				case null:
				case "wrap_content":
					// A missing size gives WrapContent here, whereas Android's layout inflation
					// throws when layout_width or layout_height is absent.
					return Android.Views.ViewGroup.LayoutParams.WrapContent;
				case "match_parent":
				case "fill_parent":
					return Android.Views.ViewGroup.LayoutParams.MatchParent;
				default:
					return GetDimension(name, 0);
			}
		}
	}
}
