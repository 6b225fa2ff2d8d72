/*
 * Decodes an embedded resource into a byte table once, in the static constructor, and serves
 * strings out of that table by offset. ReadInternedString reads a big-endian length prefix at the
 * offset, decodes that many bytes as UTF-16 text and interns the result, so repeated reads of one
 * offset give the same string instance.
 */
namespace Embedded
{
    internal class StringResources
    {
        internal static readonly byte[] ResourceBytes;
        static StringResources()
        {
            if (ResourceBytes == null)
            {
                // The resource name is stored as Base64 and decoded to UTF-8 text before the
                // manifest lookup.
                string resourceName = "SU9TRGF0YWJhc2Uk";
                byte[] nameBytes = System.Convert.FromBase64String(resourceName);
                resourceName = System.Text.Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);
                System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
                ResourceBytes = EncryptedResourceReader.DecodeWithFallback(97L, stream);
            }
        }
        internal static string ReadInternedString(int
           index
           )
        {
            int length;
            // If the top bit is clear, a single byte holds the length, from 0 to 127.
            if ((ResourceBytes[index] & 128) == 0)
            {
                length = ResourceBytes[index++];
            }
            else if ((ResourceBytes[index] & 64) == 0)
            {
                length = (ResourceBytes[index] & -129) << 8;
                length |= ResourceBytes[(index+1)];
                index += 2;
            }
            else
            {
                // If the top two bits are 11, a 4-byte length follows with bits 7 and 6 cleared.
                length = (ResourceBytes[index] & -193) << 24;
                length |= ResourceBytes[(index+1)] << 16;
                length |= ResourceBytes[(index+2)] << 8;
                length |= ResourceBytes[(index+3)];
                index += 4;
            }
            if (length < 1)
            {
                return string.Empty;
            }
            // The length counts bytes, not characters, because it is passed as the byte count to
            // the UTF-16 decoder.
            string str = System.Text.Encoding.Unicode.GetString(ResourceBytes, index, length);
            return string.Intern(str);
        }
    }
}
