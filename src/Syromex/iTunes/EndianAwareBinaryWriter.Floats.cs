using System;

namespace Syromex.iTunes {
	public partial class EndianAwareBinaryWriter {
		/// <summary>Writes a double's 8 bytes to a buffer at the specified offset in the specified byte order.</summary>
		public static void Write(byte[] buffer, int offset, double value, Endian endian) {
			Write(buffer, offset, BitConverter.DoubleToInt64Bits(value), endian);
		}

		/// <summary>Writes a float's 4 bytes to a buffer at the specified offset in the specified byte order.</summary>
		public static void Write(byte[] buffer, int offset, float value, Endian endian) {
			WriteInt(buffer, offset, BitConverter.ToInt32(BitConverter.GetBytes(value), 0), endian);
		}
	}
}
