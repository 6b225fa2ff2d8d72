/*
 * Reads fixed-size numbers from a stream in a chosen byte order instead of BinaryReader's fixed
 * little-endian order. Each overridden Read method pulls exactly the value's width into one shared
 * 8-byte buffer through FillBuffer. It then hands that buffer to a public static decoder, which
 * can also be used on any byte array at an offset. The byte order comes from the endian field,
 * which is set in the constructor and can be changed through the Endian property, so a change
 * applies to every later read.
 */
using System.IO;
using System.Text;
using DEBUG = System.Diagnostics.Debug;

namespace Syromex.iTunes {
	/// <summary>Provides endianness aware methods to serialise a nubers from a binary data stream.</summary>
	public partial class EndianAwareBinaryReader : System.IO.BinaryReader {
		private Endian endian;
		/// <summary>
		/// This buffer is shared by every read on the instance. Eight bytes covers the widest
		/// value, and each value is decoded before the next read overwrites the buffer.
		/// </summary>
		private byte[] buffer = new byte[8];

		public EndianAwareBinaryReader(Stream input, Encoding encoding, Endian endian)
			: base(input, encoding) {
			this.endian = endian;
		}

		public EndianAwareBinaryReader(Stream input, Endian endian)
			: this(input, Encoding.UTF8, endian)
		{
			// NOP
		}

		public override double ReadDouble() {
			FillBuffer(8);
			return ReadDouble(buffer, 0, endian);
		}

		public static short ReadInt16(byte[] buffer, int startIndex, Endian endian)
		{
			// In Little order the first byte is least significant, so bytes 34 12 give 0x1234. Big
			// reads the same bytes as 0x3412.
			if (endian == Endian.Little)
				return (short) ( buffer[0+startIndex] | (buffer[1+startIndex] << 8) );
			else
				return (short) ( buffer[1+startIndex] | (buffer[0+startIndex] << 8) );
		}
		public override short ReadInt16() {
			FillBuffer(2);
			return ReadInt16(buffer, 0, endian);
		}

		public static int ReadInt32(byte[] buffer, int startIndex, Endian endian)
		{
			// The top byte shifted by 24 can make the int negative, so big-endian FF FF FF FE
			// gives -2.
			if (endian == Endian.Little)
				return (int)(buffer[0+startIndex] | (buffer[1+startIndex] << 8) | (buffer[2+startIndex] << 16) | (buffer[3+startIndex] << 24));
			else
				return (int)(buffer[3+startIndex] | (buffer[2+startIndex] << 8) | (buffer[1+startIndex] << 16) | (buffer[0+startIndex] << 24));
		}

		public override int ReadInt32() {
			FillBuffer(4);
			return ReadInt32(buffer, 0, endian);
		}

		public static long ReadInt64(byte[] buffer, int startIndex, Endian endian)
		{
			// Each half is built as a uint so that widening it to long cannot sign-extend into the
			// upper 32 bits.
			if (endian == Endian.Little) {
				uint low = (uint) (buffer[0+startIndex] | (buffer[1+startIndex] << 8) | (buffer[2+startIndex] << 16) | (buffer[3+startIndex] << 24));
				uint high = (uint) (buffer[4+startIndex] | (buffer[5+startIndex] << 8) | (buffer[6+startIndex] << 16) | (buffer[7+startIndex] << 24));
				return (((long) high) << 32) | low;
			} else {
				// In big-endian order the first four bytes form the more significant half, so the
				// variable named low is shifted into the top 32 bits. For example, bytes 00 00 00
				// 01 00 00 00 02 give (1 << 32) | 2.
				uint low = (uint) (buffer[3+startIndex] | (buffer[2+startIndex] << 8) | (buffer[1+startIndex] << 16) | (buffer[0+startIndex] << 24));
				uint high = (uint) (buffer[7+startIndex] | (buffer[6+startIndex] << 8) | (buffer[5+startIndex] << 16) | (buffer[4+startIndex] << 24));
				return (((long) low) << 32) | high;
			}
		}

		public override long ReadInt64() {
			FillBuffer(8);
			return ReadInt64(buffer, 0, endian);
		}

		public override float ReadSingle() {
			FillBuffer(4);
			return ReadSingle(buffer, 0, endian);
		}

		public static ushort ReadUInt16(byte[] buffer, int startIndex, Endian endian)
		{
			if (endian == Endian.Little)
				return (ushort) (buffer[0+startIndex] | (buffer[1+startIndex] << 8));
			else
				return (ushort) (buffer[1+startIndex] | (buffer[0+startIndex] << 8));
		}
		public override ushort ReadUInt16() {
			FillBuffer(2);
			return ReadUInt16(buffer, 0, endian);
		}

		public static uint ReadUInt32(byte[] buffer, int startIndex, Endian endian)
		{
			if (endian == Endian.Little)
				return (uint) (buffer[0+startIndex] | (buffer[1+startIndex] << 8) | (buffer[2+startIndex] << 16) | (buffer[3+startIndex] << 24));
			else
				return (uint) (buffer[3+startIndex] | (buffer[2+startIndex] << 8) | (buffer[1+startIndex] << 16) | (buffer[0+startIndex] << 24));
		}

		public override uint ReadUInt32() {
			FillBuffer(4);
			return ReadUInt32(buffer, 0, endian);
		}

		public static ulong ReadUInt64(byte[] buffer, int startIndex, Endian endian)
		{
			if (endian == Endian.Little) {
				uint low = (uint) (buffer[0+startIndex] | (buffer[1+startIndex] << 8) | (buffer[2+startIndex] << 16) | (buffer[3+startIndex] << 24));
				uint high = (uint) (buffer[4+startIndex] | (buffer[5+startIndex] << 8) | (buffer[6+startIndex] << 16) | (buffer[7+startIndex] << 24));
				return (((ulong) high) << 32) | low;
			} else {
				// This uses the same layout as ReadInt64: the first four bytes form the upper half
				// of the result.
				uint low = (uint) (buffer[3+startIndex] | (buffer[2+startIndex] << 8) | (buffer[1+startIndex] << 16) | (buffer[0+startIndex] << 24));
				uint high = (uint) (buffer[7+startIndex] | (buffer[6+startIndex] << 8) | (buffer[5+startIndex] << 16) | (buffer[4+startIndex] << 24));
				return (((ulong) low) << 32) | high;
			}
		}

		public override ulong ReadUInt64() {
			FillBuffer(8);
			return ReadUInt64(buffer, 0, endian);
		}

		/// <summary>Fills the internal buffer with the given number of bytes.</summary>
		private void FillBuffer(int numBytes) {
			// Is that all?
			if (numBytes == 1) {
				// The single-byte path uses ReadByte, which signals end of stream with -1 rather
				// than 0.
				int theByte = BaseStream.ReadByte();
				if (theByte == -1)
					throw new EndOfStreamException("Could not read a byte from the data stream.");
				buffer[0] = (byte)theByte;

			} else {
				// fill the buffer
				int pos = 0;
				int actual;
				// Stream.Read may return fewer bytes than asked, so the loop keeps reading at pos
				// until numBytes are in. A return of 0 means the stream ended in the middle of a
				// value, and that throws.
				do {
					actual = BaseStream.Read(buffer, pos, numBytes - pos);
					if (actual == 0)
						throw new EndOfStreamException("Could not read a byte from the data stream.");
					pos += actual;
				} while (pos < numBytes);
			}
		}

		public Endian Endian {
			get { return endian; }
			set { endian = value; }
		}
	}
}
