namespace App.Contacts
{
    internal partial class EndianConverter
    {
        /// <summary>
        /// Two bytes, least significant first, as the int overload gives four.
        /// </summary>
        public static byte[] ToLittleEndianBytes(ushort ival)
        {
            return new byte[] { (byte)(ival & 255), (byte)(ival >> 8) };
        }

        /// <summary>
        /// Eight bytes, least significant first.
        /// </summary>
        public static byte[] ToLittleEndianBytes(long ival)
        {
            var bytes = new byte[8];
            for (var i = 0; i < 8; i++)
            {
                bytes[i] = (byte)((ival >> (8 * i)) & 255);
            }
            return bytes;
        }
    }
}
