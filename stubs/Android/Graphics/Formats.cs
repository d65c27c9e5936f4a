// Stand-in for Android.Graphics.Format (pixel formats of a surface) and ImageFormatType (camera and YUV image formats).
namespace Android.Graphics
{
	public enum Format
	{
		Translucent = -3,
		Transparent = -2,
		Opaque = -1,
		Unknown = 0,
		Rgba8888 = 1,
		Rgbx8888 = 2,
		Rgb888 = 3,
		Rgb565 = 4,
	}

	public enum ImageFormatType
	{
		Unknown = 0,
		Rgb565 = 4,
		Nv16 = 16,
		Nv21 = 17,
		Yuy2 = 20,
		Yuv420888 = 35,
		Jpeg = 256,
		Yv12 = 842094169,
	}
}
