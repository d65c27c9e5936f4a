using Android.Content;
using Android.Opengl;

namespace AnimateItMobile.Droid.Widgets
{
    /// <summary>
    /// A GLSurfaceView that asks for an OpenGL ES 2 context. The renderer is set by its user.
    /// </summary>
    public class GLES2SurfaceView : GLSurfaceView
    {
        public GLES2SurfaceView(Context context) : base(context)
        {
            SetEGLContextClientVersion(2);
        }
    }
}
