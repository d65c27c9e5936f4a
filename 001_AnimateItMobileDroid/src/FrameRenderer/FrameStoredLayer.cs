/*
 * Extends a frame layer with a cached frame bitmap, an optional background bitmap, a display
 * transform and chroma-key settings. Dispose releases the cached frame image and nulls it, so a
 * second Dispose skips it; the background bitmap is not released here.
 */
namespace AnimateItMobile.Droid.FrameRenderer
{
    using Android.Graphics;

    using AnimateItMobile.Core;
    using AnimateItMobile.Core.DataLayer;

    public class FrameStoredLayer : FrameLayer
    {
        public CachedBitmap FrameImage { get; set; }

        public Bitmap BackgroundImage { get; set; }

        public DisplayTransform DisplayTransform { get; set; }

        public ChromaKeyConfig ChromaConfig { get; set; }

        public override void Dispose()
        {
            base.Dispose();

            if (this.FrameImage != null)
            {
                this.FrameImage.Dispose();
                this.FrameImage = null;
            }
        }
    }
}
