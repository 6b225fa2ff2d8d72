using System;
using System.Drawing;
using ZALRELIN.Device;
using ZALRELIN.Device.BlackBerry;

namespace DeviceSync
{
    /// <summary>
    /// A decrypted BB10 backup as a read-only device. Its data is read from the backup's unpacked
    /// folder (the packet's UnzipDirPath) once its connection is connected; the managers and readers
    /// are made on first use.
    /// </summary>
    internal class MobileDevice : IMobileDevice
    {
        private BB10BackupFileInfo backupFile;
        private BackupFileConnection connection;
        private BackupDeviceInfo deviceInfo;
        private ContactSyncManager contactManager;
        private SmsManager smsManager;
        private CallManager callManager;
        private CalendarSyncManager calendarManager;
        private PhotoManager photoManager;
        private MusicManager musicManager;
        private VideoManager videoManager;
        private StorageSpaceSet storageInfos;
        private SimSmsDB messageService;
        private CalendarDB calendarDB;
        private MVPWCollectHelper mediaStore;

        public MobileDevice(BB10BackupFileInfo backupFile)
        {
            this.backupFile = backupFile;
            this.connection = new BackupFileConnection(this, backupFile);
        }

        public void Dispose()
        {
            connection.Dispose();
        }

        /// <summary>
        /// The backup file's name, e.g. "phone.bbb".
        /// </summary>
        public string BackupName
        {
            get { return backupFile.Name; }
        }

        /// <summary>
        /// The folder the backup was unpacked and decrypted into; null until it is decrypted.
        /// </summary>
        public string WorkspacePath
        {
            get { return backupFile.UnzipDirPath; }
        }

        public VersionKind VersionKind
        {
            get { return backupFile.ReadKind; }
        }

        /// <summary>
        /// True once the connection is connected; until then the managers read nothing.
        /// </summary>
        public bool IsConnected
        {
            get { return connection.Status == DeviceConnectionStatus.Connected; }
        }

        public IDeviceBaseInfo ConnectionInfo
        {
            get { return connection.DeviceInfo; }
        }

        /// <summary>
        /// The photos, music and videos found in the unpacked backup.
        /// </summary>
        public MVPWCollectHelper MediaStore
        {
            get
            {
                if (mediaStore == null)
                    mediaStore = new MVPWCollectHelper(WorkspacePath);
                return mediaStore;
            }
        }

        /// <summary>
        /// The message threads of the backup's messages database.
        /// </summary>
        public SimSmsDB MessageService
        {
            get
            {
                if (messageService == null)
                    messageService = new SimSmsDB(WorkspacePath);
                return messageService;
            }
        }

        /// <summary>
        /// The calendars and events of the backup's calendar database.
        /// </summary>
        public CalendarDB CalendarDB
        {
            get
            {
                if (calendarDB == null)
                    calendarDB = new CalendarDB(WorkspacePath, VersionKind);
                return calendarDB;
            }
        }

        #region IMobileDevice

        IDeviceConnection IMobileDevice.Connection
        {
            get { return connection; }
        }

        public DeviceCapacitabilities Capacitabilities
        {
            get
            {
                return DeviceCapacitabilities.Contact | DeviceCapacitabilities.Sms | DeviceCapacitabilities.CallLog | DeviceCapacitabilities.Calendar
                    | DeviceCapacitabilities.Photo | DeviceCapacitabilities.Music | DeviceCapacitabilities.Video;
            }
        }

        public BackupDeviceInfo DeviceInfo
        {
            get
            {
                if (deviceInfo == null)
                    deviceInfo = new BackupDeviceInfo(this);
                return deviceInfo;
            }
        }

        IDeviceInfo IMobileDevice.DeviceInfo
        {
            get { return DeviceInfo; }
        }

        public IContactManager ContactManager
        {
            get
            {
                if (contactManager == null)
                    contactManager = new ContactSyncManager(this, WorkspacePath);
                return contactManager;
            }
        }

        public ISmsManager SmsManager
        {
            get
            {
                if (smsManager == null)
                    smsManager = new SmsManager(this);
                return smsManager;
            }
        }

        public ICallManager CallManager
        {
            get
            {
                if (callManager == null)
                    callManager = new CallManager(this, WorkspacePath);
                return callManager;
            }
        }

        public ICalendarManager CalendarManager
        {
            get
            {
                if (calendarManager == null)
                    calendarManager = new CalendarSyncManager(this);
                return calendarManager;
            }
        }

        public IPhotoManager PhotoManager
        {
            get
            {
                if (photoManager == null)
                    photoManager = new PhotoManager(this);
                return photoManager;
            }
        }

        public IMusicManager MusicManager
        {
            get
            {
                if (musicManager == null)
                    musicManager = new MusicManager(this);
                return musicManager;
            }
        }

        public IVideoManager VideoManager
        {
            get
            {
                if (videoManager == null)
                    videoManager = new VideoManager(this);
                return videoManager;
            }
        }

        public IStorageSpaceInfos StorageInfos
        {
            get
            {
                if (storageInfos == null)
                    storageInfos = new StorageSpaceSet(this);
                return storageInfos;
            }
        }

        public bool IsStorageExists
        {
            get { return true; }
        }

        /// <summary>
        /// A backup has no files, apps, media library, settings, statistics or services of its own.
        /// </summary>
        public IFileManager FileManager
        {
            get { return null; }
        }

        public IAppManager AppManager
        {
            get { return null; }
        }

        public IMediaLibManager MediaManager
        {
            get { return null; }
        }

        public IDaemonManager DaemonManager
        {
            get { return null; }
        }

        public IDeviceSettings Settings
        {
            get { return null; }
        }

        public IDataStatistics Statistics
        {
            get { return null; }
        }

        public Bitmap GetScreenshot()
        {
            return null;
        }

        #endregion
    }
}
