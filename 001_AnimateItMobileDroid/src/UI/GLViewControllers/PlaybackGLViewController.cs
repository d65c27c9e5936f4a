/*
 * Shows stored frames from an IPlaybackViewModel on a GLSurfaceView that renders only when asked.
 * Each CurrentFrameIndex change requests a render. OnDrawFrame gets the descriptor from
 * StoredFrameBuilder, which rebuilds only when the index differs from the last draw, and
 * FrameCompositor fits it to the project aspect.
 */
using System;
using AnimateItMobile.Core.DataLayer;
using AnimateItMobile.Core.ViewModel;
using Android.Opengl;
using AnimateItMobile.Droid.FrameRenderer.OpenGLRendering;
using AnimateItMobile.Droid.FrameRenderer;
using Javax.Microedition.Khronos.Egl;
using Javax.Microedition.Khronos.Opengles;
using EGLConfig = Javax.Microedition.Khronos.Egl.EGLConfig;
using AnimateItMobile.Droid.ReactiveUIExtras;
using ReactiveUI;

namespace AnimateItMobile.Droid.UI.GLViewControllers
{
	/// <summary>
	/// Plays stored frames only; it asks for a draw each time the current frame changes.
	/// </summary>
	public class PlaybackGLViewController : IDisposable
	{
		GLSurfaceView _view;
		FrameCompositor _compositor;

		int _frameWidth;
		int _frameHeight;

		StoredFrameBuilder _playbackFrameBuilder;
		IPlaybackViewModel _viewModel;
		IDisposable _frameChanges;

		public PlaybackGLViewController (GLSurfaceView view, IPlaybackViewModel viewModel, BackgroundCache bgCache)
		{
			_view = view;
			_viewModel = viewModel;
			_playbackFrameBuilder = new StoredFrameBuilder (bgCache, viewModel.Frames);
			view.SetRenderer (new SurfaceViewRenderer (OnSurfaceCreated, OnSurfaceChanged, OnDrawFrame));
			view.RenderMode = global::Android.Opengl.Rendermode.WhenDirty;
			// Apart from surface changes, this subscription is what triggers redraws, so it must
			// stay alive as long as playback should advance on screen.
			_frameChanges = viewModel.WhenAnyValue (x => x.CurrentFrameIndex).Subscribe (_ => view.RequestRender ());
		}

		public void Dispose ()
		{
			// Stops the render requests that index changes would otherwise keep sending to the
			// view.
			_frameChanges.Dispose ();
		}

		void OnSurfaceCreated (IGL10 gl, EGLConfig config)
		{
			_compositor = new FrameCompositor ();
		}

		void OnSurfaceChanged (IGL10 gl, int width, int height)
		{
			_frameWidth = width;
			_frameHeight = height;
		}

		void OnDrawFrame (IGL10 gl)
		{
			// An index outside the frame list gives an empty descriptor rather than throwing.
			var frameDescriptor = _playbackFrameBuilder.GetDescriptor (_viewModel.CurrentFrameIndex);

			var projectAspect = _viewModel.ProjectAspect;
			_compositor.RenderFrame (frameDescriptor, _frameWidth, _frameHeight, 
				projectAspect.Width, projectAspect.Height, false);
		}
	}
}
