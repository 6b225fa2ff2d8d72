using System;
using System.Collections.Generic;
using ZALRELIN.Device;
using System.IO;

using ZALRELIN.Device.BlackBerry;

namespace App.Backup.Internal
{
    internal class PhotoManager : PhotoManagerBase, IPhotoManager, IMobileListSync, IMobileSync, IMobileReadSync, IMobileWriteSync, IFavoriteManager, IMediaCapacitability
    {
        BackupDevice mDevice;

        List<string> PhotoFileExtensions = new List<string>() { "jpg", "jpeg", "gif", "png", "bmp", "tif", "tiff", "svg" };

        public PhotoManager(BackupDevice device)
        {
            mDevice = device;
            mPhotoFolders = new PhotoFolderList(this);
            mFavoriteFolders = new FavoriteFolders(this);
        }

        static string[] SupportedFileExtensions = new string[] { EmbeddedStringTable.ReadLengthPrefixedString(129), "jpg", "jpeg", "gif", "png", "bmp", "tif", "tiff", "svg" };

        PhotoFolderList mPhotoFolders;
        public PhotoFolderList Folders
        {
            get { return mPhotoFolders; }
        }
        #region IPhotosManager Members

        IPhotoFolderList IPhotoManager.Folders
        {
            get { return mPhotoFolders; }
        }

        IFavoriteFolders IFavoriteManager.FavoriteFolders
        {
            get { return mFavoriteFolders; }
        }

        FavoriteFolders mFavoriteFolders;
        public FavoriteFolders Favorites
        {
            get { return mFavoriteFolders; }
        }

        public int PhotoCount
        {
            get
            {
                int iCount = 0;
                foreach (PhotoFolder folder in mPhotoFolders)
                    iCount += folder.Photos.Count;
                return iCount;
            }
        }

        public int DefaultFolderCount
        {
            get
            {
                int iCount = 0;
                PhotoFolder folder = mPhotoFolders.RootFolder;
                if (folder != null)
                    iCount = folder.Photos.Count;
                return iCount;
            }
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            throw new NotSupportedException();
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.None; }
        }
        #endregion
        #region IMobileSync Members

        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region IFavoriteManager Members

        public IFavoriteFolders FavoriteFolderCollection
        {
            get { return mFavoriteFolders; }
        }

        #endregion

        #region IMobileListSync Members

        public IAsyncTask SaveAsync(SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purposeOfPrepareSave, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IMediaManager Members

        public string[] SupportFileExtensions
        {
            get { return SupportedFileExtensions; }
        }

        public IEncodeParams EncodeParams
        {
            get { return null; }
        }

        #endregion
        #region BUSINESS
        public BackupDevice Source
        {
            get { return mDevice; }
        }
        #endregion

        #region IMediaCapacitability Members

        public MediaCapacitability Capacitabilities
        {
            get { return MediaCapacitability.UserPositioning
                | MediaCapacitability.Create | MediaCapacitability.EditName; }
        }
        #endregion

        protected override bool ExecuteTask(AsyncTask sender, object userState)
        {
            return SyncPhotos();
        }

        protected bool SyncPhotos()
        {
            mPhotoFolders.ListClear();

            SyncState = SyncState.Synchronizing;
            FileAttachmentRecord[] allValue = Source.FileManager.ReadRecords<FileAttachmentRecord>();
            Dictionary<string, List<FileAttachmentRecord>> filesByFolder = new Dictionary<string, List<FileAttachmentRecord>>();
            if (allValue != null)
            {
                foreach (FileAttachmentRecord bfi in allValue)
                {
                    if (string.IsNullOrEmpty(bfi.LocalPath))
                        continue;
                    string szExt = Path.GetExtension(bfi.LocalPath).Trim(new char[] { '.' });
                    if (string.IsNullOrEmpty(szExt))
                        continue;
                    if (PhotoFileExtensions.Contains(szExt.ToLowerInvariant()) == false)
                        continue;

                    string folderPath = Path.GetDirectoryName(bfi.Path);
                    if (filesByFolder.ContainsKey(folderPath) == false)
                        filesByFolder.Add(folderPath, new List<FileAttachmentRecord>() { bfi });
                    else
                        filesByFolder[folderPath].Add(bfi);
                }
                if (filesByFolder.Count > 0)
                {
                    int iTotal = 0;
                    foreach (KeyValuePair<string, List<FileAttachmentRecord>> kvp in filesByFolder)
                    {
                        MediaFolderCategory category = MediaFolderCategory.None;

                        if (Path.GetFileName(kvp.Key).ToLower() == "camera")
                            category = MediaFolderCategory.Camera;
                        PhotoFolder theFolder = mPhotoFolders.AddFolder(kvp.Key, category);
                        foreach (FileAttachmentRecord dbinfo in kvp.Value)
                        {
                            FileInfo fi = new FileInfo(dbinfo.LocalPath);
                            PhotoInfo pInfo = new PhotoInfo(++iTotal, Path.GetFileNameWithoutExtension(fi.Name),
                                    dbinfo.LocalPath, 
                                    fi.CreationTime,
                                    ZALRELIN.Device.BlackBerry.PhotoType.Photo,
                                    fi.Length);
                            Photo photo = new Photo(pInfo, theFolder);
                            theFolder.Photos.Add(photo);
                        }
                        theFolder.Photos.AcceptChanges();
                        theFolder.AcceptChanges();
                    }
                }
            }
            SyncState = SyncState.Complete;
            return true;
        }
    }
    #region FAVORITE FOLDER LIST

    internal class FavoriteFolders : ReadOnlyDataItemList<FavoriteFolder, IFavoriteFolder>, IFavoriteFolders, System.Collections.ICollection, System.Collections.IEnumerable, IMobileListSync, IMobileSync, IMobileReadSync, IMobileWriteSync
    {
        internal PhotoManager photoManager;
        public FavoriteFolders(PhotoManager photo)
        {
            photoManager = photo;
        }
        #region SYNC METHODS
        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return null;
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            return null;
        }
        #endregion
        #region ADD METHODS
        public IFavoriteFolder Add(object defaultFolderId, string name)
        {
            FavoriteFolder folder = new FavoriteFolder(this, (int)defaultFolderId, name);
            Add(folder);
            return folder;
        }

        IFavoriteFolder IFavoriteFolders.Find(object id)
        {
            return FindById(Convert.ToInt64(id));
        }

        public IFavoriteFolder FindById(long id)
        {
            foreach (var folderItem in this)
            {
                FavoriteFolder favoriteFolder = (FavoriteFolder)folderItem;
                if (favoriteFolder.ObjectId == id)
                    return favoriteFolder;
            }
            return null;
        }
        #endregion
        #region IMobileListSync Members

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Save; }
        }

        #endregion
        #region INTERNAL ROUTINE
        protected override bool ExecuteTask(AsyncTask sender, object userState)
        {
            ListClear();

            return true;
        }
        #endregion

        #region IFavoriteFolders Members

        public IFavoriteFolder Add(object defaultFolderId, FavoriteSubClass subClass, string name)
        {
            throw new NotSupportedException();
        }

        bool IFavoriteFolders.Contains(IFavoriteFolder item)
        {
            return Contains(item);
        }

        void IFavoriteFolders.Clear()
        {
            Clear();
        }

        bool IFavoriteFolders.Remove(IFavoriteFolder item)
        {
            return Remove(item);
        }

        void IFavoriteFolders.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        IFavoriteFolder IFavoriteFolders.this[int index]
        {
            get { return this[index]; }
        }

        #endregion
    }
    #endregion

}
