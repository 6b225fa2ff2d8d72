using System;
using System.IO;

using ZALRELIN.Device;

namespace App.Backup.Internal
{
    internal class BackupDeviceBaseInfo : DeviceBaseInfo, IBackupDeviceBaseInfo
    {
        /// <summary>
        /// The backup path doubles as the device Id; every other identity field is empty and the
        /// kind is fixed to App.Embedded.PlatformKind.Backup.
        /// </summary>
        public BackupDeviceBaseInfo(String path)
            : base(path, String.Empty, String.Empty, String.Empty, String.Empty,
                String.Empty,
                App.Embedded.PlatformKind.Backup, String.Empty, String.Empty, false)
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #region IBackupDeviceInfo 成员

        /// <summary>
        /// 备份数据的磁盘路径。
        /// </summary>
        public String Path
        {
            // Path reads back the Id given to the constructor; it cannot be reassigned.
            get { return this.Id; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// 备份时间。
        /// </summary>
        public DateTime AddedTime
        {
            // Both times come from the file system on each read, so they follow the archive file
            // if it is touched or replaced.
            get { return File.GetCreationTime(this.Path); }
        }

        /// <summary>
        /// 备份最后修改时间。
        /// </summary>
        public DateTime ModifiedTime
        {
            get { return File.GetLastWriteTime(this.Path); }
        }

        #endregion
    }
}
