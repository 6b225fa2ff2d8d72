using System;
using System.IO;

namespace ZALRELIN.Common
{
    public static class FileUtils
    {
        /// <summary>
        /// Deletes a file, read-only or not; true when the file is gone. Errors are logged, not
        /// thrown.
        /// </summary>
        public static bool SafeDeleteFile(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.SetAttributes(filePath, FileAttributes.Normal);
                    File.Delete(filePath);
                }
                return !File.Exists(filePath);
            }
            catch (Exception ex)
            {
                Loger.Write("Cannot delete " + filePath, ex);
                return false;
            }
        }

        /// <summary>
        /// Tries the delete up to the given number of times, a moment apart, for a file another
        /// process still holds; true when the file is gone.
        /// </summary>
        public static bool SafeDeleteFile(string filePath, int tryCount)
        {
            for (int i = 0; i < tryCount; i++)
            {
                if (SafeDeleteFile(filePath))
                {
                    return true;
                }
                System.Threading.Thread.Sleep(100);
            }
            return false;
        }
    }

    public static class FileStreamHelper
    {
        public static void SetCreationTime(FileStream stream, DateTime time)
        {
            stream.Flush();
            File.SetCreationTime(stream.Name, time);
        }

        public static void SetLastWriteTime(FileStream stream, DateTime time)
        {
            stream.Flush();
            File.SetLastWriteTime(stream.Name, time);
        }
    }
}
