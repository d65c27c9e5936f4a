// Stand-in for Java.Nio's buffers (Buffer, ByteBuffer, FloatBuffer, ShortBuffer, ByteOrder): the vertex and index buffers the app hands to GL and the encoders' input buffers.
using System;
using System.Buffers.Binary;

namespace Java.Nio
{
	public sealed class ByteOrder : Java.Lang.Object
	{
		internal static readonly ByteOrder BigEndian = new ByteOrder();
		internal static readonly ByteOrder LittleEndian = new ByteOrder();

		ByteOrder() { }

		public static ByteOrder NativeOrder()
		{
			return BitConverter.IsLittleEndian ? LittleEndian : BigEndian;
		}
	}

	/// <summary>A window of <see cref="Capacity"/> elements over a byte array, with a position.</summary>
	public abstract class Buffer : Java.Lang.Object
	{
		internal readonly byte[] Bytes;
		internal readonly int ByteOffset;
		readonly int _capacity;
		int _position;

		internal Buffer(byte[] bytes, int byteOffset, int capacity)
		{
			Bytes = bytes;
			ByteOffset = byteOffset;
			_capacity = capacity;
		}

		public int Position() { return _position; }

		public Buffer Position(int newPosition)
		{
			if (newPosition < 0 || newPosition > _capacity)
				throw new ArgumentOutOfRangeException(nameof(newPosition));
			_position = newPosition;
			return this;
		}

		/// <summary>
		/// No limit is kept: Remaining counts up to the capacity, where Java NIO counts up to the
		/// limit, which flip or limit can lower.
		/// </summary>
		internal int Remaining() { return _capacity - _position; }

		internal int Advance(int count)
		{
			if (count > Remaining())
				throw new InvalidOperationException("BufferOverflowException");
			int at = _position;
			_position += count;
			return at;
		}
	}

	public sealed class ByteBuffer : Buffer
	{
		ByteOrder _order = ByteOrder.BigEndian;

		ByteBuffer(byte[] bytes) : base(bytes, 0, bytes.Length) { }

		public static ByteBuffer AllocateDirect(int capacity) { return new ByteBuffer(new byte[capacity]); }

		public ByteBuffer Order(ByteOrder order)
		{
			_order = order;
			return this;
		}

		public ByteBuffer Put(byte[] src, int offset, int length)
		{
			int at = Advance(length);
			System.Buffer.BlockCopy(src, offset, Bytes, ByteOffset + at, length);
			return this;
		}

		internal bool IsLittleEndian { get { return _order == ByteOrder.LittleEndian; } }

		public FloatBuffer AsFloatBuffer() { return new FloatBuffer(Bytes, ByteOffset + Position(), Remaining() / 4, IsLittleEndian); }

		public ShortBuffer AsShortBuffer() { return new ShortBuffer(Bytes, ByteOffset + Position(), Remaining() / 2, IsLittleEndian); }
	}

	public sealed class FloatBuffer : Buffer
	{
		readonly bool _little;

		internal FloatBuffer(byte[] bytes, int byteOffset, int capacity, bool little) : base(bytes, byteOffset, capacity) { _little = little; }

		public FloatBuffer Put(float[] src)
		{
			int at = Advance(src.Length);
			for (int i = 0; i < src.Length; i++) {
				var span = new Span<byte>(Bytes, ByteOffset + (at + i) * 4, 4);
				if (_little)
					BinaryPrimitives.WriteSingleLittleEndian(span, src[i]);
				else
					BinaryPrimitives.WriteSingleBigEndian(span, src[i]);
			}
			return this;
		}
	}

	public sealed class ShortBuffer : Buffer
	{
		readonly bool _little;

		internal ShortBuffer(byte[] bytes, int byteOffset, int capacity, bool little) : base(bytes, byteOffset, capacity) { _little = little; }

		public ShortBuffer Put(short[] src)
		{
			int at = Advance(src.Length);
			for (int i = 0; i < src.Length; i++) {
				var span = new Span<byte>(Bytes, ByteOffset + (at + i) * 2, 2);
				if (_little)
					BinaryPrimitives.WriteInt16LittleEndian(span, src[i]);
				else
					BinaryPrimitives.WriteInt16BigEndian(span, src[i]);
			}
			return this;
		}
	}
}
