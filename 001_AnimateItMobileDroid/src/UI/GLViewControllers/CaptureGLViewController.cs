/*
 * Drives the live capture preview on a GLSurfaceView that draws only on request. Each draw
 * composites either the camera stream or, during playback, a stored frame. The camera writes into
 * a SurfaceTexture bound to an external OES texture made in OnSurfaceCreated. Each new camera
 * frame requests a render, and OnDrawFrame latches that frame with UpdateTexImage, builds a
 * descriptor and hands it to a FrameCompositor. The onion-skin frame from the view model is fed to
 * a LiveFrameBuilder, and SetIsActive decides whether the camera controller gets the surface at
 * all. Disposal and drawing touch the SurfaceTexture from different threads, so both lock on this
 * instance.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Opengl;
using Javax.Microedition.Khronos.Egl;
using Javax.Microedition.Khronos.Opengles;
using EGLConfig = Javax.Microedition.Khronos.Egl.EGLConfig;
using AnimateItMobile.Core.ViewModel.CaptureScreen;
using AnimateItMobile.Core.ViewModel;
using AnimateItMobile.Droid.FrameRenderer.OpenGLRendering;
using AnimateItMobile.Droid.FrameRenderer;
using AnimateItMobile.Droid.CameraApi;
using AndroidStream = System.IO.Stream;
using AndroidBitmap = Android.Graphics.Bitmap;
using AndroidSize = global::Android.Util.Size;
using AnimateItMobile.Core.DataLayer;
using System.Reactive.Linq;
using Android.Views;
using AnimateItMobile.Core.Util;
using AnimateItMobile.Droid.ReactiveUIExtras;

namespace AnimateItMobile.Droid.UI.GLViewControllers
{
	public class CaptureGLViewController : IDisposable
	{
		GLSurfaceView _view;
		FrameCompositor _compositor;

		int _cameraTextureId = int.MinValue;
		SurfaceTexture _cameraSurface;

		int _frameWidth;
		int _frameHeight;

		LiveFrameBuilder _liveFrameBuilder;
		StoredFrameBuilder _playbackFrameBuilder;

		CameraController _cameraController;

		CaptureViewModel _viewModel;
		CompositeDisposable _disposables = new CompositeDisposable ();
		bool isDisposed;
		Action<Action> _runOnUIThread;

		public CaptureGLViewController (GLSurfaceView view, CaptureViewModel viewModel, 
			CameraSettingsViewModel cameraSettingsViewModel, BackgroundCache bgCache,
			Action<string> showMessage, Action<Action> runOnUIThread)
		{
			_view = view;
			_viewModel = viewModel;
			_runOnUIThread = runOnUIThread;
			_playbackFrameBuilder = new StoredFrameBuilder (bgCache, _viewModel.Frames);
			_liveFrameBuilder = new LiveFrameBuilder (bgCache, _viewModel);
			_cameraController = new CameraController (cameraSettingsViewModel, 
				showMessage);
			// WhenDirty means the view draws only when RequestRender is called; for the camera,
			// the SurfaceTexture's frame-available listener makes that call.
			view.SetRenderer (new SurfaceViewRenderer (OnSurfaceCreated, OnSurfaceChanged, OnDrawFrame));
			view.RenderMode = global::Android.Opengl.Rendermode.WhenDirty;
			_disposables.Add (_liveFrameBuilder);
			_disposables.Add (viewModel.OnionSkinFrame.Subscribe (
				frame => _liveFrameBuilder.UpdatePreviousFrame (frame)));
			_disposables.Add (_cameraController);
			// Touch coordinates are view-relative and go straight to the camera controller for
			// focusing.
			_view.Touch += (s, args) => {
				if (_cameraController != null)
					_cameraController.FocusAt (args.Event.GetX (), args.Event.GetY ());
			};
		}

		void UpdateCameraSurface ()
		{
			if (isDisposed)
				return;
			// isDisposed is checked again inside the posted action because Dispose may run between
			// posting the action and running it.
			_runOnUIThread (() => {
				if (isDisposed)
					return;
				// An inactive controller gets null, so the camera stops feeding the preview until
				// SetIsActive(true) hands the surface back.
				_cameraController.SetSurfaceTexture (_isActive ? _cameraSurface : null);
			});
		}

		public void Dispose ()
		{
			isDisposed = true;
			_disposables.Dispose ();
			// The SurfaceTexture is released after the controller is disposed, so the camera does
			// not keep writing into it. The lock waits for a draw that is updating it.
			lock (this) {
				if (_cameraSurface != null) {
					_cameraSurface.Release ();
				}
			}
		}

		public Task<byte[]> CaptureFrame ()
		{
			return _cameraController.CaptureFrame ();
		}

		bool _isActive = true;

		public void SetIsActive (bool isActive)
		{
			_isActive = isActive;
			UpdateCameraSurface ();
		}

		void OnSurfaceCreated (IGL10 gl, EGLConfig config)
		{
			// We need to create a GL texture for the video to be streamed onto.
			Console.WriteLine ("MTRACE: CaptureGLViewController.OnSurfaceCreated");

			// OnSurfaceCreated runs again whenever the GL context is recreated, so the texture,
			// surface and compositor are remade here rather than in the constructor.
			_cameraTextureId = TextureHelpers.CreateTexture (GLES11Ext.GlTextureExternalOes);
			_cameraSurface = new SurfaceTexture (_cameraTextureId);
			// A camera frame only schedules a render; the frame is latched later, on the GL
			// thread, in OnDrawFrame.
			_cameraSurface.SetOnFrameAvailableListener (new FrameAvailableListener (_ => _view.RequestRender ()));

			_compositor = new FrameCompositor ();
			UpdateCameraSurface ();
		}

		void OnSurfaceChanged (IGL10 gl, int width, int height)
		{
			_frameWidth = width;
			_frameHeight = height;
		}

		void OnDrawFrame (IGL10 gl)
		{
			if (isDisposed)
				return;

			lock (this) {
				// UpdateTexImage pulls the newest camera image into the OES texture and has to run
				// on the GL thread that owns that texture.
				if (!isDisposed && _cameraSurface != null)
					_cameraSurface.UpdateTexImage ();
			}

			var frameDescriptor = GetFrameDescriptor (_cameraTextureId, _cameraController.PreviewSize);

			var projectAspect = _viewModel.ProjectAspect;
			_compositor.RenderFrame (frameDescriptor, _frameWidth, _frameHeight, 
				projectAspect.Width, projectAspect.Height, false);
		}

		FrameDescriptor GetFrameDescriptor (int cameraTextureId, SizeInt cameraTextureSize)
		{
			if (_viewModel.Playback.IsPlaying)
				return _playbackFrameBuilder.GetDescriptor (_viewModel.Playback.CurrentFrameIndex);
			else {
				// Clearing the stored builder's cached index means the next playback rebuilds its
				// first descriptor instead of reusing one from an earlier run.
				_playbackFrameBuilder.Reset ();
				return _liveFrameBuilder.GetDescriptor (cameraTextureId, cameraTextureSize);
			}
		}
	}
}
