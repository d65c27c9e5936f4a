/*
 * Turns stored frames into render descriptors, each holding one full-opacity layer of the frame
 * image over its background. GetDescriptor caches the descriptor for the last index it built, so
 * repeated draws of one frame decode its image once. Reset forces the next call to rebuild. The
 * static BuildStoredFrameDescriptor also serves callers that want the raw image, a bitmap cache or
 * a watermark.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using AnimateItMobile.Core.DataLayer;
using AnimateItMobile.Core.ViewModel;
using AnimateItMobile.Droid.FrameRenderer;
using AndroidBitmap = Android.Graphics.Bitmap;

namespace AnimateItMobile.Droid.UI.GLViewControllers
{
	public class StoredFrameBuilder
	{
		readonly BackgroundCache _bgCache;
		readonly IReadOnlyList<FrameViewModel> _frames;

		FrameDescriptor lastPlaybackFrameDescriptor;
		/// <summary>
		/// -1 never matches a valid index, so the first GetDescriptor after construction or Reset
		/// always builds.
		/// </summary>
		int lastPlaybackFrameIndex = -1;

		public StoredFrameBuilder (BackgroundCache bgCache, IReadOnlyList<FrameViewModel> frames)
		{
			_bgCache = bgCache;
			_frames = frames;
		}

		public void Reset ()
		{
			lastPlaybackFrameIndex = -1;
			lastPlaybackFrameDescriptor = new FrameDescriptor (new FrameLayer[] { });
		}

		public FrameDescriptor GetDescriptor (int frameIndex)
		{
			// Out-of-range indices, including any index on an empty list, return an empty
			// descriptor and leave the cache untouched.
			if (frameIndex < 0 || frameIndex >= _frames.Count)
				return new FrameDescriptor (new FrameLayer[] { });
			// Requests for 4, 4, 5 build twice; the second 4 reuses the cached descriptor.
			if (frameIndex != lastPlaybackFrameIndex) {
				lastPlaybackFrameIndex = frameIndex;
				lastPlaybackFrameDescriptor = BuildStoredFrameDescriptor (_bgCache, _frames [frameIndex]);
			}
			return lastPlaybackFrameDescriptor;
		}

		public static FrameDescriptor BuildStoredFrameDescriptor (BackgroundCache bgCache, FrameViewModel frame,
			BitmapCache frameCache = null, bool useRaw = false, string watermark = null)
		{
			var layers = new List<FrameLayer> ();

			// The stream is closed once decoding finishes, while the decoded bitmap lives on
			// inside the layer.
			using (var bitmapStream = useRaw ? frame.GetRawStream () : frame.GetPreviewStream ()) {
				AndroidBitmap frameImage;
				CachedBitmap cachedFrame = null;
				try {
					if (frameCache != null) {
						cachedFrame = frameCache.Load (bitmapStream);
						frameImage = cachedFrame.AndroidBmp;
					} else
						frameImage = BitmapFactory.DecodeStream (bitmapStream);

					// The background is looked up at preview scale even when useRaw selects the
					// raw frame image.
					var backgroundImage = GetBackgroundImage (bgCache, frame.GetBackgroundImageId ());
					layers.Add (new FrameStoredLayer {
						Opacity = 1,
						FrameImage = cachedFrame ?? CachedBitmap.NoCache (frameImage),
						ChromaConfig = frame.GetChromaConfig (),
						DisplayTransform = frame.GetDisplayTransform (),
						BackgroundImage = backgroundImage
					});
				} finally {
					// The layer owns the cached bitmap and gives it back when the descriptor is
					// disposed; it goes back here only if the layer was not built.
					if (cachedFrame != null && layers.Count == 0)
						cachedFrame.Dispose ();
				}
			}

			return new FrameDescriptor (layers.ToArray ()) {
				WatermarkText = watermark
			};
		}

		static AndroidBitmap GetBackgroundImage (BackgroundCache bgCache, int id)
		{
			return bgCache.GetBitmapAsync (id, BackgroundImageScale.Preview).Result;
		}
	}
}
