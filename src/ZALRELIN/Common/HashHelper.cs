using System.IO;
using System.Text;

namespace ZALRELIN.Common
{
    public static class HashHelper
    {
        /// <summary>
        /// The MD5 of a file's content as hex digits, upper or lower case.
        /// </summary>
        public static string ComputeFileMD5(string filePath, bool upperCase)
        {
            using (FileStream stream = File.OpenRead(filePath))
            {
                return stream.ComputeMD5(upperCase);
            }
        }

        /// <summary>
        /// The SHA1 of a text in the given encoding as hex digits, upper or lower case.
        /// </summary>
        public static string ComputeSHA1(string text, Encoding encoding, bool upperCase)
        {
            using (MemoryStream stream = new MemoryStream(encoding.GetBytes(text)))
            {
                return stream.ComputeSHA1(upperCase);
            }
        }

        /// <summary>
        /// The MD5 of a text in UTF-8 as lower-case hex digits.
        /// </summary>
        public static string ComputeUTF8StrMD5(string text)
        {
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(text)))
            {
                return stream.ComputeMD5(false);
            }
        }
    }
}
