using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using ZALRELIN.Device;

namespace ContactSync
{
    /// <summary>
    /// 
    /// </summary>
    internal class PhotoSyncManager : IPhotoManager, IMobilePrepareSaveSync, IMobileListSync, IMobileSync, IMobileReadSync, IMobileWriteSync, IFavoriteManager, IMediaCapacitability
    {
        #region private static readonly member variables
        /// <summary>
        /// Bare extensions; IsPhotoFile puts a prefix string before each one when comparing. The
        /// same array is returned by SupportFileExtensions, so callers share it.
        /// </summary>
        private static readonly string[] photoFileExtensions = new[]
	        {
		        StringResources.GetString(3461),
		        StringResources.GetString(3468),
                StringResources.GetString(3477),
                StringResources.GetString(3484),
		        StringResources.GetString(3491),
		        StringResources.GetString(3498),
                StringResources.GetString(3505)
	        };
        #endregion

        #region private member variables

        private MtpDevice device;

        private PhotoFolderCollection folderList;

        private int m_nSyncVersion;

        protected SyncState syncState;

        private Object m_syncObj = new Object();

        #endregion

        #region internal methods
        internal PhotoSyncManager(MtpDevice device)
        {
            this.device = device;
            this.folderList = new PhotoFolderCollection(this);
        }

        #endregion


        #region public property
        public PhotoFolderCollection FolderList
        {
            get { return this.folderList; }
        }

        #endregion

        #region IPhotoDataAccess Members

        IPhotoFolderList IPhotoManager.Folders
        {
            get { return this.folderList; }
        }

        #endregion

        #region IFavoriteManager Members

        public IFavoriteFolders FavoriteFolders
        {
            get { return null; }
        }

        #endregion

        #region IDisposable Members
        ~PhotoSyncManager()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
        }

        #endregion

        #region IMobileListSync Members
        /// <summary>
        /// Case-insensitive match of the file's extension against the known photo types; a name
        /// with no extension never matches.
        /// </summary>
        private bool IsPhotoFile(string fileName)
        {
            bool ret = false;
            string extension = Path.GetExtension(fileName);

            foreach (string testExtension in photoFileExtensions)
            {
                if (String.Compare(extension, StringResources.GetString(2726) + testExtension, true) == 0)
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        #region IMobileSync Members
        /// <summary>
        /// it is the core data loading part of load device sync
        /// first, query the device folder list
        /// then, the photos do not exist in the folder list will be handled
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool LoadFromDevice(ZALRELIN.Device.AsyncTask sender, object parameter)
        {
            bool result = false;

            lock (this.m_syncObj)
            {
                // The old list is cleared before the state turns to Syncing, so readers see an
                // empty list while a load runs.
                FolderList.ListClear();
                this.syncState = SyncState.Syncing;

                if (this.device.Storage.StorageMtpObject != null)
                {
                    // playlist folder is stilled not added by default
                    PhotoFolder allFolder = (PhotoFolder)FolderList.Add(this.Device.Storage.StorageMtpObject.FullPath + StringResources.GetString(3162), MediaFolderCategory.Library);
                    // The root folders are accepted at once so they do not count as local changes
                    // to save.
                    allFolder.AcceptChanges();
                    // add all in one root photo folder -- any directly children photos under the root folder should be added into it

                    PhotoFolder allVideoFolder = (PhotoFolder)FolderList.Add(this.Device.Storage.StorageMtpObject.FullPath + StringResources.GetString(3181), MediaFolderCategory.Library);
                    allVideoFolder.AcceptChanges();
                    // add all in one root video folder

                    Trace.WriteLine(String.Format("IMobile_Load_WorkCallback - Add Video and Photo root folders into device info"));

                    // Success only needs the storage root; later per-file failures throw rather
                    // than clearing this flag.
                    result = true; // at least the root folder is loaded comletely


                    // quey directory file by file
                    List<ZALRELIN.Device.MtpPlatform.MtpObject> allfiles = this.device.Storage.GetAllChildren();
                    foreach (ZALRELIN.Device.MtpPlatform.MtpObject file in allfiles)
                    {
                        if (IsPhotoFile(file.Name))
                        {
                            // Photos are grouped by their parent's path; a folder not known yet is
                            // added as a Library folder when its first photo is found.
                            PhotoFolder photoFolder = FolderList.FindByPath(file.Parent.FullPath);
                            if (photoFolder == null)
                            {
                                photoFolder = (PhotoFolder)FolderList.Add(file.Parent.FullPath, MediaFolderCategory.Library);
                            }

                            photoFolder.Photos.AddFromMtpObject(file, PhotoType.Photo);
                            // Items read from the device are accepted so the loaded state is not
                            // seen as pending changes.
                            photoFolder.Photos.AcceptChanges();

                            photoFolder.AcceptChanges();
                        }
                    }

                    Trace.WriteLine(String.Format("IMobile_Load_WorkCallback - Load Done !"));
                }

                if (result) // result == true
                {
                    this.syncState = SyncState.Loaded;
                }
                else
                {
                    this.syncState = SyncState.Error;
                }

                // Incremented inside the lock so each finished load, including a failed one, has
                // its own version number.
                this.m_nSyncVersion++;
            }

            return result;
        }

        /// <summary>
        /// It is device load function
        /// load all folder list first
        /// then load all photos item by item
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            AsyncTask loadTask = new AsyncTask(LoadFromDevice, null, callback, userState);
            loadTask.Start();
            return loadTask;
        }

        /// <summary>
        /// Clears all items in the device's photo database.
        /// </summary>
        /// <param name="completed">Event handler for when the method is completed.</param>
        /// <param name="userState">User state object for async completion.</param>
        /// <returns>Async task object for this method.</returns>   
        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            // Returns null, so Clear in PrepareSave also returns null and not a task.
            return null;
        }

        /// <summary>
        /// Prepares the device for data synchronization/replacement.
        /// This method is typically called when the device firt gets plugged in. 
        /// </summary>
        /// <param name="purpose">What will happen to the device's data with regards to Save</param>
        /// <param name="completed">Event handler for when the method is completed.</param>
        /// <param name="userState">User state object for async completion.</param>
        /// <returns>Async task object for this method.</returns>   
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            // only sync, do not clear all
            switch (purpose)
            {
                case PurposeOfPrepareSave.Add:
                case PurposeOfPrepareSave.Change:
                    // A load already done is reused; a state of Error or Syncing starts a new
                    // load.
                    if (this.SyncState == SyncState.Loaded)    // no need to load again
                        return new DummyAsyncTask(true, completed, userState);
                    else
                        return this.Load(completed, userState);

                case PurposeOfPrepareSave.Clear:
                    return this.ClearAll(completed, userState);

                default:
                    throw new ArgumentOutOfRangeException("purpose");
            }
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }


        public SyncState SyncState
        {
            get { return this.syncState; }
        }

        public int SyncVersion
        {
            get { return this.m_nSyncVersion; }
        }

        public MobileSyncSupports SyncSupports
        {
            // device now only support Load and Save
            get { return MobileSyncSupports.Load | MobileSyncSupports.Save; } 
        }
        #endregion


        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return null; // should not called
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            return null;
        }

        #endregion

        #region internal property

        /// <summary>
        /// 
        /// </summary>
        internal MtpDevice Device
        {
            get { return this.device; }
        }

        /// <summary>
        /// Gets an object that can be used for synchronization
        /// via the lock() keyword on tasks that do not support device-wide async yet.
        /// </summary>
        public object SyncLock
        {
            get { return this.m_syncObj; }
        }

        /// <summary>
        /// Counts photos in every folder, including the roots and Library folders added during
        /// load.
        /// </summary>
        public int PhotoCount
        {
            get
            {
                int count = 0;
                foreach (PhotoFolder folder in this.folderList)
                {
                    count += folder.Photos.Count;
                }

                System.Diagnostics.Trace.WriteLine(String.Format("Photo number is {0}", count));
                return count;
            }
        }

        public int CurrentFolderPhotoCount
        {
            get
            {
                int count = 0;
                // Only counts the PicturesFolder; 0 when that folder is not found.
                PhotoFolder picturesFolder = this.folderList.PicturesFolder;

                if (picturesFolder != null)
                {
                    count = picturesFolder.Photos.Count;
                }

                return count;
            }
        }
        #endregion


        #region IMobileReadSync Members

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.ManualSync | MobileSyncMethods.OneWayFeeding; }
        }
        #endregion

        #region IMobileWriteSync Members
        public string[] SupportFileExtensions
        {
            get { return photoFileExtensions; }
        }

        public IEncodeParams EncodeParams
        {
            get { return null; }
        }

        #endregion

        #region IStorageCapacity Members

        public MediaCapacitability Capacitabilities
        {
            get
            {
                return MediaCapacitability.Read
                    | MediaCapacitability.Save
                    | MediaCapacitability.Create
                    | MediaCapacitability.Delete;
            }
        }
        #endregion
    }
}
