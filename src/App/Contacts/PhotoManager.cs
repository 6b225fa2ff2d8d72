/*
 * Holds a backup device's photo and video folders and its favorites, and rebuilds them from the
 * backup's photo database in RunSync. RunSync first sets aside items flagged ModifiedLocal or
 * ModifiedInternal and clears the folder list. Under the syncRoot monitor it then reads each
 * folder row of kind 0 and that folder's assets, puts the set-aside items back into their folders
 * and runs the favorites load task. The folder and item id counters are raised by the Observe
 * methods during loading, so the Next methods hand out numbers above any id seen in the database.
 * CurrentState ends as Normal after a full load and NotLoad otherwise, and the folder list version
 * is incremented in both cases.
 */
using System;
using ZALRELIN.Device;
using System.Collections.Generic;
using ZALRELIN.Common;
using System.IO;
using System.Threading;
namespace App.Contacts
{
    class PhotoManager : ReadSyncBase, ZALRELIN.Device.IPhotoManager
    {
        private BackupMobileDevice device;
        private PhotoFolderList folders;
        private FavoriteFolderList favorites;
        /// <summary>
        /// Highest folder id seen so far; starts at zero and only grows, through ObserveFolderId
        /// and NextFolderId.
        /// </summary>
        private Int32 maxFolderId;
        /// <summary>
        /// Highest item id seen so far, kept the same way as maxFolderId but for media items.
        /// </summary>
        private Int32 maxItemId;
        private string databasePath;
        /// <summary>
        /// Monitor object used by Lock and Unlock and handed out through SyncRoot, so outside code
        /// locking SyncRoot excludes a running load.
        /// </summary>
        private object syncRoot = new object();

        internal PhotoManager(BackupMobileDevice device)
        {
            this.device = device;
            folders = new PhotoFolderList(this);
            favorites = new FavoriteFolderList(this);
        }

        /// <summary>
        /// Lower-case extensions with the leading dot; the static array is returned directly by
        /// SupportFileExtensions, so every manager shares this one instance.
        /// </summary>
        private static string[] supportedExtensions = new string[]{
            ".jpg", ".jpeg", ".gif", ".png", 
            ".bmp", ".tiff", ".tif", ".ico", 
            ".mp4", ".mov", ".wmv", ".avi", 
        };

        ~PhotoManager()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
        }

        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return null;
        }

        public IAsyncTask SaveAsync(SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        /// <summary>
        /// On success the pending edits of folders and favorites are accepted and the folder
        /// changes committed before the state returns to Normal; any other result leaves the data
        /// marked NotLoad.
        /// </summary>
        private void OnSaveCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success)
            {
                folders.AcceptChanges();
                favorites.AcceptChanges();
                folders.CommitChanges();
                CurrentState = SyncState.Normal;
            }
            else
            {
                CurrentState = SyncState.NotLoad;
            }
        }

        /// <summary>
        /// Keeps the counter at the largest id passed in, so ids read from the database are never
        /// reissued by NextFolderId.
        /// </summary>
        public void ObserveFolderId(int id)
        {
            if (id > maxFolderId)
            {
                maxFolderId = id;
            }
        }

        /// <summary>
        /// Pre-increments the counter: after ObserveFolderId(5) with a counter of 3, this returns 6
        /// and the next call returns 7.
        /// </summary>
        public int NextFolderId()
        {
            return ++(maxFolderId);
        }

        public void ObserveItemId(int id)
        {
            if (id > maxItemId)
            {
                maxItemId = id;
            }
        }

        public int NextItemId()
        {
            return ++(maxItemId);
        }

        public string DatabasePath
        {
            get { return databasePath; }
            set { databasePath = value; }
        }

        /// <summary>
        /// Linear scan of every item in every folder, returning the first whose RecordNumber
        /// matches or null when none does.
        /// </summary>
        internal MediaItem FindItemById(Int32 id)
        {
            foreach (IPhotoFolder folder in folders)
            {
                foreach (MediaItem item in folder.Items)
                {
                    if (item.RecordNumber == id)
                    {
                        return item;
                    }
                }
            }
            return null;
        }

        internal MediaItem FindItemByGuid(Guid objectId)
        {
            foreach (IPhotoFolder folder in folders)
            {
                foreach (MediaItem item in folder.Items)
                {
                    if (item.ObjectId == objectId)
                    {
                        return item;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Lock and Unlock wrap Monitor.Enter and Monitor.Exit, so every Lock needs a matching
        /// Unlock on the same thread.
        /// </summary>
        public void Lock()
        {
            Monitor.Enter(syncRoot);
        }

        public void Unlock()
        {
            Monitor.Exit(syncRoot);
        }

        internal BackupMobileDevice Device
        {
            get { return device; }
        }

        public object SyncRoot
        {
            get { return syncRoot; }
        }

        public PhotoFolderList FolderList
        {
            get { return folders; }
        }

        #region IPhotoManager 成员

        ZALRELIN.Device.IPhotoFolderList ZALRELIN.Device.IPhotoManager.Folders
        {
            get { return folders; }
        }

        ZALRELIN.Device.IFavoriteFolders ZALRELIN.Device.IFavoriteManager.FavoriteFolders
        {
            get { return favorites; }
        }

        #endregion

        public FavoriteFolderList Favorites
        {
            get { return favorites; }
        }

        #region IPhotoManager 成员


        public int PhotoCount
        {
            get
            {
                Int32 num = 0;
                // Sums the item counts of all folders, for example folders holding 2, 0 and 5
                // items give 7.
                foreach (MediaFolder folder in folders)
                {
                    num += folder.ItemList.Count;
                }
                return num;
            }
        }

        public int FavoriteCount
        {
            get
            {
                int num = 0;
                // Only the list's favorite folder is counted; with no such folder the result stays
                // 0.
                MediaFolder folder = folders.FavoriteFolder;
                if (folder != null)
                {
                    num = folder.ItemList.Count;
                }
                return num;
            }
        }
        #endregion

        #region IPhotoManager 成员
        public IAsyncTask Save(SyncCompletedHandler allCompleted, ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object userState)
        {
            return null;
        }
        #endregion

        #region IMobileWriteSync 成员

        public MobileSyncMethods SupportSyncMethods
        {
            get
            {
                return MobileSyncMethods.WriteToDatabase
                    | MobileSyncMethods.WriteToDevice
                    | MobileSyncMethods.WriteToNewLocation;
            }
        }

        #endregion

        #region IPhotoManager 成员

        public string[] SupportFileExtensions
        {
            get { return supportedExtensions; }
        }

        #endregion

        public IEncodeParams EncodeParams {
            get { return null; }
        }

        #region IMediaCapacitability 成员

        public MediaCapacitability Capacitabilities
        {
            get
            {
                return MediaCapacitability.Create
                    | MediaCapacitability.DeleteItem
                    | MediaCapacitability.ModifyMetadata
                    | MediaCapacitability.CreateList
                    | MediaCapacitability.DeleteList
                    | MediaCapacitability.ModifyList;
            }
        }

        #endregion

        protected override bool RunSync(AsyncTask task, object userState)
        {
            // Four progress steps: saving modified items, reading the database, loading favorites,
            // finishing.
            task.StepCount = 4;
            // Without the photo database file nothing is cleared and control goes to the failure
            // tail at the end.
            if (File.Exists(device.BackupInfo.PhotoDBFullPath))
            {
                task.IncStep();
                Loger.WriteLine(device.DeviceDetails.DisplayName + @" Loading Photos...", LogLevel.Info);
                var allPhotos = new Dictionary<Guid, Dictionary<Guid, MediaItem>>();
                foreach (MediaFolder folder in folders)
                {
                    var dict = new Dictionary<Guid, MediaItem>();
                    // Only items carrying ModifiedLocal or ModifiedInternal are kept, grouped by
                    // their folder's ObjectId and keyed by their own ObjectId; folders with none
                    // of them get no entry.
                    for (int i = folder.ItemList.Count - 1; i >= 0; i--)
                    {
                        var p = (MediaItem)folder.ItemList[i];
                        if ((p.Attributes & MediaAttributes.ModifiedLocal) != MediaAttributes.ModifiedLocal
                            && (p.Attributes & MediaAttributes.ModifiedInternal) != MediaAttributes.ModifiedInternal)
                        {
                            continue;
                        }
                        else
                        {
                            dict.Add(p.ObjectId, p);
                        }
                    }
                    if (dict.Count > 0)
                    {
                        allPhotos.Add(folder.ObjectId, dict);
                    }
                }

                // The old folders are dropped only after their modified items have been copied out
                // above.
                folders.ListClear();

                task.IncStep();

                Lock();
                try
                {
                    using (var db = new MediaLibraryReader(device.ProductVersion, device.BackupInfo.PhotoDBFullPath))
                    {
                        IList<MediaFolder.Playlist2> folderTable = db.GetPlaylists();
                        var foldersTag = new Dictionary<Guid, MediaFolder>();

                        foreach (MediaFolder.Playlist2 folderRow in folderTable)
                        {
                            // Only folder rows of kind 0 become photo folders; other rows are
                            // skipped, and their ids are not observed.
                            if (folderRow.FolderKind == 0)
                            {
                                ObserveFolderId(folderRow.Number);
                                Dictionary<Guid, MediaItem> thisAllPhotos;
                                // When no saved items exist for this folder, thisAllPhotos is left
                                // null by TryGetValue, which the check further down relies on.
                                if (allPhotos.TryGetValue(folderRow.ItemGuid, out thisAllPhotos))
                                {
                                }
                                MediaFolder folder = new MediaFolder(this, folderRow);
                                folders.ListAdd(folder);
                                // foldersTag maps each new folder by PersistentId so the saved
                                // items can be matched back to their folder after all rows are
                                // read.
                                foldersTag.Add(folder.PersistentId, folder);

                                foreach (MediaItem.MediaRecord row in db.GetAssetsInFolder(folder))
                                {
                                    string path = Device.BackupInfo.GetPhotoPath(row.Path);
                                    // Assets whose file is missing from the backup are left out
                                    // entirely, and their ids are not observed.
                                    if (!File.Exists(path))
                                    {
                                        continue;
                                    }
                                    MediaItem tempPhoto = null;
                                    if (thisAllPhotos != null)
                                    {
                                        if (thisAllPhotos.TryGetValue(row.ItemGuid, out tempPhoto))
                                        {
                                            // A ModifiedLocal or ModifiedInternal copy replaces the
                                            // database row, so the row is skipped here and the
                                            // saved item is re-added after the loop.
                                            if ((tempPhoto.Attributes & (MediaAttributes.ModifiedLocal | MediaAttributes.ModifiedInternal)) != 0)
                                            {
                                                continue;
                                            }
                                        }
                                    }

                                    // The id is observed before the media kind is checked, so rows
                                    // of an unknown kind still raise the item counter.
                                    ObserveItemId(row.Number);
                                    
                                    MediaItem newPhoto;
                                    // Images become MediaItem and videos MediaItemView; any other
                                    // kind yields null and is not added.
                                    if ( row.MediaKind == MediaType.Image )
                                    {
                                      newPhoto = new MediaItem( folder, row );
                                    }
                                    else if( row.MediaKind == MediaType.Video )
                                    {
                                      newPhoto = new MediaItemView( folder, row );
                                    }
                                    else
                                    {
                                      newPhoto = null;
                                    }
                                    if( newPhoto != null )
                                    {
                                      newPhoto.Path = path;
                                      folder.ItemList.ListAdd(newPhoto);
                                      // Marking the fresh item as accepted makes its database
                                      // state the baseline, so it does not count as a pending
                                      // change.
                                      newPhoto.AcceptChanges();
                                    } 
                                }


                                folder.ItemList.AcceptChanges();
                                folder.AcceptChanges();


                            }
                        }

                        // Saved modified items are re-added only to folders that were recreated;
                        // items whose folder no longer appears in the database are not re-added.
                        foreach (KeyValuePair<Guid, Dictionary<Guid, MediaItem>> pair in allPhotos)
                        {
                            MediaFolder folderv;
                            if (foldersTag.TryGetValue(pair.Key, out folderv))
                            {
                                foreach (var pair2 in pair.Value)
                                {
                                    folderv.ItemList.ListAdd(pair2.Value);
                                }
                            }
                        }


                    }

                    task.IncStep();
                    // Favorites load as a nested task inside this one, still under the lock.
                    task.ExecuteTask(favorites.CreateLoadTask(false));

                    task.IncStep();

                    // Success path: state Normal and a version bump so observers of the folder
                    // list see the reload.
                    CurrentState = SyncState.Normal;
                    ((DataItemListInternal)folders).IncVersion();
                    return true;
                }
                catch (System.Exception e)
                {
                    // An exception is logged and the method continues after the try block into the
                    // failure tail below, which sets NotLoad and returns false.
                    Loger.WriteLine(@"load photo error", e);
                }
                finally
                {
                    // The lock is released on every path out of the try block, including the
                    // successful return.
                    Unlock();
                    if (Loger.Contain(LogLevel.LowDebug))
                    {
                        Loger.WriteLine(string.Format("finally [{0}] load complete, [{1}] photos", device.DeviceDetails.DisplayName, PhotoCount), LogLevel.LowDebug);
                    }
                    Loger.WriteLine(device.DeviceDetails.DisplayName + @"Photos LoadResult Success.", LogLevel.Info);

                }

            }
            // Reached when the database file is missing or loading threw.
            Loger.WriteLine(device.DeviceDetails.DisplayName + @"no photos to load,LoadResult Failure", LogLevel.Info);
            CurrentState = SyncState.NotLoad;
            ((DataItemListInternal)folders).IncVersion();
            return false;
        }
    }
}
