/*
 * Represents one phone reached over a USB connection and hands out its feature managers. The
 * constructor hooks the connection's final-connection step and builds the device info, contact,
 * SMS, storage and statistics objects at once. The file, photo, music and video managers are
 * created on first access, and the media ones all share the single file manager. The
 * final-connection handler selects the device through the connection's agent, loads its
 * information and marks the connection successful. Disposing the device, directly or from the
 * finalizer, disposes the connection once.
 */
using System;
using System.Drawing;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection;


namespace Contacts
{
    class MobileDevice : IMobileDevice, IDisposable
    {
        UsbMobileConnection connection;
        bool disposed;
        SymbianDeviceInfo devInfo;
        MobileStatistics statistics;

        ContactManager cm;
        SmsManager dm;
        DeviceFileManager fileManager;
        PhotoSyncManager photoManager;
        DeviceMusicSync musicManager;
        VideoSyncProvider videoManager;
        StorageSyncProvider storage;

        public MobileDevice(UsbMobileConnection conn)
        {
            this.connection = conn;

            // Removing the handler before adding it keeps this instance's handler attached exactly
            // once.
            this.connection.FinalConnection -= connection_FinalConnection;
            this.connection.FinalConnection += connection_FinalConnection;

            devInfo = new SymbianDeviceInfo(this, connection.DeviceInfo);
            cm = new ContactManager(this);
            dm = new SmsManager(this);
            storage = new StorageSyncProvider(this);
            statistics = new MobileStatistics(this);
        }

        ~MobileDevice()
        {
            if (!disposed)
            {
                Dispose();
            }
        }

        public void Dispose()
        {
            if (!disposed)
            {
                // The flag is set before the connection is disposed, so a later Dispose or the
                // finalizer does nothing.
                disposed = true;
                connection.Dispose();
            }
        }

        void connection_FinalConnection(object sender, ZALRELIN.Device.DeviceConnectionEventArgs e)
        {
            IAsyncTaskExecution task = e.Task;
            // Tries up to 30 rounds and pauses 3000 ms after each failed one, about 90 seconds of
            // waiting in all. A round succeeds only when the agent selects the device by id and
            // serial number and the device-info load task completes. Status is then set to
            // Successful and the handler returns. If every round fails, Status is left as it was.
            for (int i = 0; i < 30; ++i)
            {
                // Notify Complete: 80% -- 100%
                task.OnStepChanging(ResStringTable.DetectingDevice, TaskStep.ConnectDevice);

                // A cancelled task skips the attempt in that round but still sleeps before the
                // next round.
                if (!task.IsCancelled)
                {
                    if (connection.Agent.SelectDevice(devInfo.Id, devInfo.SerialNumber))
                    {
                        task.OnStepChanged(80, 0.1);

                        IAsyncTask loadTask = devInfo.Load(null, null);
                        if (task.ExecuteTask(loadTask,
                            ResStringTable.LoadingDeviceInformation, //工作状态信息
                            TaskStep.Complete, 0.2))
                        {
                            e.Status = DeviceConnectionStatus.Successful;
                            return;
                        }
                    }
                }

                task.Sleep(3000);
            }
        }

        public IDeviceConnection Connection
        {
            get
            {
                return this.connection;
            }
        }

        public DeviceCapacitabilities Capacitabilities
        {
            get
            {
                return DeviceCapacitabilities.Contact
                     | DeviceCapacitabilities.AppManagable
                     | DeviceCapacitabilities.FileManagable
                     | DeviceCapacitabilities.Photo
                     | DeviceCapacitabilities.Sms
                     | DeviceCapacitabilities.Memory | DeviceCapacitabilities.Card
                     ;
            }
        }

        public ICallManager CallManager
        {
            get
            {
                return null;
            }
        }

        public IContactManager ContactManager
        {
            get
            {
                return cm;
            }
        }

        public Bitmap GetScreenshot()
        {
            return null;
        }

        public IAppManager AppManager
        {
            get
            {
                return null;
            }
        }

        public IDaemonManager DaemonManager
        {
            get
            {
                return null;
            }
        }

        public SymbianDeviceInfo DeviceProfile { get { return this.devInfo; } }

        IDeviceInfo IMobileDevice.DeviceInfo
        {
            get { return devInfo; }
        }

        public IFileManager FileManager
        {
            get
            {
                // Created once and reused, so the video, music and photo managers all wrap this
                // one instance. The casts to DeviceFileManager in those getters match the only
                // type this getter creates.
                if (fileManager == null)
                {
                    fileManager = new DeviceFileManager(this);
                }

                return fileManager;
            }
        }

        public bool IsStorageExists
        {
            // Storage counts as present only when a card entry exists and its total is above zero;
            // a card that reports 0 is treated as absent.
            get { return this.StorageInfos.Card != null && this.StorageInfos.Card.Total > 0; }
        }

        public IVideoManager VideoManager
        {
            get
            {
                if (videoManager == null)
                {
                    videoManager = new VideoSyncProvider((DeviceFileManager)FileManager);
                }

                return videoManager;
            }
        }

        public IMusicManager MusicManager
        {
            get
            {
                if (musicManager == null)
                {
                    musicManager = new DeviceMusicSync(FileManager);
                }

                return musicManager;
            }
        }

        public IPhotoManager PhotoManager
        {
            get
            {
                if (photoManager == null)
                {
                    photoManager = new PhotoSyncManager((DeviceFileManager)FileManager);
                }

                return photoManager;
            }
        }

        public IMediaLibManager MediaManager
        {
            get
            {
                return null;
            }
        }

        public ISmsManager SmsManager
        {
            get { return dm; }
        }

        public IDataStatistics Statistics
        {
            get
            {
                // The constructor already sets this field, so this fallback runs only if the field
                // is null.
                if (statistics == null)
                {
                    statistics = new MobileStatistics(this);
                }

                return statistics;
            }
        }

        public IStorageSpaceInfos StorageInfos
        {
            get { return storage; }
        }

        public ICalendarManager CalendarManager
        {
            get
            {
                return null;
            }
        }

        public IDeviceSettings Settings
        {
            get
            {
                return null;
            }
        }
    }
}
