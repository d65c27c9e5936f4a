namespace AnimateItMobile.Droid.FrameRenderer
{
    /// <summary>
    /// A quad covering all of clip space (-1..1 on both axes), drawn as two indexed triangles.
    /// </summary>
    public class UnitSquareGeometry : ITexturedGeometry
    {
        public VertexAttribBuffer Vertices { get; private set; }

        public VertexAttribBuffer TexCoords { get; private set; }

        public DrawListBuffer DrawList { get; private set; }

        public UnitSquareGeometry()
        {
            Vertices = new VertexAttribBuffer();
            Vertices.DataBuffer = BufferBuilder.AllocFloatBuffer(squareVertices);
            Vertices.Type = Android.Opengl.GLES20.GlFloat;
            Vertices.ElementSize = COORDS_PER_VERTEX;
            Vertices.Stride = vertexStride;

            TexCoords = new VertexAttribBuffer();
            TexCoords.DataBuffer = BufferBuilder.AllocFloatBuffer(textureVertices);
            TexCoords.Type = Android.Opengl.GLES20.GlFloat;
            // Texture coordinates also use two floats per vertex, so they share the same element
            // size and stride as positions.
            TexCoords.ElementSize = COORDS_PER_VERTEX;
            TexCoords.Stride = vertexStride;

            DrawList = new DrawListBuffer();
            DrawList.DataBuffer = BufferBuilder.AllocShortBuffer(drawOrder);
            DrawList.Type = Android.Opengl.GLES20.GlUnsignedShort;
            DrawList.Count = drawOrder.Length;
            DrawList.DrawMode = Android.Opengl.GLES20.GlTriangles;
        }

        // number of coordinates per vertex in this array
        const int COORDS_PER_VERTEX = 2;
        /// <summary>
        /// Clip-space positions, two floats per vertex, listed counterclockwise: top left, bottom
        /// left, bottom right, top right.
        /// </summary>
        static readonly float[] squareVertices = new float[] {    // in counterclockwise order:
        -1.0f,  1.0f, //top left
        -1.0f, -1.0f, // bottom left
        1.0f, -1.0f, // bottom right
        1.0f,  1.0f, // top right
    };
        /// <summary>
        /// 2 floats x 4 bytes = 8 bytes from one vertex to the next.
        /// </summary>
        const int vertexStride = COORDS_PER_VERTEX * 4; // 4 bytes per float

        /// <summary>
        /// Triangles (0,1,2) and (0,2,3) together cover the quad.
        /// </summary>
        static readonly short[] drawOrder = new short[] { 0, 1, 2, 0, 2, 3 }; // order to draw vertices

        /// <summary>
        /// V runs downward here, so the top-left vertex samples (0,0). That matches the row order
        /// of an uploaded Bitmap.
        /// </summary>
        static readonly float[] textureVertices = new float[] {
            0.0f, 0.0f, // top left (V2)
            0.0f, 1.0f, // bottom left (V1)
            1.0f, 1.0f, // bottom right (V4)
            1.0f, 0.0f, // top right (V3)
        };
    }
}
