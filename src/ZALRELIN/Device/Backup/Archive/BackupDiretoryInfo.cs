/*
 * Wraps one backup directory path and lists the files in it that match a pattern read from
 * StringTable. Each match is wrapped as a BackupFileInfo in Restore mode. The other members report
 * the directory's name, full path and creation time.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ZALRELIN.Device.Backup.Archive
{
    public class BackupDiretoryInfo
    {
        private string searchPattern = MobileSync.StringTable.GetString(596);
        private string backupPath = string.Empty;

        public BackupDiretoryInfo(string backupPath)
        {
            this.backupPath = backupPath;
        }

        public BackupFileInfo[] GetFiles()
        {
            List<BackupFileInfo> lstBackupFileInfo = new List<BackupFileInfo>();
            // A missing directory yields an empty array, not an exception.
            if (Directory.Exists(this.backupPath))
            {
                // Any exception is traced, and the files wrapped before it are still returned.
                try
                {
                    string[] files = Directory.GetFiles(this.backupPath, this.searchPattern);
                    if (files.Length > 0)
                    {
                        foreach (string path in files)
                        {
                            BackupFileInfo info = new BackupFileInfo(path, BackupRestoreMode.Restore);
                            lstBackupFileInfo.Add(info);
                        }
                    }
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine(e.Message);
                }
            }
            return lstBackupFileInfo.ToArray();
        }

        /// <summary>
        /// 备份目录名
        /// </summary>
        public string Name
        {
            // Path.GetFileName returns the text after the last separator, so a path ending in a
            // separator gives an empty name.
            get { return Path.GetFileName(this.backupPath); }
        }

        /// <summary>
        /// 备份目录全路径
        /// </summary>
        public string FilePath
        {
            get { return this.backupPath; }
        }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreationTime
        {
            get 
            {
                return Directory.GetCreationTime(this.backupPath);
            }           
        }
    }
}
