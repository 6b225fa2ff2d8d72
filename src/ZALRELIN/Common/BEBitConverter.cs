using System;
using System.IO;
using System.Text;

namespace ZALRELIN.Common
{
    /// <summary>
    /// Big-endian (network order) conversions.
    /// </summary>
    public static class BEBitConverter
    {
        public static byte[] GetBytes(uint value)
        {
            return GetBytes(value, 4);
        }

        /// <summary>
        /// The low <paramref name="size"/> bytes of the value, most significant first.
        /// </summary>
        public static byte[] GetBytes(ulong value, int size)
        {
            byte[] bytes = new byte[size];
            GetBytes(value, bytes, 0, size);
            return bytes;
        }

        public static void GetBytes(ulong value, byte[] buffer, int offset, int size)
        {
            for (int i = size - 1; i >= 0; i--, value >>= 8)
                buffer[offset + i] = (byte)value;
        }
    }

    /// <summary>
    /// A BinaryWriter that writes numbers big-endian.
    /// </summary>
    public class BEBinaryWriter : BinaryWriter
    {
        public BEBinaryWriter(Stream output, Encoding encoding)
            : base(output, encoding)
        {
        }

        private void WriteReversed(byte[] bytes)
        {
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            OutStream.Write(bytes, 0, bytes.Length);
        }

        public override void Write(short value) { WriteReversed(BitConverter.GetBytes(value)); }
        public override void Write(ushort value) { WriteReversed(BitConverter.GetBytes(value)); }
        public override void Write(int value) { WriteReversed(BitConverter.GetBytes(value)); }
        public override void Write(uint value) { WriteReversed(BitConverter.GetBytes(value)); }
        public override void Write(long value) { WriteReversed(BitConverter.GetBytes(value)); }
        public override void Write(ulong value) { WriteReversed(BitConverter.GetBytes(value)); }
        public override void Write(float value) { WriteReversed(BitConverter.GetBytes(value)); }
        public override void Write(double value) { WriteReversed(BitConverter.GetBytes(value)); }
    }
}
