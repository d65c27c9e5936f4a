/*
 * Reads the GL error flag and throws an ApplicationException for the first pending error,
 * including the caller's label, the code and GLU's description; it returns quietly when no error
 * is pending.
 */
namespace AnimateItMobile.Droid.FrameRenderer.OpenGLRendering
{
    using System;

    using Android.Opengl;

    public static class GLErrors
    {
        public static void ThrowIfError(string prefix = "")
        {
            int error;
            while ((error = GLES20.GlGetError()) != GLES20.GlNoError)
            {
                string errorDesc = GLU.GluErrorString(error);
                throw new ApplicationException(String.Format("{0} OpenGL error code: {1}  description: {2}", prefix, error, errorDesc));
            }
        }
    }
}
