namespace AnimateItMobile.Droid.FrameRenderer.OpenGLRendering
{
    /// <summary>
    /// An integer rectangle in pixels: its lower left corner and its size, as GlViewport takes
    /// them.
    /// </summary>
    public struct Rectangle
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public Rectangle(int x, int y, int width, int height)
            : this()
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }
}
