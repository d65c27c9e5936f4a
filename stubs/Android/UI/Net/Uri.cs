// Stands in for Android.Net.Uri: parsing, file uris and their parts.
using System;
using System.Linq;

namespace Android.Net
{
	public class Uri : Java.Lang.Object, Android.OS.IParcelable
	{
		readonly string _text;

		Uri(string text)
		{
			_text = text;
		}

		public static Uri Parse(string uriString)
		{
			return new Uri(uriString);
		}

		public static Uri FromFile(Java.IO.File file)
		{
			var segments = file.AbsolutePath.Split('/').Select(System.Uri.EscapeDataString);
			return new Uri("file://" + string.Join("/", segments));
		}

		public string Scheme {
			get {
				var colon = _text.IndexOf(':');
				return colon > 0 ? _text.Substring(0, colon) : null;
			}
		}

		/// <summary>The decoded path: what follows the scheme and authority, without query or fragment.</summary>
		public string Path {
			get {
				// For an opaque uri such as mailto:x, this returns the decoded rest. Android's
				// getPath gives null for opaque uris.
				var rest = Scheme == null ? _text : _text.Substring(Scheme.Length + 1);
				if (rest.StartsWith("//")) {
					var slash = rest.IndexOf('/', 2);
					rest = slash < 0 ? "" : rest.Substring(slash);
				}
				var end = rest.IndexOfAny(new[] { '?', '#' });
				if (end >= 0)
					rest = rest.Substring(0, end);
				return System.Uri.UnescapeDataString(rest);
			}
		}

		public override string ToString()
		{
			return _text;
		}

		public override bool Equals(object obj)
		{
			return obj is Uri other && other._text == _text;
		}

		public override int GetHashCode()
		{
			return _text.GetHashCode();
		}
	}
}
