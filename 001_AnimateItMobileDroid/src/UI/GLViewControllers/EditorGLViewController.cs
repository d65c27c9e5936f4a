/*
 * Renders the clip editor's preview on a GLSurfaceView that draws only on request. Changes in the
 * selection, the playback state, the aspect or the frame list each request a render. OnDrawFrame
 * then asks StoredFrameBuilder for a descriptor, and FrameCompositor draws it at the surface size
 * recorded in OnSurfaceChanged. A change to the frames also resets the builder's cache, so an
 * edited frame at the same index is rebuilt.
 */
using System;
using System.Reactive.Disposables;
using System.Linq;
using ReactiveUI;
using Android.Opengl;
using Javax.Microedition.Khronos.Egl;
using Javax.Microedition.Khronos.Opengles;
using EGLConfig = Javax.Microedition.Khronos.Egl.EGLConfig;
using AnimateItMobile.Core.ViewModel;
using AnimateItMobile.Droid.FrameRenderer;
using AnimateItMobile.Droid.FrameRenderer.OpenGLRendering;
using AnimateItMobile.Droid.ReactiveUIExtras;
using AndroidStream = System.IO.Stream;
using AndroidBitmap = Android.Graphics.Bitmap;

namespace AnimateItMobile.Droid.UI.GLViewControllers
{
	public class EditorGLViewController : IDisposable
	{
		GLSurfaceView _view;
		FrameCompositor _compositor;

		int _frameWidth;
		int _frameHeight;

		StoredFrameBuilder _frameBuilder;

		ClipEditViewModel _viewModel;
		CompositeDisposable _disposables = new CompositeDisposable ();

		bool _isDisposed;

		public EditorGLViewController (GLSurfaceView view, ClipEditViewModel viewModel, BackgroundCache bgCache)
		{
			_view = view;
			_viewModel = viewModel;
			_frameBuilder = new StoredFrameBuilder (bgCache, _viewModel.Frames);
			view.SetRenderer (new SurfaceViewRenderer (OnSurfaceCreated, OnSurfaceChanged, OnDrawFrame));
			view.RenderMode = global::Android.Opengl.Rendermode.WhenDirty;

			// Asks for a draw whenever what the preview shows changes: the selection, the playing
			// frame, the frames themselves or the project's aspect.
			_disposables.Add (_viewModel.WhenAnyValue (x => x.SelectedIndices).Subscribe (_ => _view.RequestRender ()));
			_disposables.Add (_viewModel.Playback.WhenAnyValue (x => x.CurrentFrameIndex, x => x.IsPlaying).Subscribe (_ => _view.RequestRender ()));
			_disposables.Add (_viewModel.WhenAnyValue (x => x.ProjectAspect).Subscribe (_ => _view.RequestRender ()));
			_disposables.Add (_viewModel.Frames.Changed.Subscribe (_ => Invalidate ()));
		}

		bool _isActive = true;

		/// <summary>
		/// Without Reset, redrawing the same index would return the cached descriptor. If frame 2
		/// is edited while selected, the index stays 2 and the old image would remain on screen.
		/// </summary>
		public void Invalidate ()
		{
			_frameBuilder.Reset ();
			_view.RequestRender ();
		}

		public void Dispose ()
		{
			_isDisposed = true;
			_disposables.Dispose ();
		}

		void OnSurfaceCreated (IGL10 gl, EGLConfig config)
		{
			Console.WriteLine ("MTRACE: EditorGLViewController.OnSurfaceCreated");

			// Created in a GL callback rather than the constructor, so it is built on the render
			// thread while a context is current.
			_compositor = new FrameCompositor ();
		}

		void OnSurfaceChanged (IGL10 gl, int width, int height)
		{
			_frameWidth = width;
			_frameHeight = height;
		}

		void OnDrawFrame (IGL10 gl)
		{
			// Once disposed, a draw that was already queued does nothing.
			if (_isDisposed)
				return;

			var frameDescriptor = GetFrameDescriptor ();

			var projectAspect = _viewModel.ProjectAspect;
			_compositor.RenderFrame (frameDescriptor, _frameWidth, _frameHeight, 
				projectAspect.Width, projectAspect.Height, false);
		}

		FrameDescriptor GetFrameDescriptor ()
		{
			// Playback takes priority over the selection. With a selection, the first index
			// SelectedIndices yields is shown; for {3, 5} that is frame 3. With neither, an empty
			// layer list is passed on.
			if (_viewModel.Playback.IsPlaying)
				return _frameBuilder.GetDescriptor (_viewModel.Playback.CurrentFrameIndex);
			if (_viewModel.SelectedIndices.Any ()) {
				var selectedIndex = _viewModel.SelectedIndices.First ();
				return _frameBuilder.GetDescriptor (selectedIndex);
			} else
				return new FrameDescriptor (new FrameLayer[] { });
		}
	}
}
