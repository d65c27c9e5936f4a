/*
 * Exposes the vertex, texture-coordinate and draw-list buffers of a textured shape.
 */
using Android.OS;

namespace AnimateItMobile.Droid.FrameRenderer
{
	public interface ITexturedGeometry
	{
		VertexAttribBuffer Vertices { get; }

		VertexAttribBuffer TexCoords { get; }

		DrawListBuffer DrawList { get; }
	}
}
