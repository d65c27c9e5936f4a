/*
 * Pairs a framebuffer name with its color texture so that the caller can delete both together when
 * done.
 */
namespace AnimateItMobile.Droid.FrameRenderer.OpenGLRendering
{
    using Android.Opengl;

    public struct FBOInfo
    {
        public int frameBuffer;
        public int colorTexture;

        public void DeleteAll()
        {
            GLES20.GlDeleteFramebuffers(1, new int[] { frameBuffer }, 0);

            GLES20.GlDeleteTextures(1, new int[] { colorTexture }, 0);
        }
    }
}
