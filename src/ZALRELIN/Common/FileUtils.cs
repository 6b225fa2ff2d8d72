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
        /// Deletes a file with up to tryCount attempts, half a second apart; true when the file is gone.
        /// </summary>
        public static bool SafeDeleteFile(string filePath, int tryCount)
        {
            for (int i = 1; ; i++)
            {
                if (SafeDeleteFile(filePath))
                    return true;
                if (i >= tryCount)
                    return false;
                System.Threading.Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Shows the file in the desktop's file browser (the Finder on the Mac); errors are logged.
        /// </summary>
        public static void ExplorerFile(string filePath)
        {
            try
            {
                if (OSUtils.IsMacOSX)
                    System.Diagnostics.Process.Start("open", "-R \"" + filePath + "\"");
                else
                    System.Diagnostics.Process.Start("xdg-open", "\"" + Path.GetDirectoryName(filePath) + "\"");
            }
            catch (Exception ex)
            {
                Loger.Write("Cannot show " + filePath, ex);
            }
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
