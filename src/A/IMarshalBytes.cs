/*
 * Loads a byte table once, from a manifest resource of the executing assembly unpacked by
 * IMarshalBytesLoader, and reads length-prefixed UTF-16 strings out of it by byte offset; the
 * static constructor fills the buffer before GetTickCountString can index it.
 */
using System;
using System.IO;

namespace A
{
    internal class IMarshalBytes
    {
        internal static readonly byte[] IMarshalBytesBuffer;

        static IMarshalBytes()
        {
            if (IMarshalBytesBuffer == null)
            { 
                string manifestResource = "TW9iaWxlRGV2aWNlJA==";

                // The resource name is kept base64-encoded and turned back into UTF-8 text before
                // the lookup.
                byte[] data = Convert.FromBase64String(manifestResource);
                manifestResource = System.Text.Encoding.UTF8.GetString(data, 0, data.Length);
                Stream data0 = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(manifestResource);
                IMarshalBytesBuffer = IMarshalBytesLoader.DivConstLoadStatic((long)0x0000000000000061, data0);
            }
        }

        internal static string GetTickCountString(int index)
        {
            int length = 0;
            // The top bits of the first byte set the prefix width: 0 gives a 1-byte length, 10 a
            // 2-byte length of 14 bits, 11 a 4-byte big-endian length of 30 bits; bytes 0x81 0x04
            // give 260 bytes of text starting two bytes later.
            if ((IMarshalBytesBuffer[index] & 0x80) == 0)
            {
                length = IMarshalBytesBuffer[index];
                index++;
            }
            else if ((IMarshalBytesBuffer[index] & 0x40) == 0)
            {
                length = (IMarshalBytesBuffer[index] & (~0x80)) << 8;
                length |= IMarshalBytesBuffer[index + 1];

                index += 2;
            }
            else
            {
                length = (IMarshalBytesBuffer[index] & (~0xC0)) << 24;
                length |= IMarshalBytesBuffer[index + 1] << 16;
                length |= IMarshalBytesBuffer[index + 2] << 8;
                length |= IMarshalBytesBuffer[index + 3];

                index += 4;
            }

            if (length < 1)
                return string.Empty;

            var result = System.Text.Encoding.Unicode.GetString(IMarshalBytesBuffer, index, length);
            // Interning makes repeated reads of the same offset return one shared string instance.
            return string.Intern(result);
        }
    }
}
