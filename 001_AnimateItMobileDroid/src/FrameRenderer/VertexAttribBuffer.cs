/*
 * Describes one vertex attribute array for GlVertexAttribPointer: the client buffer, components
 * per vertex, byte stride and component type.
 */
namespace AnimateItMobile.Droid.FrameRenderer
{
    using System;

    using Android.Opengl;

    using Java.Nio;

    public class VertexAttribBuffer
    {
        public Java.Nio.Buffer DataBuffer { get; set; }

        public int ElementSize { get; set; }

        public int Stride { get; set; }

        public int Type { get; set; }
    }
}
