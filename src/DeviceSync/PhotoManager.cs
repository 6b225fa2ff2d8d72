/*
 * Loads the connected device's photos into the photo library folder and keeps the favorite folders
 * beside them, both lists being created with this manager as their owner. ExecuteLoad, the
 * override of SyncTaskBase, clears the photo folders and then builds one MediaFileItem per device
 * file whose extension is on the load list. FindPhoto scans every folder for a photo by local id
 * or by object Guid; favorite folders use it to resolve their cover photo. The manager also hands
 * out rising folder and item numbers and a monitor lock, while its Save methods return null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using ZALRELIN.Device;
using ZALRELIN.Common;

namespace DeviceSync
{
    /// <summary>
    /// Represents a PhotoManager cls.
    /// </summary>
    internal class PhotoManager : SyncTaskBase, IPhotoManager, IFavoriteManager, IMediaCapacitability
    {
        #region Constructor & Destructor
        internal PhotoManager(MobileDevice device)
        {
            // Both lists receive this manager as owner; favorite folders later call back into it
            // for NextFolderId and FindPhoto.
            this.device = device;
            this.photoFolders = new PhotoFolderList(this);
            this.favoriteFolders = new FavoriteFolderList(this);
        }

        /// <summary>
        /// The connected device
        /// </summary>
        private MobileDevice device;

        /// <summary>
        /// Extensions of the files loaded from the device
        /// </summary>
        private List<string> photoExtList = new List<string>()
        {
            ResourceStrings.GetResourceString(16524), ResourceStrings.GetResourceString(16531), ResourceStrings.GetResourceString(16540),
            ResourceStrings.GetResourceString(16547), ResourceStrings.GetResourceString(16554), ResourceStrings.GetResourceString(16561),
            ResourceStrings.GetResourceString(16568)
        };

        /// <summary>
        /// Eleven resource ids, whose first seven match photoExtList; this array is only reported
        /// through SupportFileExtensions, and loading filters on the shorter list.
        /// </summary>
        private static string[] s_photoExts = new string[]
        {
            ResourceStrings.GetResourceString(16524), ResourceStrings.GetResourceString(16531), ResourceStrings.GetResourceString(16540),
            ResourceStrings.GetResourceString(16547), ResourceStrings.GetResourceString(16554), ResourceStrings.GetResourceString(16561),
            ResourceStrings.GetResourceString(16568), ResourceStrings.GetResourceString(16577), ResourceStrings.GetResourceString(16584),
            ResourceStrings.GetResourceString(16591), ResourceStrings.GetResourceString(16598)
        };

        ~PhotoManager()
        {
            // Finalizer path passes false so that only unmanaged cleanup would run; Dispose(bool)
            // currently does nothing in either case.
            Dispose(false);
        }

        /// <summary>
        /// Release resource
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Called after Dispose(true) so the finalizer does not run a second cleanup for an
            // object already disposed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Release resource
        /// </summary>
        /// <param name="disposing"> release managed resource</param>
        protected void Dispose(bool disposing)
        {
        }
        #endregion

        #region Privage Method
        /// <summary>
        /// sync save album.
        /// </summary>
        /// <param name="callback">save complete method</param>
        /// <param name="userState">status information</param>
        /// <returns>new async task</returns>
        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return null;
        }

        /// <summary>
        /// async save album.
        /// </summary>
        /// <param name="callback">save complete method</param>
        /// <param name="userState">status information</param>
        /// <returns>new async task</returns>
        public IAsyncTask SaveAsync(SyncCompletedHandler callback, object userState)
        {
            return null;
        }

        /// <summary>
        /// Sets the active state.
        /// </summary>
        /// <param name="active">active or not</param>
        public void SetActive(bool active)
        {
        }

        /// <summary>
        /// Shared counter for favorite folder sequence numbers; it is never reset, so numbers keep
        /// rising across reloads.
        /// </summary>
        private int folderIndex = 0;
        /// <summary>
        /// Gets the next folder number
        /// </summary>
        /// <returns> the next folder number</returns>
        public int NextFolderId()
        {
            // Pre-increment makes the first call return 1, then 2, 3 and so on; FavoriteFolder's
            // new-folder constructor stores the result as its sequenceNumber.
            return ++folderIndex;
        }

        /// <summary>
        /// Independent of folderIndex, so folder and item numbers each start at 1.
        /// </summary>
        private int itemIndex = 0;
        /// <summary>
        /// Gets the next item number
        /// </summary>
        /// <returns> the next item number</returns>
        public int NextItemId()
        {
            return ++itemIndex;
        }
        #endregion

        public string DeviceName { get; set; }

        #region IPhotoManager Implementation

        /// <summary>
        /// Linear scan over every folder and every item; the first photo whose LocalId matches
        /// wins, and null means no folder holds it.
        /// </summary>
        internal MediaFileItem FindPhoto(int sequenceNumber)
        {
            foreach (IPhotoFolder folder in photoFolders)
            {
                foreach (MediaFileItem photo in folder.Items)
                {
                    if (photo.LocalId == sequenceNumber)
                    {
                        return photo;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same scan keyed on ObjectGuid; FavoriteFolder.GetThumbnail passes its CoverMedia Guid
        /// here and falls back to a dummy task on null.
        /// </summary>
        internal MediaFileItem FindPhoto(Guid objectId)
        {
            foreach (IPhotoFolder folder in photoFolders)
            {
                foreach (MediaFileItem photo in folder.Items)
                {
                    if (photo.ObjectGuid == objectId)
                    {
                        return photo;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Thread lock object
        /// </summary>
        private object syncRoot = new object();

        /// <summary>
        /// Synchronization locked.
        /// </summary>
        public void Lock()
        {
            // Must be paired with Unlock on the same thread, since Monitor.Exit throws when the
            // calling thread does not hold the lock.
            Monitor.Enter(syncRoot);
        }

        /// <summary>
        /// Unlock synchronization.
        /// </summary>
        public void Unlock()
        {
            Monitor.Exit(syncRoot);
        }

        /// <summary>
        /// Gets a thread lock object
        /// </summary>
        public object SyncRoot
        {
            // The same object Lock and Unlock use, so locking it directly excludes those callers
            // as well.
            get { return syncRoot; }
        }

        /// <summary>
        /// Gets the device
        /// </summary>
        internal MobileDevice Device
        {
            get { return device; }
        }

        /// <summary>
        /// Photo Media Folders.
        /// </summary>
        private PhotoFolderList photoFolders;

        /// <summary>
        /// Gets the photo media folders
        /// </summary>
        public PhotoFolderList FolderList
        {
            get { return photoFolders; }
        }

        IPhotoFolderList IPhotoManager.Folders
        {
            get { return photoFolders; }
        }

        /// <summary>
        /// Favorite association Folders
        /// </summary>
        private FavoriteFolderList favoriteFolders;
        IFavoriteFolders IFavoriteManager.FavoriteFolders
        {
            get { return favoriteFolders; }
        }

        /// <summary>
        /// Gets Favorite association folder
        /// </summary>
        public FavoriteFolderList Favorites
        {
            get { return favoriteFolders; }
        }

        /// <summary>
        /// Gets the number of photos in all folders
        /// </summary>
        public int PhotoCount
        {
            get
            {
                int photoCount = 0;
                // Sums item counts across all photo folders, not only the library folder that
                // OnLoadPhotoItems fills.
                foreach (MediaFolder folder in photoFolders)
                {
                    photoCount += folder.ItemList.Count;
                }

                return photoCount;
            }
        }

        /// <summary>
        /// Gets the number of photos in the default folder
        /// </summary>
        public int DefaultFolderPhotoCount
        {
            get
            {
                int photoCount = 0;
                MediaFolder folder = photoFolders.PhotoLibrary;
                // With no library folder the count stays 0 instead of failing.
                if (null != folder)
                {
                    photoCount = folder.ItemList.Count;
                }

                return photoCount;
            }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            // Wider than the favorite list, which reports only Incremental.
            get { return MobileSyncMethods.Replace | MobileSyncMethods.Incremental | MobileSyncMethods.Mirror ; }
        }

        public string[] SupportFileExtensions
        {
            // Returns the static array itself, the same instance for every manager.
            get { return s_photoExts; }
        }

        public IEncodeParams EncodeParams
        {
            get { return null; }
        }

        public MediaCapacitability Capacitabilities
        {
            get { return MediaCapacitability.MaxImageHeight | MediaCapacitability.MaxImageWidth | MediaCapacitability.SupportFile | MediaCapacitability.SupportFileExt |
                        MediaCapacitability.SupportJpeg | MediaCapacitability.SupportLocalPath; }
        }

        /// <summary>
        /// Load the photos of the device.
        /// </summary>
        /// <param name="task">the async task</param>
        /// <param name="userState">status information</param>
        /// <returns>Execute success or not</returns>
        protected override bool ExecuteLoad(AsyncTask task, object userState)
        {
            // A disconnected device skips loading entirely and returns false with no log entry.
            if (true == device.IsConnected)
            {
                try
                {
                    // Clearing first keeps a reload from adding the same files twice.
                    photoFolders.ListClear();
                    OnLoadPhotoItems();
                    // Success returns here, so the error log below is reached only after a caught
                    // exception.
                    return true;
                }
                catch (Exception e)
                {
                    Loger.WriteLine(ResourceStrings.GetResourceString(16442), e);
                }

                // Second log line names the device by its display name after the exception has
                // been logged.
                Loger.WriteLine(device.ConnectionInfo.DisplayName + ResourceStrings.GetResourceString(16477), LogLevel.ERROR);
            }

            return false;
        }

        /// <summary>
        /// Load Photo picture
        /// </summary>
        private void OnLoadPhotoItems()
        {
            // The paths are copied into an array before filtering; an empty result leaves the
            // cleared folders empty and skips AcceptChanges.
            string[] filepaths = this.device.MediaStore.GetPhotos(false).ToArray();

            if (filepaths.Length > 0)
            {
                MediaFolder photoFolder = photoFolders.PhotoLibrary;
                int index = 0;
                foreach (string file in filepaths)
                {
                    // The extension is reduced to lowercase with no dot, so "A.JPG" becomes "jpg";
                    // a file matches only when a photoExtList entry equals that form exactly.
                    if (photoExtList.Contains(Path.GetExtension(file).Trim(new char[] { '.' }).ToLower()))
                    {
                        // The index rises only for matching files, so if the first and third of
                        // three paths match they get ids 1 and 2.
                        index++;
                        FileInfo fileInfo = new FileInfo(file);
                        // Creation time and length come from a local FileInfo on the device path,
                        // and the type is always Image; reading Length throws when the file is
                        // absent, which ExecuteLoad catches and turns into false.
                        PhotoRecord record = new PhotoRecord(index, Path.GetFileNameWithoutExtension(fileInfo.Name),file, fileInfo.CreationTime, MediaType.Image, fileInfo.Length);
                        MediaFileItem photoItem = new MediaFileItem(record, photoFolder);

                        photoFolder.ItemList.Add(photoItem);
                    }
                }
                // Changes are accepted once after the loop, on the item list first and then on the
                // folder itself.
                photoFolder.ItemList.AcceptChanges();
                photoFolder.AcceptChanges();
            }
        }

        /// <summary>
        /// Like the other Save methods here, it starts no work and returns null.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            return null;
        }
        #endregion

        /// <summary>
        /// Photo file record
        /// </summary>
        public class PhotoRecord
        {
            /// <summary>
            /// Immutable once built: every field is set only by the constructor and exposed through
            /// read-only properties.
            /// </summary>
            private int id;
            private string name;
            private string path;
            private DateTime creationTime;
            private MediaType mediaType;
            private long length;

            public PhotoRecord(int id, string name, string path, DateTime creationTime, MediaType mediaType, long length)
            {
                this.id = id;
                this.name = name;
                this.path = path;
                this.creationTime = creationTime;
                this.mediaType = mediaType;
                this.length = length;
            }

            public int Id
            {
                get { return id; }
            }

            public string Name
            {
                get { return name; }
            }

            public string Path
            {
                get { return path; }
            }

            public DateTime CreationTime
            {
                get { return creationTime; }
            }

            public MediaType MediaType
            {
                get { return mediaType; }
            }

            public long Length
            {
                get { return length; }
            }
        }
    }
}
