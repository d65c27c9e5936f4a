/*
 * Adapts three C# delegates to GLSurfaceView's renderer interface, so OpenGL setup, resize and
 * per-frame drawing can be supplied as lambdas. Each callback passes its arguments on unchanged
 * and does nothing when its delegate is null.
 */
using System;
using Android.Opengl;
using Javax.Microedition.Khronos.Egl;
using Javax.Microedition.Khronos.Opengles;
using EGLConfig = Javax.Microedition.Khronos.Egl.EGLConfig;


namespace AnimateItMobile.Droid.ReactiveUIExtras
{
    public class SurfaceViewRenderer : Java.Lang.Object, GLSurfaceView.IRenderer {
        readonly Action<IGL10> onDrawFrame;
        readonly Action<IGL10, int, int> onSurfaceChanged;
        readonly Action<IGL10, EGLConfig> onSurfaceCreated;

        /// <summary>
        /// The parameters follow the order in which the GL thread calls the renderer: created, then
        /// changed, then a draw for each frame. The fields are readonly, so the callbacks cannot
        /// change after construction.
        /// </summary>
        public SurfaceViewRenderer(
            Action<IGL10, EGLConfig> onSurfaceCreated,
            Action<IGL10, int, int> onSurfaceChanged, Action<IGL10> onDrawFrame)
        {
            this.onDrawFrame = onDrawFrame;
            this.onSurfaceChanged = onSurfaceChanged;
            this.onSurfaceCreated = onSurfaceCreated;
        }


        public void OnDrawFrame(IGL10 gl)
        {
            onDrawFrame?.Invoke(gl);
        }

        public void OnSurfaceChanged(IGL10 gl, int width, int height)
        {
            onSurfaceChanged?.Invoke(gl, width, height);
        }

        public void OnSurfaceCreated(IGL10 gl, EGLConfig config)
        {
            onSurfaceCreated?.Invoke(gl, config);
        }
    }
}
