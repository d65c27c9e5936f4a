// Stands in for Android.Content.Context and ContextWrapper: the app's resources, package, folders, content resolver, services, preferences and activity starts.
using System;
using System.Collections.Generic;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Runtime;

namespace Android.Content
{
	public abstract partial class Context
	{
		public const string LayoutInflaterService = "layout_inflater";
		public const string WindowService = "window";

		static readonly List<BroadcastReceiver> _receivers = new List<BroadcastReceiver>();

		protected Context()
		{
		}

		protected Context(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public virtual Resources Resources {
			get { return Resources.Device; }
		}

		public virtual PackageManager PackageManager {
			get { return PackageManager.Device; }
		}

		public virtual string PackageName {
			get { return AndroidStub.AppPackage.Name; }
		}

		public virtual ApplicationInfo ApplicationInfo {
			get { return new ApplicationInfo(); }
		}

		public virtual Context ApplicationContext {
			get { return Android.App.Application.Context; }
		}

		public virtual Java.IO.File FilesDir {
			get { return new Java.IO.File(AndroidStub.Device.FilesFolder); }
		}

		public virtual Java.IO.File CacheDir {
			get { return new Java.IO.File(AndroidStub.Device.CacheFolder); }
		}

		public virtual ContentResolver ContentResolver {
			get { return ContentResolver.Device; }
		}

		public virtual AssetManager Assets {
			get { return AssetManager.Device; }
		}

		public virtual Java.Lang.Object GetSystemService(string name)
		{
			switch (name) {
				case LayoutInflaterService:
					return Android.Views.LayoutInflater.From(this);
				case WindowService:
					return Android.Views.WindowManagerImpl.Instance;
				default:
					// Only the layout inflater and window services are known here; every other
					// name gives null, unlike Android, which returns its manager for each system
					// service it defines.
					return null;
			}
		}

		public Drawable GetDrawable(int id)
		{
			return AndroidStub.ResourceDrawables.Get(id);
		}

		public virtual void StartActivity(Intent intent)
		{
			AndroidStub.ActivityManager.StartActivity(null, intent, -1);
		}

		public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
		{
			lock (_receivers)
				_receivers.Add(receiver);
			// The filter is neither stored nor used, and the call always returns null. Android
			// matches broadcasts against the filter and returns any sticky intent that matches.
			return null;
		}

		public virtual void UnregisterReceiver(BroadcastReceiver receiver)
		{
			lock (_receivers) {
				if (!_receivers.Remove(receiver))
					throw new ArgumentException("Receiver not registered: " + receiver);
			}
		}
	}

	public class ContextWrapper : Context
	{
		public ContextWrapper()
		{
		}

		protected ContextWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	public class IntentFilter : Java.Lang.Object
	{
		public IntentFilter(string action)
		{
			Action = action;
		}

		internal string Action { get; private set; }
	}

	public class ActivityNotFoundException : Exception
	{
		public ActivityNotFoundException(string message) : base(message)
		{
		}
	}
}

namespace Android.Content.PM
{
	public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

	[Flags]
	public enum PackageInfoFlags { None = 0 }

	public class PackageManager : Java.Lang.Object
	{
		internal static readonly PackageManager Device = new PackageManager();

		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
		{
			// Only the running app's own package is known, and the flags are ignored. Android
			// finds any installed package.
			if (packageName != AndroidStub.AppPackage.Name)
				throw new NameNotFoundException(packageName);
			return new PackageInfo();
		}

		public class NameNotFoundException : Exception
		{
			public NameNotFoundException(string name) : base(name)
			{
			}
		}
	}

	public class PackageInfo : Java.Lang.Object
	{
		public string PackageName {
			get { return AndroidStub.AppPackage.Name; }
		}

		public string VersionName {
			get { return AndroidStub.AppPackage.VersionName; }
		}

		public int VersionCode {
			get { return AndroidStub.AppPackage.VersionCode; }
		}

		public override string ToString()
		{
			return "PackageInfo{" + GetHashCode().ToString("x") + " " + PackageName + "}";
		}
	}

	public class ApplicationInfo : Java.Lang.Object
	{
		public string PackageName {
			get { return AndroidStub.AppPackage.Name; }
		}

		public string LoadLabel(PackageManager pm)
		{
			return AndroidStub.AppPackage.Label;
		}
	}
}
