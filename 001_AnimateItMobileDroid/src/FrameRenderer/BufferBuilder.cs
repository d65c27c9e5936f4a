using Java.Nio;

namespace AnimateItMobile.Droid.FrameRenderer
{
	public static class BufferBuilder
	{
		/// <summary>
		/// Allocats a native buffer for the given float array
		/// </summary>
		/// <param name="data">Data.</param>
		public static FloatBuffer AllocFloatBuffer(float[] data) 
			{
			// Four bytes per float. A direct, native-order buffer is what GL vertex calls read
			// correctly.
			var b = ByteBuffer.AllocateDirect (data.Length * 4);
			b.Order (ByteOrder.NativeOrder ());

			var buff = b.AsFloatBuffer ();
			buff.Put (data);
			// Put advanced the position to the end; rewinding it lets GL read from the first
			// element.
			buff.Position (0);

			return buff;
		}

		/// <summary>
		/// Allocats a native buffer for the given short array
		/// </summary>
		/// <param name="data">Data.</param>
		public static ShortBuffer AllocShortBuffer(short[] data) 
		{
			// Two bytes per short.
			var b = ByteBuffer.AllocateDirect (data.Length * 2);
			b.Order (ByteOrder.NativeOrder ());

			var buff = b.AsShortBuffer ();
			buff.Put (data);
			buff.Position (0);

			return buff;
		}
	}
}
