/*
 * Builds the descriptor for a live capture draw. The camera texture is always one layer, and the
 * last captured frame comes before it as an onion skin when the camera is not fully opaque. The
 * onion-skin image is decoded once in UpdatePreviousFrame and reused on every draw. Background
 * bitmaps are fetched from BackgroundCache on each call.
 */
using System;
using System.Linq;
using Android.Graphics;
using AnimateItMobile.Core.DataLayer;
using AnimateItMobile.Core.ViewModel;
using AnimateItMobile.Core.ViewModel.CaptureScreen;
using AnimateItMobile.Core.Util;
using AnimateItMobile.Droid.FrameRenderer;
using AndroidBitmap = Android.Graphics.Bitmap;

namespace AnimateItMobile.Droid.UI.GLViewControllers
{
	public class LiveFrameBuilder : IDisposable
	{
		readonly BackgroundCache _bgCache;
		readonly CaptureViewModel _viewModel;

		AndroidBitmap _previousFrameImage;
		FrameViewModel _previousFrame;

		public LiveFrameBuilder (BackgroundCache bgCache, CaptureViewModel viewModel)
		{
			_bgCache = bgCache;
			_viewModel = viewModel;
		}

		public void Dispose ()
		{
			if (_previousFrameImage != null) {
				_previousFrameImage = null;
			}
		}

		public void UpdatePreviousFrame (FrameViewModel frame)
		{
			// A null frame leaves the earlier onion skin in place rather than clearing it.
			if (frame != null) {
				using (var bitmapStream = frame.GetPreviewStream ()) {
					var frameImage = BitmapFactory.DecodeStream (bitmapStream);
					_previousFrameImage = frameImage;
					_previousFrame = frame;
				}
			}
		}

		AndroidBitmap GetBackgroundImage (int id)
		{
			// Blocks on the cache's task with Result, because the descriptor has to be complete
			// before the draw continues.
			return _bgCache.GetBitmapAsync (id, BackgroundImageScale.Preview).Result;
		}

		public FrameDescriptor GetDescriptor (int cameraTextureId, SizeInt cameraTextureSize)
		{
			var opacity = _viewModel.EffectiveCameraOpacity;

			var layers = new System.Collections.Generic.List<FrameLayer> ();
			// At opacity exactly 1 the camera layer covers everything, so the onion-skin layer and
			// its background lookup are skipped.
			if (opacity != 1 && _previousFrameImage != null && _previousFrame != null) {
				var backgroundImage = GetBackgroundImage (_previousFrame.GetBackgroundImageId ());
				// NoCache wraps the bitmap held in _previousFrameImage, so that one decoded image
				// serves every draw until the onion skin changes.
				layers.Add (new FrameStoredLayer {
					Opacity = 1,
					FrameImage = CachedBitmap.NoCache (_previousFrameImage),
					ChromaConfig = _previousFrame.GetChromaConfig (),
					DisplayTransform = _previousFrame.GetDisplayTransform (),
					BackgroundImage = backgroundImage
				});
			}

			// The camera layer is added even when there is no onion skin. Its transform follows
			// the capture orientation from the camera settings.
			var cameraBackgroundImage = GetBackgroundImage (_viewModel.CaptureChromaKey.BackgroundImage);
			layers.Add (new FrameCameraLayer {
				Opacity = opacity,
				TextureId = cameraTextureId,
				TextureSize = cameraTextureSize,
				ChromaConfig = _viewModel.CaptureChromaKey.ChromaConfig,
				DisplayTransform = _viewModel.CameraSettings.CaptureOrientation,
				BackgroundImage = cameraBackgroundImage
			});

			return new FrameDescriptor (layers.ToArray ());
		}
	}
}
