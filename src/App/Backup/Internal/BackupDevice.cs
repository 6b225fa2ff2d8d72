/*
 * Presents a backup file as a mobile device. The constructor builds a BackupDeviceConnection for
 * the file path, and ConnectSync runs that connection's connect task to completion. The file
 * manager and the supported feature managers are created on first access from this device, then
 * cached for its lifetime. CloseDevice closes the file manager's archive. Features a backup cannot
 * provide either return null or throw NotSupportedException.
 */
using System;

using ZALRELIN.Device;

namespace App.Backup.Internal
{
    /// <summary>
    /// 备份数据连接通路
    /// </summary>
    internal class BackupDevice : IMobileDevice, IDisposable
    {
        // 备份文件数据通路连接
        private BackupDeviceConnection _connection;
        private BackupFileManager _fileManager = null;
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
            }
        }
        public BackupDevice(String backupFilePath)
        {
            // The connection keeps this device so its connect step can run the DeviceInfo load
            // task.
            _connection = new BackupDeviceConnection(this, backupFilePath);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public bool ConnectSync()
        {
            // Blocks until the connect task ends and returns WaitDone's result; it asks for the
            // Connected status with no owner window, options, callback or user state.
            IAsyncTask task = _connection.BeginConnect(DeviceConnectionToStatus.Connected, IntPtr.Zero, ConnectionOptions.None, null, null);
            return task.WaitDone();
        }

        public bool CloseDevice()
        {
            // Reading FileManager creates the file manager if none exists yet, so closing a device
            // that never read data still builds one before closing its archive.
            this.FileManager.CloseArchive();
            return true;
        }

        public System.Drawing.Bitmap GetScreenshot()
        {
            // A backup file has no screen, so callers always get null.
            return null;
        }

        public BackupDeviceConnection BackupConnection
        {
            get { return _connection; }
        }

        IDeviceConnection IMobileDevice.Connection
        {
            get { return _connection; }
        }

        internal BackupFileManager FileManager
        {
            get
            {
                // Built on first read and then reused, so every caller shares one
                // BackupFileManager bound to the connection's DevicePath.
                if (_fileManager == null)
                {
                    _fileManager = new BackupFileManager(this, _connection.DevicePath);
                }
                return _fileManager;
            }
        }

        #region Unsupported interface

        public IAppManager AppManager
        {
            get { return null; }
        }

        public ICalendarManager CalendarManager
        {
            get { return null; }
        }

        private BackupCallManager _CallManager = null;
        public ICallManager CallManager
        {
            get
            {
                if (_CallManager == null)
                {
                    // Same lazy pattern as the other managers: one instance per device, created on
                    // first read and kept in its field.
                    _CallManager = new BackupCallManager(this);
                }
                return _CallManager;
            }
        }

        /// <summary>
        /// These flags must match the members that actually return data; Statistics and Settings
        /// throw and so are not advertised.
        /// </summary>
        public DeviceCapacitabilities Capacitabilities
        {
            get { return DeviceCapacitabilities.IfNotifyAppRunning | DeviceCapacitabilities.StorageInfos; }
        }

        private MobileContactManager _ContactManager = null;
        public IContactManager ContactManager
        {
            get
            {
                if (_ContactManager == null)
                {
                    _ContactManager = new MobileContactManager(this);
                }
                return _ContactManager;
            }
        }

        public IDaemonManager DaemonManager
        {
            get { return null; }
        }

        private BlackBerryDeviceInfo _deviceInfo;
        IDeviceInfo IMobileDevice.DeviceInfo
        {
            get { return this.DeviceInfo; }
        }

        public BlackBerryDeviceInfo DeviceInfo
        {
            get
            {
                if (_deviceInfo == null)
                {
                    // One cached instance serves both this property and the explicit
                    // IMobileDevice.DeviceInfo, so the connection's load task and later readers
                    // see the same object.
                    _deviceInfo = new BlackBerryDeviceInfo(this);
                }
                return _deviceInfo;
            }
        }

        IFileManager IMobileDevice.FileManager
        {
            // Unlike the internal FileManager property, this returns the field as it is, so it
            // stays null until the internal property has been read once.
            get { return _fileManager; }
        }

        public bool IsStorageExists
        {
            // Reports storage as present without checking that the backup file exists.
            get { return true; }
        }

        public IMediaLibManager MediaManager
        {
            // Unlike the managers that return null, this one throws, as do Statistics and
            // Settings, so callers must handle NotSupportedException here.
            get { throw new NotSupportedException(); }
        }

        public IMusicManager MusicManager
        {
            get { return null; }
        }

        private PhotoManager _photoMgr = null;
        public IPhotoManager PhotoManager
        {
            get
            {
                if (_photoMgr == null)
                {
                    _photoMgr = new PhotoManager(this);
                }
                return _photoMgr;
            }
        }

        private SmsManager _SmsManager = null;
        public ISmsManager SmsManager
        {
            get
            {
                if (_SmsManager == null)
                {
                    _SmsManager = new SmsManager(this);
                }
                return _SmsManager;
            }
        }

        public IDataStatistics Statistics
        {
            get { throw new NotSupportedException(); }
        }

        private MobileStorageDevice _StorageInfos = null;
        public IStorageSpaceInfos StorageInfos
        {
            get
            {
                if (_StorageInfos == null)
                {
                    _StorageInfos = new MobileStorageDevice(this);
                }
                return _StorageInfos;
            }
        }

        public IVideoManager VideoManager
        {
            get { return null; }
        }

        public IDeviceSettings Settings
        {
            get { throw new NotSupportedException(); }
        }

        #endregion
    }
}
