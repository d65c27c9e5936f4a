// Stands in for Android.Content.ContentResolver: opens file and media-store uris and answers the display name query.
using System;
using System.IO;
using System.Linq;
using Android.Database;

namespace Android.Content
{
	public class ContentResolver : Java.Lang.Object
	{
		internal static readonly ContentResolver Device = new ContentResolver();

		public Stream OpenInputStream(Android.Net.Uri uri)
		{
			var path = PathOf(uri);
			if (path == null || !File.Exists(path))
				throw new Java.IO.FileNotFoundException("No content provider: " + uri);
			return File.OpenRead(path);
		}

		/// <summary>Answers the query for one item: its display name column holds the file's name.</summary>
		public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
		{
			var path = PathOf(uri);
			if (path == null || !File.Exists(path))
				return null;
			var row = projection.Select(c => c == Android.Provider.MediaStore.Audio.AudioColumns.DisplayName ? Path.GetFileName(path) : null).ToArray();
			return new AndroidStub.ListCursor(projection, new[] { row });
		}

		/// <summary>The file behind a file uri or a media store uri.</summary>
		static string PathOf(Android.Net.Uri uri)
		{
			if (uri.Scheme == "file")
				return uri.Path;
			if (uri.Scheme == "content" && File.Exists(AndroidStub.Device.MediaStoreList)) {
				var text = uri.ToString();
				foreach (var line in File.ReadAllLines(AndroidStub.Device.MediaStoreList)) {
					var fields = line.Split('\t');
					if (fields.Length >= 2 && fields[0] == text)
						return fields[1];
				}
			}
			return null;
		}
	}
}

namespace Java.IO
{
	public class FileNotFoundException : IOException
	{
		public FileNotFoundException(string message) : base(message) { }
	}
}

namespace Android.Database
{
	public interface ICursor : Android.Runtime.IJavaObject
	{
		int Count { get; }
		int GetColumnIndexOrThrow(string columnName);
		bool MoveToFirst();
		string GetString(int columnIndex);
		void Close();
	}
}

namespace AndroidStub
{
	using Android.Database;

	/// <summary>A cursor over rows held in memory.</summary>
	sealed class ListCursor : Java.Lang.Object, ICursor
	{
		readonly string[] _columns;
		readonly string[][] _rows;
		int _position = -1;

		internal ListCursor(string[] columns, string[][] rows)
		{
			_columns = columns;
			_rows = rows;
		}

		public int Count {
			get { return _rows.Length; }
		}

		public int GetColumnIndexOrThrow(string columnName)
		{
			var index = Array.IndexOf(_columns, columnName);
			if (index < 0)
				throw new ArgumentException("column '" + columnName + "' does not exist");
			return index;
		}

		public bool MoveToFirst()
		{
			_position = 0;
			return _rows.Length > 0;
		}

		public string GetString(int columnIndex)
		{
			return _rows[_position][columnIndex];
		}

		/// <summary>The rows are only memory, so there is nothing to free.</summary>
		public void Close()
		{
		}
	}
}
