/*
 * Creates a 2D texture name, uploads a bitmap to its level 0 and returns the name, which the
 * caller must later pass to DeleteTexture; the upload goes to whatever texture is bound on that
 * target.
 */
namespace AnimateItMobile.Droid.FrameRenderer
{
    using Android.Opengl;

    using global::Android.Graphics;

    public static class TextureBuilder
    {
        public static int CreateTextureFromBitmap(Bitmap bitmap)
        {
            const int Target = GLES20.GlTexture2d;
            int textureId = TextureHelpers.CreateTexture(Target);

            GLUtils.TexImage2D(Target, 0, bitmap, 0);

            return textureId;
        }

        public static void DeleteTexture(int textureId)
        {
            GLES20.GlDeleteTextures(1, new int[] { textureId }, 0);
        }
    }
}
