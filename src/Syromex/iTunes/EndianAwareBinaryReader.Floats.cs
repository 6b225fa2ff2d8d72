using System;

namespace Syromex.iTunes {
	public partial class EndianAwareBinaryReader {
		/// <summary>Decodes the 8 bytes at startIndex, in the given byte order, as an IEEE double.</summary>
		public static double ReadDouble(byte[] buffer, int startIndex, Endian endian) {
			return BitConverter.Int64BitsToDouble(ReadInt64(buffer, startIndex, endian));
		}

		/// <summary>Decodes the 4 bytes at startIndex, in the given byte order, as an IEEE float.</summary>
		public static float ReadSingle(byte[] buffer, int startIndex, Endian endian) {
			return BitConverter.ToSingle(BitConverter.GetBytes(ReadInt32(buffer, startIndex, endian)), 0);
		}
	}
}
