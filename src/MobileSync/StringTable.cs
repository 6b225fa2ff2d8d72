/*
 * Loads a byte table once, in the static constructor, from BackupStreamCodec.DecodeWithFallback
 * over an embedded resource whose name is stored Base64-encoded. GetString then reads
 * length-prefixed UTF-16 strings from it by byte offset and interns each one.
 */
using System;
using System.Reflection;
using System.Text;


namespace MobileSync
{
    internal class StringTable
    {
        internal static readonly byte[] data;
        static StringTable()
        {
            if (StringTable.data == null)
            {
                StringTable.data = BackupStreamCodec.DecodeWithFallback(97, Assembly.GetExecutingAssembly().GetManifestResourceStream(Encoding.UTF8.GetString(Convert.FromBase64String("QmFja3VwRGV2aWNlJA=="))));
            }
        }
        public StringTable()
        {
        }
        internal static string GetString(int index)
        {
            int num;
            // The first byte sets the prefix width. High bit clear means a one-byte length (0x0A
            // gives 10 bytes, five characters); top bits 10 mean two bytes with bit 7 masked off;
            // top bits 11 mean four bytes with both top bits masked.
            if ((StringTable.data[index] & 128) == 0)
            {
                num = (int)StringTable.data[index++];
            }
            else
            {
                if ((StringTable.data[index] & 64) == 0)
                {
                    num = (((int)StringTable.data[index] & -129) << 8 | (int)StringTable.data[index + 1]);
                    index += 2;
                }
                else
                {
                    num = (((int)StringTable.data[index] & -193) << 24 | (int)StringTable.data[index + 1] << 16 | (int)StringTable.data[index + 2] << 8 | (int)StringTable.data[index + 3]);
                    index += 4;
                }
            }
            // A zero length returns the empty string without reading any text.
            if (num < 1)
            {
                return string.Empty;
            }
            string @string = Encoding.Unicode.GetString(StringTable.data, index, num);
            return string.Intern(@string);
        }
    }
}
