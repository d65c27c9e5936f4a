// Stands in for the java.io classes the app calls: File (paths on the device's storage), BufferedReader over an InputStreamReader, IOException.
using System;
using System.IO;

namespace Java.IO
{
	public class IOException : System.IO.IOException
	{
		public IOException(string message) : base(message) { }
	}

	public class File : Java.Lang.Object
	{
		readonly string _path;

		public File(string path)
		{
			_path = path;
		}

		public string AbsolutePath {
			get { return System.IO.Path.GetFullPath(_path); }
		}

		public string Path {
			get { return _path; }
		}

		public string Name {
			get { return System.IO.Path.GetFileName(_path); }
		}

		/// <summary>A new empty file in the app's cache folder, as Android's java.io.tmpdir is.</summary>
		public static File CreateTempFile(string prefix, string suffix)
		{
			var dir = AndroidStub.Device.CacheFolder;
			for (;;) {
				var path = System.IO.Path.Combine(dir, prefix + new Random().Next() + (suffix ?? ".tmp"));
				try {
					using (new FileStream(path, FileMode.CreateNew)) { }
					return new File(path);
				} catch (System.IO.IOException) when (System.IO.File.Exists(path)) {
				}
			}
		}

		public override string ToString()
		{
			return _path;
		}
	}

	public class InputStreamReader : Java.Lang.Object
	{
		internal readonly TextReader Reader;

		public InputStreamReader(Stream stream)
		{
			Reader = new StreamReader(stream);
		}
	}

	public class BufferedReader : Java.Lang.Object
	{
		readonly TextReader _reader;

		public BufferedReader(InputStreamReader reader)
		{
			_reader = reader.Reader;
		}

		public string ReadLine()
		{
			return _reader.ReadLine();
		}

		public void Close()
		{
			_reader.Dispose();
		}
	}
}

namespace Java.Interop
{
	/// <summary>Exports a method to Java under the given name (only named by the app's usings).</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ExportAttribute : Attribute
	{
		public ExportAttribute(string name) { }
	}
}
