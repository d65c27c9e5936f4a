// Stand-in for Android.Opengl's EGL14 and EGLExt with their handle classes: offscreen contexts and window surfaces over an Android.Views.Surface (the video encoder's input).
using System;
using System.Collections.Generic;

namespace Android.Opengl
{
	public abstract class EGLObjectHandle : Java.Lang.Object
	{
	}

	public class EGLDisplay : EGLObjectHandle
	{
		internal EGLDisplay() { }
	}

	public class EGLConfig : EGLObjectHandle
	{
		internal readonly Dictionary<int, int> Attributes = new Dictionary<int, int>();

		internal EGLConfig() { }
	}

	public class EGLContext : EGLObjectHandle
	{
		internal readonly GlContext Gl = new GlContext();

		internal EGLContext() { }
	}

	public class EGLSurface : EGLObjectHandle
	{
		internal readonly GlImage Image = new GlImage();
		internal readonly Android.Views.Surface Window;
		internal long PresentationTimeNs;

		internal EGLSurface(Android.Views.Surface window) { Window = window; }
	}

	public class EGL14 : Java.Lang.Object
	{
		public const int EglDefaultDisplay = 0;
		public const int EglAlphaSize = 0x3021;
		public const int EglBlueSize = 0x3022;
		public const int EglGreenSize = 0x3023;
		public const int EglRedSize = 0x3024;
		public const int EglDepthSize = 0x3025;
		public const int EglStencilSize = 0x3026;
		public const int EglNone = 0x3038;
		public const int EglRenderableType = 0x3040;
		public const int EglOpenglEs2Bit = 0x0004;

		static readonly EGLDisplay DefaultDisplay = new EGLDisplay();

		public static EGLDisplay EglNoDisplay { get; } = new EGLDisplay();
		public static EGLContext EglNoContext { get; } = new EGLContext();
		public static EGLSurface EglNoSurface { get; } = new EGLSurface(null);

		public static EGLDisplay EglGetDisplay(int displayId)
		{
			return displayId == EglDefaultDisplay ? DefaultDisplay : EglNoDisplay;
		}

		public static bool EglInitialize(EGLDisplay dpy, int[] major, int majorOffset, int[] minor, int minorOffset)
		{
			if (dpy != DefaultDisplay)
				return false;
			major[majorOffset] = 1;
			minor[minorOffset] = 4;
			return true;
		}

		/// <summary>Every request is met by one config holding the attributes asked for.</summary>
		public static bool EglChooseConfig(EGLDisplay dpy, int[] attrib_list, int attrib_listOffset, EGLConfig[] configs, int configsOffset, int config_size, int[] num_config, int num_configOffset)
		{
			if (dpy != DefaultDisplay)
				return false;
			var config = new EGLConfig();
			for (int i = attrib_listOffset; i + 1 < attrib_list.Length && attrib_list[i] != EglNone; i += 2)
				config.Attributes[attrib_list[i]] = attrib_list[i + 1];
			int count = 0;
			if (configs != null && config_size > 0) {
				configs[configsOffset] = config;
				count = 1;
			}
			num_config[num_configOffset] = count;
			return true;
		}

		public static bool EglGetConfigAttrib(EGLDisplay dpy, EGLConfig config, int attribute, int[] value, int offset)
		{
			int v;
			// Only attributes named in the request are known here, and any other gives false,
			// whereas EGL answers every attribute of a real config.
			if (config == null || !config.Attributes.TryGetValue(attribute, out v))
				return false;
			value[offset] = v;
			return true;
		}

		public static EGLContext EglCreateContext(EGLDisplay dpy, EGLConfig config, EGLContext share_context, int[] attrib_list, int offset)
		{
			// share_context and attrib_list are not read here, so no sharing or client version is
			// set, unlike Android's EGL, which honours both.
			return dpy == DefaultDisplay && config != null ? new EGLContext() : EglNoContext;
		}

		/// <summary>A window surface over an Android.Views.Surface; each swap hands the frame to the Surface.</summary>
		public static EGLSurface EglCreateWindowSurface(EGLDisplay dpy, EGLConfig config, Java.Lang.Object win, int[] attrib_list, int offset)
		{
			var surface = win as Android.Views.Surface;
			// Only a Surface is accepted here; Android's EGL14 also accepts a SurfaceView,
			// SurfaceHolder or SurfaceTexture.
			if (dpy != DefaultDisplay || config == null || surface == null)
				throw new ArgumentException("invalid window surface");
			return new EGLSurface(surface);
		}

		public static bool EglMakeCurrent(EGLDisplay dpy, EGLSurface draw, EGLSurface read, EGLContext ctx)
		{
			if (ctx == null || ctx == EglNoContext) {
				GlContext.Current = null;
				return true;
			}
			if (dpy != DefaultDisplay || draw == null)
				return false;
			ctx.Gl.DrawSurface = draw == EglNoSurface ? new GlImage() : draw.Image;
			GlContext.Current = ctx.Gl;
			return true;
		}

		/// <summary>Nothing is held for a surface or a context but the handle, which its holder drops.</summary>
		public static bool EglDestroySurface(EGLDisplay dpy, EGLSurface surface)
		{
			return dpy == DefaultDisplay && surface != null;
		}

		public static bool EglDestroyContext(EGLDisplay dpy, EGLContext ctx)
		{
			return dpy == DefaultDisplay && ctx != null;
		}

		public static bool EglReleaseThread()
		{
			GlContext.Current = null;
			return true;
		}

		/// <summary>Publishes the frame: the Surface learns which bitmaps it shows and is told the frame's presentation time.</summary>
		public static bool EglSwapBuffers(EGLDisplay dpy, EGLSurface surface)
		{
			if (dpy != DefaultDisplay || surface == null || surface.Window == null)
				return false;
			surface.Window.LastFrameSources = surface.Image.Sources.ToArray();
			var queued = surface.Window.FrameQueued;
			if (queued != null)
				queued(surface.PresentationTimeNs);
			return true;
		}
	}

	public class EGLExt : Java.Lang.Object
	{
		public static bool EglPresentationTimeANDROID(EGLDisplay dpy, EGLSurface surface, long time)
		{
			if (surface == null || surface.Window == null)
				return false;
			surface.PresentationTimeNs = time;
			return true;
		}
	}
}
