using Android.Graphics;
using Android.Opengl;
using Java.Lang;

namespace AnimateItMobile.Droid.FrameRenderer
{
	public static class TextureHelpers
	{
        /// <summary>
        /// Create an OpenGL texture with the specified target, and set up some filter parameters
        /// </summary>
        /// <param name="target">The target for the texture</param>
        public static int CreateTexture(int target)
        {
            int[] texIds = new int[1];

            GLES20.GlGenTextures(1, texIds, 0);

            GLES20.GlBindTexture(target, texIds[0]);

            // When the texture is generated, the texture id will be
            // stored in texIds. After that we need to set the texture
            // parameters.
            GLES20.GlTexParameterf(target, GLES20.GlTextureMinFilter, GLES20.GlLinear);
            GLES20.GlTexParameterf(target, GLES20.GlTextureMagFilter, GLES20.GlLinear);
            // Clamp-to-edge wrapping is required in ES 2.0 for non-power-of-two textures to
            // sample, and it also avoids bleeding at the edges.
            GLES20.GlTexParameteri(target, GLES20.GlTextureWrapS, GLES20.GlClampToEdge);
            GLES20.GlTexParameteri(target, GLES20.GlTextureWrapT, GLES20.GlClampToEdge);

            return texIds[0];
        }
	}
}
