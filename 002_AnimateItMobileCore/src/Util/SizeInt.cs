/*
 * A mutable width-and-height pair of integers, used for a project's aspect ratio.
 */
namespace AnimateItMobile.Core.Util
{
    public struct SizeInt
    {
        public int Width { get; set; }
        public int Height { get; set; }

        public SizeInt(int width, int height)
            : this()
        {
            Width = width;
            Height = height;
        }
    }
}
