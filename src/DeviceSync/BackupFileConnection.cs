/*
 * Presents a backup file on disk as a virtual device connection, so the rest of the code can
 * connect to it the way it connects to a device. Readiness and the prepare check both depend on
 * the backup file path being non-empty and the file existing. Connecting runs the device info load
 * task under the caller's parent task.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection;
using System.IO;

namespace DeviceSync
{
    using ZALRELIN.Device.BlackBerry;

    class BackupFileConnection : ZALRELIN.Device.Connection.VirtualDeviceConnection
    {
        private MobileDevice m_Device;
        private BB10BackupFileInfo m_ConnectionInfo;

        /// <summary>
        /// The base receives a BackupDeviceBaseInfo built from the same file path that
        /// HasBackupFile later checks, along with the virtual backup-file mode.
        /// </summary>
        public BackupFileConnection(MobileDevice device, BB10BackupFileInfo info)
            : base(new BackupDeviceBaseInfo(info.FilePath), DeviceConnectionMode.MODE_VIRTUAL_BACKUPFILE)
        {
            m_Device = device;
            m_ConnectionInfo = info;
        }

        #region VirtualDeviceConnection 成员

        /// <summary>
        /// Connecting runs the device info's load task. The status becomes CONNECTED only if that
        /// task succeeds.
        /// </summary>
        protected override bool DoConnect(IAsyncTaskExecution parentTask, DeviceConnectionToStatus toStatus, IntPtr wndOwner, ConnectionOptions options)
        {
            bool ret = parentTask.ExecuteTask(m_Device.DeviceInfo.CreateLoadTask(null, null));
            if (ret)
            {
                Status = DeviceConnectionStatus.STATUS_CONNECTED;
            }
            return ret;
        }

        public override DeviceConnectPrepareStatus ConnectPrepareCheck()
        {
            // No pairing or device step is checked here. An existing file alone sets every prepare
            // flag at once.
            if (HasBackupFile)
            {
                return DeviceConnectPrepareStatus.READY | DeviceConnectPrepareStatus.DEVICEINFO_READY | DeviceConnectPrepareStatus.PAIRED | DeviceConnectPrepareStatus.BACKUPED;
            }
            return DeviceConnectPrepareStatus.NONE;
        }

        /// <summary>
        /// The expected state and options are not consulted. This returns at once with whether the
        /// file is present.
        /// </summary>
        protected override bool DoWaitReady(IAsyncTaskExecution task, WaitReadyState expectState, ConnectionOptions options)
        {
            return HasBackupFile;
        }
        #endregion

        public string BackupFilePath
        {
            get { return m_ConnectionInfo.FilePath; }
        }

        internal bool HasBackupFile
        {
            get
            {
                // A null or empty path counts as no file, so File.Exists is never asked about it.
                if (string.IsNullOrEmpty(m_ConnectionInfo.FilePath))
                {
                    return false;
                }
                return File.Exists(m_ConnectionInfo.FilePath);
            }
        }
    }
}
