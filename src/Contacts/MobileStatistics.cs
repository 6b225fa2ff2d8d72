/*
 * Collects per-category counts and sizes for one connected device. Load marks the state
 * Synchronizing and runs OnLoadWork on an AsyncTask. OnLoadWork reads contact, SMS and MMS counts
 * from PimDatabase instances keyed by the device's PSN, resets the photo, music and movie counts,
 * then walks a device folder tree through the file manager and sorts files into those three
 * categories. A pass without exceptions sets SuccessfulCompleted and bumps SyncVersion, while a
 * failure sets SyncFailed. The properties hand out the StatItem objects themselves, so readers see
 * values change as the background work updates them.
 */
using System;
using System.Diagnostics;
using System.IO;
using ZALRELIN.Device;

namespace Contacts
{
    class MobileStatistics : IDataStatistics, IMobileReadSync
    {
        /// <summary>
        /// The cast throws InvalidCastException if the device's FileManager is some other
        /// implementation, so construction fails early rather than during a scan.
        /// </summary>
        MobileDevice _device;
        DeviceFileManager _fileManager;

        SyncState _syncState;
        /// <summary>
        /// Rises by one after each successful load, so callers can compare versions to tell whether
        /// newer statistics exist.
        /// </summary>
        int _SyncVersion;
        StatItem _Contacts;
        StatItem _Sms;
        StatItem _MMS;
        StatItem _CallLog;
        StatItem _Events;
        StatItem _Playlists;
        StatItem _Medias;
        StatItem _Appinfo;
        public StatItem BooksStat;
        StatItem _Photos;
        StatItem _Musics;
        StatItem _Movies;

        /// <summary>
        /// Every StatItem starts at zero. Call log, events, playlists, medias, app info and books
        /// are never updated by this class's code after construction.
        /// </summary>
        internal MobileStatistics(MobileDevice device)
        {
            _device = device;
            _fileManager = (DeviceFileManager)device.FileManager;
            _Contacts = new StatItem();
            _Sms = new StatItem();
            _MMS = new StatItem();
            _CallLog = new StatItem();
            _Events = new StatItem();
            _Playlists = new StatItem();
            _Medias = new StatItem();
            _Appinfo = new StatItem();
            BooksStat = new StatItem();
            _Photos = new StatItem();
            _Musics = new StatItem();
            _Movies = new StatItem();
        }
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // The state is set before the task starts, so a caller that queries SyncState right
            // after Load already sees Synchronizing.
            this._syncState = SyncState.Synchronizing;
            AsyncTask work = new AsyncTask(OnLoadWork, null, callback, userState);
            work.Start();
            return work;
        }

        bool OnLoadWork(AsyncTask task, object userState)
        {
            try
            {
                // The PSN selects which device's PIM databases are opened below.
                string devNum = this._device.Connection.DeviceInfo.PSN;
                // Each database is disposed by its using block before the next one is opened.
                using (PimDatabase folder = new PimDatabase(devNum, 1))
                {
                    this._Contacts.Count = folder.CountFolders();
                }

                int count = 0;
                using (PimDatabase folder = new PimDatabase(devNum, 4))
                {
                    count += folder.CountFolders();
                }

                this._Sms.Count = count;

                using (PimDatabase folder = new PimDatabase(devNum, 5))
                {
                    // The MMS count is overwritten, like contacts and SMS.
                    this._MMS.Count = folder.CountFolders();
                }

                // Only the counts are reset here, because the scan increments them per file;
                // without the reset a second Load would double them.
                this._Photos.Count = 0;
                this._Musics.Count = 0;
                this._Movies.Count = 0;

                // ScanFolder catches and traces its own exceptions, so a failed scan never reaches
                // the catch below and the load still counts as successful.
                ScanFolder(StringTable.GetString(4224));

                this._syncState = SyncState.SuccessfulCompleted;
                this._SyncVersion++;

            }
            catch
            {
                // Any exception from the database reads lands here, and SyncVersion stays
                // unchanged.
                this._syncState = SyncState.SyncFailed;
            }

            // The task's result is true only when the state ended as SuccessfulCompleted.
            return this._syncState == SyncState.SuccessfulCompleted;
        }

        public void ScanFolder(string fullPath)
        {
            // One handle is shared by the whole recursive walk. The finally block closes it even
            // if the scan throws, and also when it came back as IntPtr.Zero and nothing was
            // scanned.
            IntPtr dirHandle = this._fileManager.OpenHandle();
            try
            {
                if (dirHandle != IntPtr.Zero)
                {
                    ScanFolderRecursive(fullPath, dirHandle);
                    this._syncState = SyncState.SuccessfulCompleted;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
            finally
            {
                this._fileManager.CloseHandle(dirHandle);
            }
        }

        /// <summary>
        /// Only files inside subdirectories of fullPath, at every depth, are counted. For
        /// root/A/x.jpg the file is counted, but root/y.jpg is not, because files are listed per
        /// enumerated directory.
        /// </summary>
        internal void ScanFolderRecursive(string fullPath, IntPtr dirHandle)
        {
            foreach (IDeviceFileInfo deviceFile in this._fileManager.EnumerateDirectories(fullPath, dirHandle))
            {
                foreach (IDeviceFileInfo deviceinfo in this._fileManager.EnumerateFiles(deviceFile.Path, dirHandle))
                {
                    // Files without the Read attribute are skipped entirely.
                    if ((deviceinfo.FileAttributes & FileAttribute.Read) == FileAttribute.Read)
                    {
                        // The checks run in order and the first match wins. A name accepted by
                        // both the photo and music checks counts only as a photo, and a file
                        // matching none is ignored.
                        if (PhotoSyncManager.IsSupportedExtension(deviceinfo.Name))
                        {
                            this._Photos.IncrementCount();
                            this._Photos.AddSize(deviceinfo.Length);
                        }
                        else if (DeviceMusicSync.IsSupportedFile(deviceinfo.Name))
                        {
                            this._Musics.IncrementCount();
                            this._Musics.AddSize(deviceinfo.Length);
                        }
                        else if (VideoSyncProvider.IsSupportedFile(deviceinfo.Name))
                        {
                            this._Movies.IncrementCount();
                            this._Movies.AddSize(deviceinfo.Length);
                        }
                       
                    }
                }
                // Recursion depth follows directory depth, and every level uses the same open
                // handle.
                ScanFolderRecursive(deviceFile.Path, dirHandle);

            }
        }




        /// <summary>
        /// These getters return the live StatItem instances rather than snapshots.
        /// </summary>
        public IStatItem AppInfo
        {
            get { return this._Appinfo; }

        }

        public IStatItem Contacts
        {
            get { return this._Contacts; }
        }

        public IStatItem Movies
        {
            get { return this._Movies; }
        }

        public IStatItem Musics
        {
            get { return this._Musics; }
        }

        public IStatItem Photos
        {
            get { return this._Photos; }
        }

        public IStatItem Sms
        {
            get { return this._Sms; }
        }

        public IStatItem MMS
        {
            get { return this._MMS; }
        }

        public IStatItem Calllog
        {
            get { return this._CallLog; }
        }

        public IStatItem Events
        {
            get { return this._Events; }
        }

        public IStatItem Playlists
        {
            get { return this._Playlists; }
        }

        public IStatItem Medias
        {
            get { return this._Medias; }
        }

        public IStatItem Books
        {
            get { return this.BooksStat; }
        }

        #region IMobileReadSync 成员

        public SyncState SyncState
        {
            get { return this._syncState; }
        }

        public int SyncVersion
        {
            get { return this._SyncVersion; }
        }

        /// <summary>
        /// Statistics can only be read, and Load is the only supported sync method.
        /// </summary>
        public MobileSyncSupports SyncSupports
        {
            get
            {
                return MobileSyncSupports.Read;
            }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Load; }
        }

        #endregion
    }
}
