/*
 * Static entry points for backup files: it collects the configured backup directories and the
 * files inside them, and builds new backup paths and BackupMobileDevice instances. New paths join
 * the configured latest directory with a display name, "+BackupGuid", a 14-digit local timestamp
 * and ".GPSBMS", after invalid file-name characters are replaced. Encryption uses the configured
 * default key when enabled, and an empty password otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Configuration;

namespace ZALRELIN.Device.Backup.Archive
{
    public static class BackupFileManager
    {
        public static BackupDiretoryInfo[] GetDiretories()
        {
            List<BackupDiretoryInfo> directoryInfos = new List<BackupDiretoryInfo>();
            
            // Makes one BackupDiretoryInfo per configured path, in configuration order; missing
            // directories are not filtered here and simply list no files.
            string[] paths = BaseConfig.Instance.Backup.BackupDirectories;
            foreach (string path in paths)
            {
                directoryInfos.Add(new BackupDiretoryInfo(path));
            }
            return directoryInfos.ToArray();
        }

        public static IBackupFileInfo[] GetFiles()
        {
            List<IBackupFileInfo> fileInfos = new List<IBackupFileInfo>();
            // Concatenates results directory by directory, in configuration order.
            BackupDiretoryInfo[] directories = GetDiretories();
            foreach (BackupDiretoryInfo info in directories)
            {
                fileInfos.AddRange(info.GetFiles());
            }
            return fileInfos.ToArray();
        }

        public static IBackupFileInfo[] GetFiles(string diretory)
        {
            BackupDiretoryInfo diretoryInfo = new BackupDiretoryInfo(diretory);
            return diretoryInfo.GetFiles();
        }

        public static IBackupFileInfo[] GetFiles(string[] diretorys)
        {
            List<IBackupFileInfo> fileInfos = new List<IBackupFileInfo>();
            // Each entry is listed independently, so a directory given twice contributes its files
            // twice.
            foreach (string directory in diretorys)
            {
                IBackupFileInfo[] infos = GetFiles(directory);
                if (infos != null)
                {
                    fileInfos.AddRange(infos);
                }
            }
            return fileInfos.ToArray();
        }

        /// <summary>
        /// 获取备份文件信息
        /// </summary>
        /// <param name="sourceDevice"></param>
        /// <returns></returns>
        public static IBackupFileInfo CreateBackupFileInfo(Device.IMobileDevice sourceDevice)
        {
            // Builds only the info object, in Backup mode; no device is created or connected here.
            string path = GetBackupFilePath(sourceDevice);            
            return new BackupFileInfo(path,BackupRestoreMode.Backup);
        }

        /// <summary>
        /// 备份设备 (新建备份文件的构建备份设备方式)
        /// </summary>
        /// <param name="sourceDevice"></param>
        /// <returns></returns>
        public static IMobileDevice CreateDevice(IMobileDevice sourceDevice)
        {
            string backupFilePath = GetBackupFilePath(sourceDevice);            
            string password = BaseConfig.Instance.Backup.IsEncryptBackupFile ? 
                BaseConfig.Instance.System.DefaultEncryptKey : string.Empty;
            MobileSync.BackupMobileDevice mobileDevice =
                new MobileSync.BackupMobileDevice(backupFilePath, password, BackupRestoreMode.Backup);
            // This overload connects before returning.
            mobileDevice.Connect();
            return mobileDevice;
        }

        /// <summary>
        /// 备份设备
        /// </summary>
        /// <param name="path"></param>
        /// <param name="password"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        public static IMobileDevice CreateDevice(string path,string password,BackupRestoreMode mode)
        {
            // Unlike the other overloads, this one uses the path as given, with no naming or
            // character replacement, and does not call Connect.
            return new MobileSync.BackupMobileDevice(path, password, mode);            
        }

        /// <summary>
        /// 新建备份设备
        /// </summary>
        /// <param name="displayName"></param>
        /// <returns></returns>
        public static IMobileDevice CreateDevice(string displayName)
        {
            // Follows the same naming rule as GetBackupFilePath, but from a plain display name.
            // The timestamp has one-second resolution, so two calls in the same second with the
            // same name produce the same path.
            string backupFileName = displayName + "+BackupGuid" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".GPSBMS";
            //固化备份文件全路径
            string backupFilePath = System.IO.Path.Combine(
                BaseConfig.Instance.Backup.LastestDiretory,
                ReplaceFileNameInvalidChars(backupFileName)
                );
            //备份文件加密
            string password = BaseConfig.Instance.Backup.IsEncryptBackupFile ?
                BaseConfig.Instance.System.DefaultEncryptKey : string.Empty;
            //构建备份文件
            MobileSync.BackupMobileDevice targetDevice =
                new MobileSync.BackupMobileDevice(backupFilePath, password, BackupRestoreMode.Backup);
            targetDevice.Connect();
            return targetDevice;
        }
        /// <summary>
        /// 获取备份文件路径
        /// </summary>
        /// <param name="sourceDevice"></param>
        /// <returns></returns>
        public static string GetBackupFilePath(Device.IMobileDevice sourceDevice)
        {
            // The yyyyMMddHHmmss stamp puts the most significant units first, so backups sharing a
            // display name sort by time when sorted by name.
            string backupFileName = sourceDevice.DeviceInfo.DisplayName
                + "+BackupGuid"
                + DateTime.Now.ToString("yyyyMMddHHmmss")
                + ".GPSBMS";

            //固化备份文件全路径
            return System.IO.Path.Combine(
                BaseConfig.Instance.Backup.LastestDiretory,
                ReplaceFileNameInvalidChars(backupFileName)
                );           
        }

        /// <summary>
        /// 替换目录名称中的非法字符
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        static string ReplaceFileNameInvalidChars(string fileName)
        {            
            // Passes a space as the replacement character; the whole name, extension included,
            // goes through it.
            return PathUtils.ReplaceFileNameInvalidChars(fileName, ' ');
        }


    }
}
