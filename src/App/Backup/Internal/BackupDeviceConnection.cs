/*
 * Acts as a tunnel-mode virtual connection to a backup file. Readiness depends only on the path
 * being set and the file existing. Connecting runs the owning device's DeviceInfo load task as a
 * subtask, and the connection is marked Connected only when that load succeeds.
 */
using System;

using ZALRELIN.Device;
using ZALRELIN.Device.Connection;

namespace App.Backup.Internal
{
    /// <summary>
    /// 历史备份数据包设备连接。
    /// </summary>
    internal class BackupDeviceConnection : VirtualDeviceConnection
    {
        private BackupDevice _tunnelDevice = null;
        private String _backupFilePath = String.Empty;

        public BackupDeviceConnection(BackupDevice tunnelDevice, String backupFilePath)
            : base(new BackupDeviceBaseInfo(backupFilePath), DeviceConnectionMode.Tunnel)
        {
            // The device is kept for DoConnect, which needs its DeviceInfo load task.
            _tunnelDevice = tunnelDevice;
            _backupFilePath = backupFilePath;
        }

        protected override bool DoConnect(IAsyncTaskExecution parentTask, DeviceConnectionToStatus toStatus, IntPtr wndOwner, ConnectionOptions options)
        {
            // The load runs inside the parent task, so a failed load makes the whole connect
            // return false and leaves Status unchanged.
            bool ret = parentTask.ExecuteTask(_tunnelDevice.DeviceInfo.CreateLoadTask(null, null));
            if (ret)
            {
                this.Status = DeviceConnectionStatus.Connected;
            }
            return ret;
        }

        public override DeviceConnectPrepareStatus ConnectPrepareCheck()
        {
            if (!this.IsFileAvailable)
            {
                return DeviceConnectPrepareStatus.TunnelNotFound;
            }
            else
            {
                return DeviceConnectPrepareStatus.Ready;
            }
        }

        protected override bool DoWaitReady(IAsyncTaskExecution task, WaitReadyState expectState, ConnectionOptions options)
        {
            // Whatever state is expected, it counts as reached once the backup file exists;
            // nothing else is waited for.
            return this.IsFileAvailable;
        }

        public String DevicePath
        {
            get { return _backupFilePath; }
        }

        internal bool IsFileAvailable
        {
            // An empty or null path returns false before the file system is touched.
            get { return !String.IsNullOrEmpty(_backupFilePath) && System.IO.File.Exists(_backupFilePath); }
        }
    }
}
