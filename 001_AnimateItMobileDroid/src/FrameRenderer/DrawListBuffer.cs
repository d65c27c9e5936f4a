/*
 * Holds an index buffer with its index count, GL index type and primitive mode, which the shaders
 * pass straight to GlDrawElements; the mode starts as triangles.
 */
namespace AnimateItMobile.Droid.FrameRenderer
{
    using Android.Opengl;

    using Java.Nio;

    public class DrawListBuffer
    {
        public DrawListBuffer()
        {
            DrawMode = GLES20.GlTriangles;
        }

        public Java.Nio.Buffer DataBuffer { get; set; }

        public int Count { get; set; }

        public int Type { get; set; }

        public int DrawMode { get; set; }
    }
}
