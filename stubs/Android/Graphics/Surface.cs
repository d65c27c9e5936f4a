// Stand-in for Android.Views' Surface, SurfaceView, ISurfaceHolder and ISurfaceHolderCallback: a surface that remembers which bitmaps its last frame showed.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
	public partial class Surface : Java.Lang.Object
	{
		/// <summary>Called by EGL14.EglSwapBuffers on a window surface made from this Surface, with the frame's presentation time in ns (EGLExt.EglPresentationTimeANDROID; 0 if none).</summary>
		internal Action<long> FrameQueued;

		/// <summary>The bitmap names the last swapped frame drew.</summary>
		internal IReadOnlyList<string> LastFrameSources = Array.Empty<string>();

		internal Surface() { }
	}

	public interface ISurfaceHolderCallback : IJavaObject
	{
		void SurfaceChanged(ISurfaceHolder holder, Format format, int width, int height);

		void SurfaceCreated(ISurfaceHolder holder);

		void SurfaceDestroyed(ISurfaceHolder holder);
	}

	public interface ISurfaceHolder : IJavaObject
	{
		Surface Surface { get; }

		void AddCallback(ISurfaceHolderCallback callback);
	}

	public class SurfaceView : View
	{
		readonly SurfaceHolder _holder = new SurfaceHolder();

		public SurfaceView(Context context) : base(context) { }

		public SurfaceView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public ISurfaceHolder Holder { get { return _holder; } }

		/// <summary>The surface comes into being once the view is in a window, and goes with it.</summary>
		protected override void OnAttachedToWindow()
		{
			base.OnAttachedToWindow();
			_holder.Create();
		}

		protected override void OnDetachedFromWindow()
		{
			_holder.Destroy();
			base.OnDetachedFromWindow();
		}

		sealed class SurfaceHolder : Java.Lang.Object, ISurfaceHolder
		{
			readonly List<ISurfaceHolderCallback> _callbacks = new List<ISurfaceHolderCallback>();
			readonly Surface _surface = new Surface();
			bool _created;

			public Surface Surface { get { return _surface; } }

			public void AddCallback(ISurfaceHolderCallback callback)
			{
				_callbacks.Add(callback);
			}

			public void Create()
			{
				if (_created)
					return;
				_created = true;
				foreach (var callback in _callbacks.ToArray()) {
					callback.SurfaceCreated(this);
					callback.SurfaceChanged(this, Format.Rgba8888, AndroidStub.Gfx.SurfaceWidth, AndroidStub.Gfx.SurfaceHeight);
				}
			}

			public void Destroy()
			{
				if (!_created)
					return;
				_created = false;
				foreach (var callback in _callbacks.ToArray())
					callback.SurfaceDestroyed(this);
			}
		}
	}
}
