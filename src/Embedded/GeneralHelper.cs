/*
 * Static helpers produce random letter codes, integers and two-digit number strings, and pass
 * hashing, path and file calls straight through to shared utilities. Each random method builds its
 * own Random seeded from a new Guid's hash, so calls share no generator state.
 */
using System;
using System.Text;
using System.Data.SQLite;
using ZALRELIN.Common;

namespace Embedded
{
    static class GeneralHelper
    {
        static readonly char[] Letters = { 'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z' };

        public static bool ContainsMarker(string text)
        {
            // Null or empty text returns false without consulting the string resource.
            if (!string.IsNullOrEmpty(text))
            {
                if (text.Contains(StringResources.ReadInternedString(1)))
                {
                    return true;
                }
            }
            return false;
        }

        public static string RandomLetters()
        {
            var builder = new StringBuilder(4);
            var random = new Random(Guid.NewGuid().GetHashCode());
            for (int i = 0; i < 4; i++)
            {
                // Next excludes its upper bound, so index runs 0 to 25 and can reach every letter.
                int index = random.Next(0, Letters.Length);
                // Inserting at position i appends, because the builder already holds i characters.
                builder.Insert(i, (char)Letters.GetValue(index));
            }
            return builder.ToString();
        }

        public static long RandomLong()
        {
            Guid guid = Guid.NewGuid();

            Random random = new Random(guid.GetHashCode());
            long result = 0;

            // Each pass shifts everything left by 8 bits and then adds a value from 0 to 255.
            for (int i = 0; i < 8; i++)
            {
                result <<= 8;
                result += random.Next(int.MaxValue) % 256;
            }
            // The first byte ends in the top 8 bits, so a first value of 128 or more gives a
            // negative result.
            return result;
        }

        public static int RandomInt()
        {
            Guid guid = Guid.NewGuid();

            Random random = new Random(guid.GetHashCode());
            int result = 0;

            // Four bytes pack big-endian; for example 1, 2, 3, 4 give 0x01020304, which is
            // 16909060.
            for (int i = 0; i < 4; i++)
            {
                result <<= 8;
                result += random.Next(int.MaxValue) % 256;
            }
            return result;
        }

        public static string RandomNumberCode()
        {
            var random = new Random(Guid.NewGuid().GetHashCode());
            // The upper bound is exclusive, so number ranges 0 to 98; for example 7 takes the
            // resource 7 prefix and 42 takes the resource 4 prefix.
            int number = random.Next(0, 99);
            string code;
            if (number >= 10)
            {
                code = StringResources.ReadInternedString(4) + number;
            }
            else
            {
                code = StringResources.ReadInternedString(7) + number;
            }
            return code;
        }

        public static string Sha1Hash(string text)
        {
            // Hashes the UTF-16 bytes of the text, not UTF-8.
            return HashHelper.ComputeSHA1(text, System.Text.Encoding.Unicode, true);
        }
        public static string Md5Hash(string text)
        {
            return HashHelper.ComputeUTF8StrMD5(text);
        }
        public static string CombineUnixPath(string basePath, string relativePath)
        {
            return PathUtils.UnixCombine(basePath, relativePath);
        }

        /// <summary>
        /// Deletion is delegated entirely to FileUtils.SafeDeleteFile, with no path check here.
        /// </summary>
        public static void DeleteFileSafely(string filePath)
        {
            FileUtils.SafeDeleteFile(filePath);
        }
    }
}
