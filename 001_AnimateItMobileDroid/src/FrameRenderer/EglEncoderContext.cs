using System;
using System.Threading;
using Android.Opengl;
using Android.Util;
using Android.Views;

namespace AnimateItMobile.Droid.FrameRenderer
{
	/// <summary>
	/// Core EGL state (display, context, config).
	/// <p>
	/// The EGLContext must only be attached to one thread at a time.  This class is not thread-safe.
	/// </summary>
	public class EglEncoderContext
	{
        private static string TAG = "EglContextAndroid";
        /// <summary>
        /// While false, LogConfigs never runs.
        /// </summary>
        private static Boolean ListConfigs = false;
        private const int EGL_CONTEXT_CLIENT_VERSION = 0x3098;

        private const int EGL_RECORDABLE_ANDROID = 0x3142; // missing in Android.Opengl.EGL

        private int mWidth;
        private int mHeight;

        private EGLDisplay mEGLDisplay = null;
        private EGLConfig mEGLConfig = null;
        private EGLContext mEGLContext = null;
        private EGLSurface mEGLSurface = null;

        private int mThreadOwner;


        /// <summary>
        /// Creates a EglEncoderContext capable of
        /// encoding video at the specified size.
        /// </summary>
        public EglEncoderContext(Android.Views.Surface surface, int width, int height)
		{
			Init(surface, width, height);
		}

        /// <summary>
        /// Initializes EGL, configuring it for the encoder.
        /// </summary>
		private void Init(Java.Lang.Object nativeWindow, int width, int height) 
		{
			mWidth = width;
			mHeight = height;

            // The steps depend on each other in order: display, config, context, surface, then
            // make current.
            mEGLDisplay = EGL14.EglGetDisplay(EGL14.EglDefaultDisplay);
			if(mEGLDisplay == EGL14.EglNoDisplay) {
				throw new Exception("Failed to get default display.");
			}

			// EglInitialize writes the major version into slot 0 and the minor version into slot
			// 1.
			int[] version = new int[2];
			if (!EGL14.EglInitialize(mEGLDisplay, version, 0, version, 1))
			{
				throw new Exception("Failed to initialize EGL display.");
			}

			// Configure EGL
			mEGLConfig = ChooseConfig();
			if (mEGLConfig == null) 
			{
				throw new Exception("EGL config is null");
			}

			// Configure context for OpenGL ES 2.0
			int[] contextAttribs = { EGL_CONTEXT_CLIENT_VERSION, 2, EGL14.EglNone };
			mEGLContext = EGL14.EglCreateContext(mEGLDisplay, mEGLConfig, EGL14.EglNoContext, contextAttribs, 0);

			// Create window surface.
			int[] surfaceAttribs = { EGL14.EglNone };
			mEGLSurface = EGL14.EglCreateWindowSurface(mEGLDisplay, mEGLConfig, nativeWindow, surfaceAttribs, 0);
			if (mEGLSurface == null || mEGLSurface == EGL14.EglNoSurface) 
			{
				throw new Exception("Failed to create EGL window surface.");
			}

			// The thread that constructs the object becomes the owner that ThrowIfWrongThread
			// checks against.
			MakeCurrent();

			mThreadOwner = Thread.CurrentThread.ManagedThreadId;
		}

        /// <summary>
        /// Makes our EGL context and surface current.
        /// </summary>
        public void MakeCurrent()
		{
			if (!EGL14.EglMakeCurrent(mEGLDisplay, mEGLSurface, mEGLSurface, mEGLContext)) 
			{ 
				throw new Exception("EglMakeCurrent failed");
			}
		}

        /// <summary>
        /// Detaches the context from this thread, then destroys the surface and the context.
        /// </summary>
        public void Release()
        {
            EGL14.EglMakeCurrent(mEGLDisplay, EGL14.EglNoSurface, EGL14.EglNoSurface, EGL14.EglNoContext);
            EGL14.EglDestroySurface(mEGLDisplay, mEGLSurface);
            EGL14.EglDestroyContext(mEGLDisplay, mEGLContext);
            EGL14.EglReleaseThread();
        }

        /// <summary>
        /// Calls eglSwapBuffers.  Use this to "publish" the current frame.
        /// </summary>
        public void SwapBuffers()
		{
            // On a recordable surface this submits the frame to the encoder. Call
            // SetPresentationTime first for that frame.
            EGL14.EglSwapBuffers(mEGLDisplay, mEGLSurface);
		}

        /// <summary>
        /// Sends the presentation time stamp to EGL.
        /// </summary>
        /// <param name="time">The time stamp.</param>
        public void SetPresentationTime(TimeSpan time)
        {
            int nanosecondsPerMillisecond = 1000000;

            // Converts 100 ns ticks to nanoseconds, which works out to ticks * 100. For example, 1
            // s is 10,000,000 ticks, giving 1,000,000,000 ns.
            long timestamp = time.Ticks * nanosecondsPerMillisecond / TimeSpan.TicksPerMillisecond;

            EGLExt.EglPresentationTimeANDROID(mEGLDisplay, mEGLSurface, timestamp);
		}

		public void ThrowIfWrongThread() {
			if (Thread.CurrentThread.ManagedThreadId != mThreadOwner) {
				throw new ApplicationException(
					"This thread does not own the OpenGL context.");
			}
		}

        /// <summary>
        /// Finds a suitable EGLConfig.
        /// </summary>
        private EGLConfig ChooseConfig()
        {
            // No depth or stencil buffer is requested, so drawing must not rely on them. Colour is
            // RGBA 8888.
            int[] attribList = {
                EGL14.EglRenderableType, EGL14.EglOpenglEs2Bit,
                EGL14.EglDepthSize, 0,
                EGL14.EglStencilSize, 0,
                EGL14.EglRedSize, 8,
                EGL14.EglGreenSize, 8,
                EGL14.EglBlueSize, 8,
                EGL14.EglAlphaSize, 8,
                EGL_RECORDABLE_ANDROID, 1, // configure for MediaCodec surface input
                EGL14.EglNone
            };

			// Only one config is requested. If nothing matches, slot 0 stays null and Init throws.
			EGLConfig[] configs = new EGLConfig[1];
			int[] numConfigs = new int[1];

            EGL14.EglChooseConfig (mEGLDisplay, attribList, 0, configs, 0, configs.Length, numConfigs, 0);


			if (ListConfigs) 
			{
				LogConfigs(configs);
			}

			return configs[0];
        }

        /// <summary>
        /// Logs only the configs in the array, which here holds a single config.
        /// </summary>
        private void LogConfigs(EGLConfig[] configs)
        {
            Log.Info(TAG, "Config List {");

			foreach (var config in configs) 
			{
				int d = GetConfigAttrib(config, EGL14.EglDepthSize);
				int s = GetConfigAttrib(config, EGL14.EglStencilSize);
				int r = GetConfigAttrib(config, EGL14.EglRedSize);
				int g = GetConfigAttrib(config, EGL14.EglGreenSize);
				int b = GetConfigAttrib(config, EGL14.EglBlueSize);
				int a = GetConfigAttrib(config, EGL14.EglAlphaSize);

                Log.Info(TAG, "    <d,s,r,g,b,a> = <" + d + "," + s + "," + r + "," + g + "," + b + "," + a + ">");
			}
				
			Log.Info(TAG, "}");
        }

        private int GetConfigAttrib(EGLConfig config, int attribute)
        {
            int[] value = new int[1];

			if(!EGL14.EglGetConfigAttrib (mEGLDisplay, config, attribute, value,0)) {
				// A failed query reports 0, so a 0 in the log can mean either failure or a real
				// zero.
				return 0;
			}

			return value[0];
        }
    }
}
