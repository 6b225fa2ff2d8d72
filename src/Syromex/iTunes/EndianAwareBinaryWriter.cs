using System.IO;
using System.Text;
using DEBUG = System.Diagnostics.Debug;

namespace Syromex.iTunes {
	/// <summary>Provides endianness aware methods to serialise a numbern to a binary data stream.</summary>
	public partial class EndianAwareBinaryWriter : System.IO.BinaryWriter {
		/// <summary>
		/// Big-endian is only the field's initial value; both constructors overwrite it with their
		/// argument.
		/// </summary>
		private Endian endian = Endian.Big;
		/// <summary>
		/// Shared scratch buffer that every Write overload fills before copying it to OutStream. It
		/// is 8 bytes, enough for the widest value.
		/// </summary>
		private byte[] buffer = new byte[8];

		public EndianAwareBinaryWriter(Stream output, Encoding encoding, Endian endian)
			: base(output, encoding) {
			this.endian = endian;
		}

		public EndianAwareBinaryWriter(Stream output, Endian endian)
			: this(output, Encoding.UTF8, endian)
		{
			// NOP
		}

		/// <summary>
		/// The static double encoder is not among these overloads. Exactly 8 bytes are emitted in
		/// the current byte order.
		/// </summary>
		public override void Write(double value) {
			Write(buffer, 0, value, this.endian);
			OutStream.Write(buffer, 0, 8);
		}

		public override void Write(short value) {
			Write(buffer, 0, value, this.endian);
			OutStream.Write(buffer, 0, 2);
		}

	    /// <summary>Writes a short value to a buffer at the specified offset in the specified byte order.</summary>
	    /// <param name="buffer"></param>
	    /// <param name="offset"></param>
	    /// <param name="value"></param>
	    /// <param name="endian"></param>
		public static void Write(byte[] buffer, int offset, short value, Endian endian) {
		    // Little-endian puts the least significant byte first, so -2 is written as FE FF and
		    // big-endian gives FF FE.
		    if (endian == Endian.Little) {
				buffer[0 + offset] = (byte)value;
				buffer[1 + offset] = (byte)(value >> 8);
			} else {
				buffer[1 + offset] = (byte)value;
				buffer[0 + offset] = (byte)(value >> 8);
			}
		}

		public override void Write(int value) {
	        // This call goes through WriteInt rather than a Write overload. The static int encoder
	        // has a distinct name, possibly so it cannot be confused with the instance Write(int)
	        // overload.
	        WriteInt(buffer, 0, value, this.endian);
			OutStream.Write(buffer, 0, 4);
		}

	    /// <summary>Writes an int32 value to a buffer at the specified offset in the specified byte order.</summary>
	    /// <param name="buffer">Byte buffer</param>
	    /// <param name="offset">Offset within the byte buffer</param>
	    /// <param name="value">Value to store into the buffer.</param>
	    /// <param name="endian">Byte orderings</param>
	    public static void WriteInt(byte[] buffer, int offset, int value, Endian endian)
	    {
	        // The caller must provide room for offset + 4 bytes. For example, 0x01020304 is
	        // written as 04 03 02 01 little-endian and 01 02 03 04 big-endian.
	        if (endian == Endian.Little)
	        {
	            buffer[0 + offset] = (byte) value;
	            buffer[1 + offset] = (byte) (value >> 8);
	            buffer[2 + offset] = (byte) (value >> 16);
	            buffer[3 + offset] = (byte) (value >> 24);
	        }
	        else
	        {
	            buffer[offset + 3] = (byte) value;
	            buffer[offset + 2] = (byte) (value >> 8);
	            buffer[offset + 1] = (byte) (value >> 16);
	            buffer[0 + offset] = (byte) (value >> 24);
	        }
	    }

		public override void Write(long value) {
			Write(buffer, 0, value, this.endian);
			OutStream.Write(buffer, 0, 8);
		}

	    /// <summary>Writes a long value to a buffer at the specified offset in the specified byte order.</summary>
	    /// <param name="buffer"></param>
	    /// <param name="offset"></param>
	    /// <param name="value"></param>
	    /// <param name="endian"></param>
		public static void Write(byte[] buffer, int offset, long value, Endian endian) {
		    // Shifting a long by 32 or more keeps the high bytes, because the shift operates on 64
		    // bits. 0x0102030405060708 becomes 01 02 ... 08 in big-endian order.
		    if (endian == Endian.Little) {
				buffer[0 + offset] = (byte)value;
				buffer[1 + offset] = (byte)(value >> 8);
				buffer[2 + offset] = (byte)(value >> 16);
				buffer[3 + offset] = (byte)(value >> 24);
				buffer[4 + offset] = (byte)(value >> 32);
				buffer[5 + offset] = (byte)(value >> 40);
				buffer[6 + offset] = (byte)(value >> 48);
				buffer[7 + offset] = (byte)(value >> 56);
			} else {
				buffer[7 + offset] = (byte)value;
				buffer[6 + offset] = (byte)(value >> 8);
				buffer[5 + offset] = (byte)(value >> 16);
				buffer[4 + offset] = (byte)(value >> 24);
				buffer[3 + offset] = (byte)(value >> 32);
				buffer[2 + offset] = (byte)(value >> 40);
				buffer[1 + offset] = (byte)(value >> 48);
				buffer[0 + offset] = (byte)(value >> 56);
			}
		}

		/// <summary>
		/// Exactly 4 bytes are emitted for a float, encoded by the static float overload.
		/// </summary>
		public override void Write(float value) {
			Write(buffer, 0, value, this.endian);
			OutStream.Write(buffer, 0, 4);
		}

		public override void Write(ushort value) {
			Write(buffer, 0, value, this.endian);
			OutStream.Write(buffer, 0, 2);
		}

	    /// <summary>Writes a ushort value to a buffer at the specified offset in the specified byte order.</summary>
	    /// <param name="buffer"></param>
	    /// <param name="offset"></param>
	    /// <param name="value"></param>
	    /// <param name="endian"></param>
		public static void Write(byte[] buffer, int offset, ushort value, Endian endian) {
			if (endian == Endian.Little) {
				buffer[0 + offset] = (byte)value;
				buffer[1 + offset] = (byte)(value >> 8);
			} else {
				buffer[1 + offset] = (byte)value;
				buffer[0 + offset] = (byte)(value >> 8);
			}
		}

		public override void Write(uint value) {
			Write(buffer, 0, value, this.endian);
			OutStream.Write(buffer, 0, 4);
		}

	    /// <summary>Writes a uint value to a buffer at the specified offset in the specified byte order.</summary>
	    /// <param name="buffer"></param>
	    /// <param name="offset"></param>
	    /// <param name="value"></param>
	    /// <param name="endian"></param>
		public static void Write(byte[] buffer, int offset, uint value, Endian endian) {
		    if (endian == Endian.Little) {
				buffer[0 + offset] = (byte)value;
				buffer[1 + offset] = (byte)(value >> 8);
				buffer[2 + offset] = (byte)(value >> 16);
				buffer[3 + offset] = (byte)(value >> 24);
			} else {
				buffer[3 + offset] = (byte)value;
				buffer[2 + offset] = (byte)(value >> 8);
				buffer[1 + offset] = (byte)(value >> 16);
				buffer[0 + offset] = (byte)(value >> 24);
			}
		}

		public override void Write(ulong value) {
			Write(buffer, 0, value, this.endian);
			OutStream.Write(buffer, 0, 8);
		}

	    /// <summary>Writes a ulong value to a buffer at the specified offset in the specified byte order.</summary>
	    /// <param name="buffer"></param>
	    /// <param name="offset"></param>
	    /// <param name="value"></param>
	    /// <param name="endian"></param>
		public static void Write(byte[] buffer, int offset, ulong value, Endian endian) {
			// This mirrors the long encoder; the unsigned shifts give the same byte pattern for
			// the same bit pattern.
			if (endian == Endian.Little) {
				buffer[0 + offset] = (byte)value;
				buffer[1 + offset] = (byte)(value >> 8);
				buffer[2 + offset] = (byte)(value >> 16);
				buffer[3 + offset] = (byte)(value >> 24);
				buffer[4 + offset] = (byte)(value >> 32);
				buffer[5 + offset] = (byte)(value >> 40);
				buffer[6 + offset] = (byte)(value >> 48);
				buffer[7 + offset] = (byte)(value >> 56);
			} else {
				buffer[7 + offset] = (byte)value;
				buffer[6 + offset] = (byte)(value >> 8);
				buffer[5 + offset] = (byte)(value >> 16);
				buffer[4 + offset] = (byte)(value >> 24);
				buffer[3 + offset] = (byte)(value >> 32);
				buffer[2 + offset] = (byte)(value >> 40);
				buffer[1 + offset] = (byte)(value >> 48);
				buffer[0 + offset] = (byte)(value >> 56);
			}
		}

		/// <summary>
		/// A change takes effect from the next write; bytes already written are not re-encoded.
		/// </summary>
		public Endian Endian {
			get { return endian; }
			set { endian = value; }
		}
	}
}
