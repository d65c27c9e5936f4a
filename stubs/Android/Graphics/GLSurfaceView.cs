// Stand-in for Android.Opengl.GLSurfaceView: runs its renderer on a render thread of its own and remembers which bitmaps its last frame drew.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Javax.Microedition.Khronos.Opengles;

namespace Android.Opengl
{
	public enum Rendermode
	{
		WhenDirty = 0,
		Continuously = 1,
	}

	public class GLSurfaceView : SurfaceView
	{
		public interface IRenderer : IJavaObject
		{
			void OnDrawFrame(IGL10 gl);

			void OnSurfaceChanged(IGL10 gl, int width, int height);

			void OnSurfaceCreated(IGL10 gl, Javax.Microedition.Khronos.Egl.EGLConfig config);
		}

		// Frame pace when rendering continuously.
		const int ContinuousFrameMs = 33;
		// How long OnPause and detaching wait for a frame in progress to finish.
		const int WaitMs = 5000;

		readonly object _gate = new object();
		IRenderer _renderer;
		Thread _thread;
		Rendermode _renderMode = Rendermode.Continuously;
		bool _hasSurface;
		bool _needSurface;
		bool _requested;
		bool _paused;
		bool _pausedAck;
		IReadOnlyList<string> _lastFrame;

		public GLSurfaceView(Context context) : base(context) { }

		public GLSurfaceView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public override IEnumerable<string> ScreenDetails()
		{
			foreach (var line in base.ScreenDetails())
				yield return line;
			var frame = _lastFrame;
			if (frame == null)
				yield return "no frame drawn yet";
			else if (frame.Count == 0)
				yield return "last frame drew nothing";
			else
				yield return "last frame drew: " + string.Join(", ", frame);
		}

		public void SetEGLContextClientVersion(int version)
		{
			if (_renderer != null)
				throw new InvalidOperationException("setRenderer has already been called for this instance.");
		}

		/// <summary>Starts the render thread; it draws once the view is in a window.</summary>
		public void SetRenderer(IRenderer renderer)
		{
			lock (_gate) {
				if (_renderer != null)
					throw new InvalidOperationException("setRenderer has already been called for this instance.");
				_renderer = renderer;
				StartThread();
			}
		}

		public Rendermode RenderMode {
			get { lock (_gate) return _renderMode; }
			set {
				lock (_gate) {
					_renderMode = value;
					Monitor.PulseAll(_gate);
				}
			}
		}

		public void RequestRender()
		{
			lock (_gate) {
				_requested = true;
				Monitor.PulseAll(_gate);
			}
		}

		/// <summary>Stops drawing; returns once a frame in progress has finished. The GL context is lost, as by default on Android.</summary>
		public virtual void OnPause()
		{
			lock (_gate) {
				_paused = true;
				Monitor.PulseAll(_gate);
				var until = Environment.TickCount64 + WaitMs;
				while (_thread != null && Thread.CurrentThread != _thread && !_pausedAck && Environment.TickCount64 < until)
					Monitor.Wait(_gate, WaitMs);
			}
		}

		/// <summary>Draws again, starting with a new surface: OnSurfaceCreated, OnSurfaceChanged, then a frame.</summary>
		public virtual void OnResume()
		{
			lock (_gate) {
				if (_paused) {
					_paused = false;
					_pausedAck = false;
					_needSurface = true;
				}
				Monitor.PulseAll(_gate);
			}
		}

		protected override void OnAttachedToWindow()
		{
			base.OnAttachedToWindow();
			lock (_gate) {
				_hasSurface = true;
				_needSurface = true;
				if (_renderer != null && _thread == null)
					StartThread();
				Monitor.PulseAll(_gate);
			}
		}

		/// <summary>The surface goes, and the render thread ends once its frame in progress has finished.</summary>
		protected override void OnDetachedFromWindow()
		{
			Thread ending;
			lock (_gate) {
				_hasSurface = false;
				ending = _thread;
				_thread = null;
				Monitor.PulseAll(_gate);
			}
			if (ending != null && ending != Thread.CurrentThread)
				ending.Join(WaitMs);
			base.OnDetachedFromWindow();
		}

		void StartThread()
		{
			_thread = new Thread(RenderLoop) { IsBackground = true, Name = "GLThread" };
			_thread.Start();
		}

		void RenderLoop()
		{
			var gl = new StandInGl10();
			var config = new Javax.Microedition.Khronos.Egl.StandInEglConfig();
			while (true) {
				bool create = false;
				bool continuous;
				lock (_gate) {
					while (true) {
						if (_thread != Thread.CurrentThread)
							return;
						if (_paused) {
							if (!_pausedAck) {
								_pausedAck = true;
								Monitor.PulseAll(_gate);
							}
						} else if (_hasSurface && _needSurface) {
							_needSurface = false;
							create = true;
							break;
						} else if (_hasSurface && (_requested || _renderMode == Rendermode.Continuously)) {
							_requested = false;
							break;
						}
						Monitor.Wait(_gate);
					}
					continuous = _renderMode == Rendermode.Continuously;
				}

				if (create) {
					GlContext.Current = new GlContext();
					_renderer.OnSurfaceCreated(gl, config);
					_renderer.OnSurfaceChanged(gl, AndroidStub.Gfx.SurfaceWidth, AndroidStub.Gfx.SurfaceHeight);
				}
				_renderer.OnDrawFrame(gl);
				_lastFrame = GlContext.Current.DrawSurface.Sources.ToArray();
				if (continuous)
					Thread.Sleep(ContinuousFrameMs);
			}
		}
	}
}
