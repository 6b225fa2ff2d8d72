namespace Syromex.iTunes
{
    public static partial class Util
    {
        /// <summary>
        /// The highest byte comes first, as in IntToString: 0x686F686D gives the bytes of "hohm".
        /// </summary>
        public static byte[] ToBytes(int value)
        {
            byte[] bytes = new byte[4];
            EndianAwareBinaryWriter.WriteInt(bytes, 0, value, Endian.Big);
            return bytes;
        }

        /// <summary>
        /// The reverse of ToBytes: the byte at offset is the highest.
        /// </summary>
        public static int ToInt32(byte[] bytes, int offset)
        {
            return EndianAwareBinaryReader.ReadInt32(bytes, offset, Endian.Big);
        }
    }
}
