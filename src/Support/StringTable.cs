/*
 * Loads an embedded resource once, decodes it into a byte array, and serves length-prefixed UTF-16
 * strings from it by byte offset, interning each result.
 */
using System;
using System.Reflection;
using System.Text;

namespace Support
{
    class StringTable
    {
        internal static readonly byte[] StringData;

        static StringTable()
        {
            if (StringTable.StringData == null)
            {
                string resourceName = "U0VBbmRyb2lkRGV2aWNlJA==";
                byte[] resourceNameBytes = System.Convert.FromBase64String(resourceName);
                resourceName = System.Text.Encoding.UTF8.GetString(resourceNameBytes, 0, resourceNameBytes.Length);
                // The resource name is stored Base64-encoded and decoded as UTF-8 before lookup,
                // and the stream is then handed to StringTableDecoder with a fixed numeric
                // argument.
                System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
                StringTable.StringData = StringTableDecoder.Decode(97L, stream);
            }
        }

        internal static string GetString(int offset)
        {
            int length = 0;
            // The first byte picks the prefix width. With the high bit clear it is a 1-byte length
            // up to 127; with top bits 10 it is a 2-byte, 14-bit length; with 11 it is a 4-byte,
            // 30-bit length. For example, 0x81 0x04 yields 260 bytes of text starting at offset+2.
            if ((StringTable.StringData[offset] & 0x80) == 0)
            {
                length = StringTable.StringData[offset];
                offset++;
            }
            else if ((StringTable.StringData[offset] & 0x40) == 0)
            {
                length = (StringTable.StringData[offset] & 0x7F) << 8;
                length |= StringTable.StringData[offset + 1];
                offset = offset + 2;
            }
            else
            {
                length = (StringTable.StringData[offset] & 0x3F) << 24;
                length |= StringTable.StringData[offset + 1] << 16;
                length |= StringTable.StringData[offset + 2] << 8;
                length |= StringTable.StringData[offset + 3];
                offset = offset + 4;
            }
            if (length < 1)
                return string.Empty;
            // Length counts bytes, so 260 bytes decode as 130 UTF-16 characters.
            string result = System.Text.Encoding.Unicode.GetString(StringTable.StringData, offset, length);
            return string.Intern(result);
        }
    }
}
