using System.IO;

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
    }
}
