/*
 * Renders stored animation frames into an encoder surface through an EGL context. Each frame id is
 * loaded into a view model and turned into a descriptor using the background and bitmap caches.
 * The compositor then draws it at the output width and height. Presentation time and buffer swaps
 * go straight to the same context.
 */
using System;
using Android.Views;
using AnimateItMobile.Core.DataLayer;
using AnimateItMobile.Droid.FrameRenderer;
using AnimateItMobile.Core.ViewModel;
using AnimateItMobile.Droid.FrameRenderer.OpenGLRendering;
using AnimateItMobile.Droid.UI.GLViewControllers;

namespace AnimateItMobile.Droid.VideoEncoding
{
	public class FrameRenderer : IDisposable
	{
		readonly DataAccessLayer _dataLayer;
		readonly Guid _projectId;
		readonly BackgroundCache _bgCache;
		readonly BitmapCache _frameCache;
		readonly EglEncoderContext _eglContext;
		readonly FrameCompositor _compositor;
		readonly bool _useRaw;
		readonly int _width, _height;
		readonly string _watermark;

		FrameViewModel _currentFrame;

		public BitmapCache GetBitmapCache()
		{
			return _frameCache;
		}

		public FrameRenderer(Surface surface, DataAccessLayer dataLayer, Guid projectId, int width, int height, string watermark)
		{
			_dataLayer = dataLayer;
			_projectId = projectId;
			_bgCache = new BackgroundCache(dataLayer, projectId);
			_frameCache = new BitmapCache(2);
			_useRaw = height > 360;
			_width = width;
			_height = height;
			_watermark = watermark;

			_eglContext = new EglEncoderContext(surface, width, height);
			_compositor = new FrameCompositor();
		}

		/// <summary>
		/// Must run on the encoding thread, as the EGL context is released here.
		/// </summary>
		public void Dispose()
		{
			_bgCache.Dispose();
			_frameCache.Dispose();
			_eglContext.Release();
		}

		public void Render(int frameId)
		{
			// The descriptor is built for this single frame and disposed as soon as compositing
			// finishes.
			using (var d = GetFrameDescriptor(frameId))
			{
				Render(d);
			}
		}

		public void Render(FrameDescriptor descriptor)
		{
			// Throws when called off the thread that owns the EGL context.
			_eglContext.ThrowIfWrongThread();

			_compositor.RenderFrame(descriptor, _width, _height, _width, _height, false);
		}

		FrameDescriptor GetFrameDescriptor(int frameId)
		{
			_currentFrame = new FrameViewModel(_dataLayer, _projectId, frameId, null);

			// The watermark is drawn only above 360 pixels high, so 720 includes it and 360 does
			// not.
			var includeWatermark = _height > 360;

			return StoredFrameBuilder.BuildStoredFrameDescriptor(_bgCache, _currentFrame, _frameCache, includeWatermark, _watermark);
		}

		public void SwapBuffers()
		{
			_eglContext.SwapBuffers();
		}

		public void SetPresentationTime(TimeSpan time)
		{
			_eglContext.SetPresentationTime(time);
		}
	}
}
