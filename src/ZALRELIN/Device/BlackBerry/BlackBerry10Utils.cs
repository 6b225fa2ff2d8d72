/*
 * Locates extracted files whose names may have been stored with the wrong encoding, and picks and
 * prepares a folder for extracting files. FindFile searches a directory tree and then a "bb_bak"
 * backup tree, and uses ConvertFileName to repair names. GetUnzipDirPath builds a unique folder
 * per call under the root chosen by GetMaxFreeSpaceDisc. HasEnoughSpace checks a drive's free
 * space before writing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Tar;
using Microsoft.Win32;
using ZALRELIN.Tasks;
using ZALRELIN.Device;
using ZALRELIN.Common;
using ZALRELIN.Configuration;

namespace ZALRELIN.Device.BlackBerry
{
    public class BlackBerry10Utils
    {
        public static string DecompressDirName = "ZALRELIN-DECOMPRESS".ToLower();

        /// <summary>
        /// Returns the first file whose repaired name equals fileName, or an empty string if none
        /// matches in either tree.
        /// </summary>
        public static string FindFile(string dirPath, string fileName)
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(dirPath);
            FileInfo[] allFiles = directoryInfo.GetFiles("*", SearchOption.AllDirectories);
            string matchName = PrivateFindFile(allFiles, dirPath, fileName);

            if (string.IsNullOrEmpty(matchName))
            {
                // Fallback: a "bb_bak" directory under Path.GetDirectoryName(dirPath) is searched
                // only when the main tree has no match, and a missing backup directory means an
                // empty search.
                string dirName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(dirPath), "bb_bak");
                List<FileInfo> allFileInfo = new List<FileInfo>();
                DirectoryInfo backupDirectory = new DirectoryInfo(dirName);
                if (backupDirectory.Exists)
                {
                    allFileInfo.AddRange(backupDirectory.GetFiles("*", SearchOption.AllDirectories));
                }

                // An empty fixDirectory makes any corrected copy land beside the matched backup
                // file.
                matchName = PrivateFindFile(allFileInfo.ToArray(), string.Empty, fileName);
            }

            return matchName;
        }

        /// <summary>
        /// The first match wins. If the name on disk differs from its repaired form, the file is
        /// copied, overwriting any existing copy, to the repaired name, and that copy's path is
        /// returned so callers always get a path under the expected name.
        /// </summary>
        private static string PrivateFindFile(FileInfo[] allFileInfo, string fixDirectory, string findFileName)
        {
            foreach (FileInfo fileInfo in allFileInfo)
            {
                string validFileName = BlackBerry10Utils.ConvertFileName(fileInfo.Name);
                if (validFileName == findFileName)
                {
                    if (validFileName != fileInfo.Name)
                    {
                        if (string.IsNullOrEmpty(fixDirectory))
                        {
                            fixDirectory = System.IO.Path.GetDirectoryName(fileInfo.FullName);
                        } 

                        string newFileFullName = System.IO.Path.Combine(fixDirectory, validFileName);
                        System.IO.File.Copy(fileInfo.FullName, newFileFullName, true);
                        return newFileFullName;
                    }
                    else
                    {
                        return fileInfo.FullName;
                    }
                }
            }
            return string.Empty;
        }

        public static string ConvertFileName(string srcName)
        {
            // Code page 28591 is ISO-8859-1, which maps each char up to U+00FF to one byte.
            // Re-reading those bytes as UTF-8 restores names whose UTF-8 bytes were decoded as
            // Latin-1. Chars outside Latin-1 become '?'.
            byte[] rawBytes = Encoding.GetEncoding(28591).GetBytes(srcName);
            return Encoding.UTF8.GetString(rawBytes);
        }

        public static string GetUnzipDirPath(string bbbFilePath, bool hideDir)
        {
            string maxFreeRootDir = GetMaxFreeSpaceDisc();

            string dirPath = System.IO.Path.Combine(maxFreeRootDir, DecompressDirName);
            if (hideDir)
            {
                HideDirectory(dirPath);
            }

            // The timestamp has seven fractional-second digits, so separate calls get distinct
            // folders. The trailing separator marks the result as a directory.
            dirPath = System.IO.Path.Combine(dirPath, DateTime.Now.ToString("yyyyMMddHHmmssfffffff") + "\\");
            if (!OSUtils.IsWindows)
            {
                dirPath = dirPath.Replace("\\", "/");
            }
            else
            {
                dirPath = dirPath.Replace("/", "\\");
            }

            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }

            return dirPath;
        }

        public static void HideDirectory(string dir)
        {
            if (!Directory.Exists(dir))
            {
                return;
            }

            try
            {
                DirectoryInfo dinfo = new DirectoryInfo(dir);
                if ((dinfo.Attributes & FileAttributes.Hidden) == 0)
                {
                    dinfo.Attributes |= FileAttributes.Hidden;
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns the system drive root on Windows, such as "C:\\", and the app data path
        /// elsewhere. Free space is not measured.
        /// </summary>
        public static string GetMaxFreeSpaceDisc()
        {
            string zipCachePath = string.Empty;
            if (!OSUtils.IsWindows)
            {
                zipCachePath = BaseConfig.MyAppDataPath;
            }
            else
            {
                zipCachePath = new DirectoryInfo(Environment.SystemDirectory).Root.Name;
            }

            return zipCachePath;
        }

        private static string GetRootDirectory()
        {
            string zipCachePath = string.Empty;
            try
            {
                string defaultPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                // Reads the per-user AppData shell folder, using the special-folder path as the
                // default. Any exception leaves an empty string.
                zipCachePath = (string)Registry.GetValue("HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Shell Folders", "AppData", defaultPath);
            }
            catch { }

            return zipCachePath;
        }

        /// <summary>
        /// 判断磁盘指定文件所在盘是否有足够的空间
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="needSpace">单位byte</param>
        /// <returns></returns>
        public static bool HasEnoughSpace(string filePath, long needSpace)
        {
            string rootDir = Path.GetPathRoot(filePath);
             DriveInfo info = new DriveInfo(rootDir);
             long free = info.AvailableFreeSpace;
             // Keeps a 52428800-byte (50 MiB) reserve. With 104857600 bytes free, a 52428800-byte
             // request gives 52428800 > 52428800, which is false, so equality fails.
             if ((free - 52428800) > needSpace)
             {
                 return true;
             }

             return false;
        }
    }
}
