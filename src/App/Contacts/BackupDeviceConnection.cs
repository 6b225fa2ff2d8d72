/*
 * Presents an iTunes backup folder as a device connection: readiness depends on the backup folder
 * existing, connecting runs the device's detail-load task, and the iOS version is read from the
 * backup manifest with a 7.0 fallback. The backup info given at construction is shared by the
 * readiness check, ProductVersion and callers of BackupInfo.
 */
using System;
using System.IO;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.iTunesBackup;

namespace App.Contacts
{
    /// <summary>
    /// virtual connection to a device stored as an iTunes backup folder
    /// </summary>
    class BackupDeviceConnection : VirtualDeviceConnection
    {
        private BackupMobileDevice m_device;
        private BackupDiretoryInfo m_backupInfo;
        private Version m_productVersion;

        public BackupDeviceConnection(BackupMobileDevice device, BackupDiretoryInfo backupInfo)
            : base(null, DeviceConnectionMode.iTunesBackup)
        {
            m_device = device;
            m_backupInfo = backupInfo;
        }

        /// <summary>
        /// Returns AllReady only when FilePath is non-empty and names an existing directory; an
        /// empty path or a missing folder both give Unknown.
        /// </summary>
        public override DeviceConnectPrepareStatus ConnectPrepareCheck()
        {
            if (!string.IsNullOrEmpty(m_backupInfo.FilePath))
            {
                if (Directory.Exists(m_backupInfo.FilePath))
                {
                    return DeviceConnectPrepareStatus.AllReady;
                }
            }
            return DeviceConnectPrepareStatus.Unknown;
        }

        /// <summary>
        /// Status becomes Connected and the Connected event fires only when the load task succeeds,
        /// in that order so handlers already see the new status; on failure nothing changes and
        /// false is returned.
        /// </summary>
        protected override bool DoConnect(IAsyncTaskExecution task, DeviceConnectionToStatus toStatus, IntPtr wndOwner, ConnectionOptions options)
        {
            bool result = task.ExecuteTask(m_device.DeviceDetails.CreateLoadTask(null, null));
            if (result)
            {
                base.Status = DeviceConnectionStatus.Connected;
                this.OnConnected(EventArgs.Empty);
            }
            return result;
        }

        public BackupDiretoryInfo BackupInfo
        {
            get { return m_backupInfo; }
        }

        /// <summary>
        /// A non-empty manifest ProductVersion such as "8.1" is parsed on every read; otherwise the
        /// last parsed value is returned, or 7.0 if none was ever parsed.
        /// </summary>
        public Version ProductVersion
        {
            get
            {
                if (BackupInfo.MainFest != null)
                {
                    if (BackupInfo.MainFest.Lockdown != null)
                    {
                        if (!string.IsNullOrEmpty(BackupInfo.MainFest.Lockdown.ProductVersion))
                        {
                            m_productVersion = new Version(BackupInfo.MainFest.Lockdown.ProductVersion);
                            return m_productVersion;
                        }
                    }
                }
                if (m_productVersion == null)
                {
                    m_productVersion = new Version(7, 0);
                }
                return m_productVersion;
            }
        }
    }
}
