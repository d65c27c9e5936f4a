// The stand-in device's graphics side: the size of its surfaces and how camera and SurfaceTexture callbacks reach the UI thread.
using System;

namespace AndroidStub
{
	internal static class Gfx
	{
		/// <summary>Size every surface (SurfaceView, GLSurfaceView) reports: there is no layout engine.</summary>
		internal const int SurfaceWidth = 1280;
		internal const int SurfaceHeight = 720;

		/// <summary>Runs the action on the UI thread where Android would use the main looper; directly when no UI thread runs.</summary>
		internal static void PostToUi(Action action)
		{
			var ui = Device.UiContext;
			if (ui == null)
				action();
			else
				ui.Post(_ => action(), null);
		}
	}
}
