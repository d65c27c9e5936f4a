// Stands in for Android.OS: Bundle, IParcelable, Build (the stand-in device's model and API level) and Environment (external storage).
using System;

namespace Android.OS
{
	public interface IParcelable : Android.Runtime.IJavaObject
	{
	}

	public sealed class Bundle : Java.Lang.Object
	{
	}

	public enum BuildVersionCodes { Kitkat = 19, Lollipop = 21, M = 23 }

	public static class Build
	{
		public static string Model {
			get { return "AndroidStub"; }
		}

		public static class VERSION
		{
			public static BuildVersionCodes SdkInt {
				get { return BuildVersionCodes.M; }
			}
		}
	}

	public static class Environment
	{
		public static string DirectoryMovies {
			get { return "Movies"; }
		}

		public static Java.IO.File ExternalStorageDirectory {
			get { return new Java.IO.File(AndroidStub.Device.ExternalFolder); }
		}

		/// <summary>The shared folder of that kind (Movies, ...) on external storage.</summary>
		public static Java.IO.File GetExternalStoragePublicDirectory(string type)
		{
			return new Java.IO.File(System.IO.Path.Combine(AndroidStub.Device.ExternalFolder, type));
		}
	}
}
