using System;
using System.Collections.Generic;

using ZALRELIN.Device;

namespace DeviceSync
{
    /// <summary>
    /// Represents the list of favorite folders.
    /// </summary>
    internal class FavoriteFolderList : DataItemList<FavoriteFolder, IFavoriteFolder>, IFavoriteFolders, IMobileListSync, IMobileSync, IMobileReadSync, IMobileWriteSync
    {
        #region Constructor and Destructor

        /// <summary>
        /// The owner supplies the folder ids and the photo lookups for every folder created by this
        /// list.
        /// </summary>
        private PhotoManager owner;
        private SyncState syncState;

        /// <summary>
        /// Initializes a new instance of the FavoriteFolderList class
        /// </summary>
        /// <param name="owner">the photo manager</param>
        public FavoriteFolderList(PhotoManager owner)
        {
            this.owner = owner;
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Load all favorite folders. Not supported.
        /// </summary>
        /// <param name="callback">async method calling back</param>
        /// <param name="userState">Status information</param>
        /// <returns>no task</returns>
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            return null;
        }

        /// <summary>
        /// Load all favorite folders asynchronously. Not supported.
        /// </summary>
        /// <param name="callback">async method calling back</param>
        /// <param name="userState">Status information</param>
        /// <returns>no task</returns>
        public AsyncTask LoadAsync(SyncCompletedHandler callback, object userState)
        {
            return null;
        }

        /// <summary>
        /// Refresh all favorite folders. Not supported.
        /// </summary>
        /// <param name="async">Indicates the use of synchronous the way to load the package when false</param>
        /// <returns>no task</returns>
        public AsyncTask RefreshAsync(bool async)
        {
            return null;
        }

        /// <summary>
        /// save all favorite folder. Not supported.
        /// </summary>
        /// <param name="callback">save complete method</param>
        /// <param name="userState">status information</param>
        /// <returns>no task</returns>
        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return null;
        }

        /// <summary>
        ///save all favorite folder. Not supported.
        /// </summary>
        /// <param name="allCompleted">Synchronize the completion method</param>
        /// <param name="itemCompleted">sync a completed method</param>
        /// <param name="userState">status information </param>
        /// <returns>no task</returns>
        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            return null;
        }

        #endregion Private Methods

        #region IMobileListSync Implementation

        #region IFavoriteFolders Implementation

        /// <summary>
        /// Create favorite folder.
        /// </summary>
        /// <param name="defaultFolderId">default folder indentify</param>
        /// <param name="name">association folder name</param>
        /// <returns>new association folder</returns>
        public IFavoriteFolder Add(object defaultFolderId, string name)
        {
            // Folders created through this overload always get the User subclass.
            return this.Add(defaultFolderId, FavoriteSubClass.User, name);
        }

        /// <summary>
        /// Get the specified favorites folder.
        /// </summary>
        /// <param name="index">assocation folder index</param>
        /// <returns>association folder</returns>
        IFavoriteFolder IFavoriteFolders.Find(object index)
        {
            // Casts index to Guid, so any other argument type throws InvalidCastException instead
            // of returning null.
            return FindFavoriteFolder((Guid)index);
        }

        /// <summary>
        /// Create favorite folder.
        /// </summary>
        /// <param name="defaultFolderId">default folder indentify</param>
        /// <param name="subClass">favorite subclass</param>
        /// <param name="name">association folder name</param>
        /// <returns>new association folder</returns>
        public IFavoriteFolder Add(object defaultFolderId, FavoriteSubClass subClass, string name)
        {
            // The cast requires defaultFolderId to be a boxed Guid; the new folder also takes the
            // owner's next folder number.
            FavoriteFolder folder = new FavoriteFolder(owner, (Guid)defaultFolderId, subClass, name);
            // Add appends without checking for duplicates; every new folder still gets a fresh
            // Guid.
            Add(folder);

            return folder;
        }

        /// <summary>
        /// Get the specified favorites folder.
        /// </summary>
        /// <param name="objectId">association folder object id</param>
        /// <returns>association folder</returns>
        public IFavoriteFolder FindFavoriteFolder(Guid objectId)
        {
            // Linear search that returns the first folder with a matching ObjectId, or null when
            // none matches.
            foreach (FavoriteFolder folder in this)
            {
                if (folder.ObjectId == objectId)
                {
                    return folder;
                }
            }

            return null;
        }

        #endregion IFavoriteFolders Implementation

        /// <summary>
        /// gets the supported sync methods of favorite.
        /// </summary>
        public MobileSyncMethods SupportSyncMethods
        {
            get
            {
                return MobileSyncMethods.Incremental;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the synchronous state.
        /// </summary>
        public SyncState SyncState
        {
            // Never assigned anywhere in this class, so it always returns the default SyncState
            // value.
            get { return syncState; }
        }

        /// <summary>
        /// Gets the synchronization way the support of the data
        /// </summary>
        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Download | MobileSyncSupports.SyncVersion; }
        }

        #endregion Properties

        #region IFavoriteFolders Members

        /// <summary>
        /// Determines whether the list contains the favorite folder.
        /// </summary>
        /// <param name="item">the favorite folder</param>
        /// <returns>contained or not</returns>
        bool IFavoriteFolders.Contains(IFavoriteFolder item)
        {
            return Contains(item);
        }

        /// <summary>
        /// clear favorite folders.
        /// </summary>
        void IFavoriteFolders.Clear()
        {
            Clear();
        }

        /// <summary>
        /// remove favoirte folder.
        /// </summary>
        /// <param name="item">the favorite folder bo be removed</param>
        /// <returns>success or not</returns>
        bool IFavoriteFolders.Remove(IFavoriteFolder item)
        {
            return Remove(item);
        }

        /// <summary>
        ///remove the specified favorite folder.
        /// </summary>
        /// <param name="index">the favorite folder index</param>
        void IFavoriteFolders.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        /// <summary>
        /// gets through favorite folder index.
        /// </summary>
        /// <param name="index">the favorite folder index</param>
        /// <returns>the favorite folder indexed</returns>
        IFavoriteFolder IFavoriteFolders.this[int index]
        {
            get
            {
                return this[index];
            }
        }

        #endregion
        /// <summary>
        /// Explicit interface member that exposes the base list's version counter.
        /// </summary>
        int ZALRELIN.Device.IMobileReadSync.SyncVersion
        {
            get { return base.SyncVersion; }
        }
    }
}
