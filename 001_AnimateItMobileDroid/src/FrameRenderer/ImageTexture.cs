/*
 * Keeps at most one pending bitmap and one GL texture. SetImage stores a bitmap and recycles any
 * earlier pending one. Update, run where GL calls are valid, replaces the texture with one
 * uploaded from the pending bitmap and then recycles that bitmap. A TextureId of -1 means no
 * texture.
 */
using System;
using Android.Graphics;
using Android.Opengl;

namespace AnimateItMobile.Droid.FrameRenderer
{
    public class ImageTexture : IDisposable
    {
        Bitmap lastImage;

        public int TextureId { get; private set; }

        public ImageTexture ()
        {
            // -1 is the no-texture marker that DeleteTexture checks.
            TextureId = -1;
        }

		public void Dispose()
		{
		    this.DeleteTexture();

            if (lastImage != null)
            {
                lastImage.Recycle();
                lastImage = null;
            }
		}

        void DeleteTexture()
        {
            if (TextureId != -1)
            {
                // Reset, so a repeated Dispose does not delete an id GL may have handed out again.
                GLES20.GlDeleteTextures(1, new int[] { TextureId }, 0);
                TextureId = -1;
            }
        }

        public void Update()
        {
            if (lastImage != null)
            {
                int target = global::Android.Opengl.GLES20.GlTexture2d;

                // The old texture is deleted first, so at most one texture exists at a time.
                DeleteTexture();

                TextureId = TextureHelpers.CreateTexture(target);

                var internalFormat = GLUtils.GetInternalFormat(lastImage);

                // Uploads the bitmap to level 0 of the texture bound on the 2D target; the bitmap
                // is recycled right after because GL now holds the pixels.
                GLUtils.TexImage2D(target, 0, lastImage, 0);
                lastImage.Recycle();
                lastImage = null;
            }
        }

        /// <summary>
        /// Takes ownership of the bitmap; it is recycled by a later SetImage, Update or Dispose.
        /// </summary>
        public void SetImage(Bitmap bitmap)
        {
            if (lastImage != null)
            {
                lastImage.Recycle();
            }
            lastImage = bitmap;
        }
    }
}
