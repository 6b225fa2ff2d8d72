/*
 * Describes one backup package on disk and hands out a BackupDevice for it. File facts come from a
 * FileInfo for the path. The device is created on the first Device read and then cached. Delete
 * shuts that device down before removing the file. Encryption can only be detected once the device
 * exists, and the BlackBerry-specific members return fixed values.
 */
using System;
using System.IO;

using App.Backup.Internal;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.BlackBerry;
using ZALRELIN.Device.BlackBerry.Archive;
using ZALRELIN.Device.BlackBerry.Serialization;

namespace ZALRELIN.Device.BlackBerry.Archive
{
    /// <summary>
    /// 备份文件信息。
    /// </summary>
    public class BackupFileInfo : IBBBackupFileInfo, IBackupFileInfo
    {
        private FileInfo _fileInfo = null;
        private BackupDevice _tunnelDevice = null;

        public BackupFileInfo(String filePath)
        {
            // FileInfo caches the file's attributes once they are first read, so Length and
            // CreationTime can lag behind later changes to the file.
            _fileInfo = new FileInfo(filePath);
        }

        #region IBackupFileInfo 成员

        public string Name
        {
            get { return _fileInfo.Name; }
        }

        /// <summary>
        /// 备份包文件路径。
        /// </summary>
        public string FilePath
        {
            get { return _fileInfo.FullName;}
        }

        /// <summary>
        /// 备份时间。
        /// </summary>
        public DateTime CreationTime
        {
            get { return _fileInfo.CreationTime; }
        }

        /// <summary>
        /// 删除本地备份文件。
        /// </summary>
        public void Delete()
        {
            // The device is closed and disposed, then dropped, so a later Device read builds a
            // fresh BackupDevice.
            if (_tunnelDevice != null)
            {
                _tunnelDevice.CloseDevice();
                _tunnelDevice.Dispose();
                _tunnelDevice = null;
            }

            // The file is deleted whether or not a device was ever created.
            FileUtils.SafeDeleteFile(_fileInfo.FullName, 3);
        }

        /// <summary>
        /// 数据通路设备对象。
        /// </summary>
        public IMobileDevice Device
        {
            get
            {
                if (_tunnelDevice == null)
                {
                    _tunnelDevice = new BackupDevice(_fileInfo.FullName);
                }

                return _tunnelDevice;
            }
        }

        /// <summary>
        /// 备份数据是否经过加密处理。
        /// </summary>
        public bool IsEncryption
        {
            get
            {
                // Before Device has been read this returns false without opening the file; after
                // that it asks HasExtendedData, which creates the device's file manager if needed.
                if (_tunnelDevice != null)
                {
                    return _tunnelDevice.FileManager.HasExtendedData;
                }
                return false;
            }
        }

        #endregion

        #region IBBBackupFileInfo 成员

        public long PackageSize
        {
            // FileInfo.Length throws FileNotFoundException when the package file no longer exists.
            get { return _fileInfo.Length; }
        }

        public bool IsBB10Packet
        {
            get { return false; }
        }

        public string BlackBerryId
        {
            get { return String.Empty; }
        }

        public string DevicePin
        {
            get { return String.Empty; }
        }

        public bool Decompressed
        {
            get { return true; }
        }

        #endregion
    }
}
