// Stands in for Android.Views.Window, the window manager and its display: the window's flags, its decor view and its size.
using System;
using Android.Graphics;

namespace Android.Views
{
	/// <summary>
	/// Window flags are only stored, never applied; SetLayout sets the decor view's layout params,
	/// where Android sets the window's attributes.
	/// </summary>
	[Flags]
	public enum WindowManagerFlags { KeepScreenOn = 0x80, Fullscreen = 0x400, TranslucentNavigation = 0x8000000 }

	public enum SurfaceOrientation { Rotation0 = 0, Rotation90 = 1, Rotation180 = 2, Rotation270 = 3 }

	public class Window : Java.Lang.Object
	{
		readonly AndroidStub.ViewRoot _root;

		internal Window(AndroidStub.ViewRoot root)
		{
			_root = root;
		}

		public WindowManagerFlags Flags { get; private set; }

		public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
		{
			Flags = (Flags & ~mask) | (flags & mask);
		}

		public void AddFlags(WindowManagerFlags flags)
		{
			Flags |= flags;
		}

		public View DecorView {
			get { return _root.Decor; }
		}

		/// <summary>Sets the window's size in pixels (or MatchParent / WrapContent).</summary>
		public void SetLayout(int width, int height)
		{
			_root.Decor.LayoutParameters = new ViewGroup.LayoutParams(width, height);
		}
	}

	public interface IWindowManager : Android.Runtime.IJavaObject
	{
		Display DefaultDisplay { get; }
	}

	public class Display : Java.Lang.Object
	{
		internal static readonly Display Default = new Display();

		public void GetSize(Point outSize)
		{
			var size = AndroidStub.ViewRoot.ScreenSize;
			outSize.X = size.Item1;
			outSize.Y = size.Item2;
		}
	}

	sealed class WindowManagerImpl : Java.Lang.Object, IWindowManager
	{
		internal static readonly WindowManagerImpl Instance = new WindowManagerImpl();

		public Display DefaultDisplay {
			get { return Display.Default; }
		}
	}
}
