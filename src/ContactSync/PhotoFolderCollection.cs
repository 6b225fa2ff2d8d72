/*
 * Keeps the photo folders of a PhotoSyncManager's device storage and finds them by category or
 * path. Add turns a caller path into a path rooted at the storage object before creating the
 * folder, so folders created through it carry those rooted paths. Category and path lookups return
 * the first match in list order, or null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ZALRELIN.Device;
using System.ComponentModel;

namespace ContactSync
{
    internal class PhotoFolderCollection : DataItemList<PhotoFolder, IPhotoFolder>, IPhotoFolderList
    {
        private PhotoSyncManager device;
        internal PhotoFolderCollection(PhotoSyncManager device)
        {
            this.device = device;
        }


        #region IPhotoFolderList Members

        /// <summary>
        /// A null or empty path maps to the storage root plus resource 3162. A path already
        /// starting with the root is kept. Any other path gets the resource 16 prefix if it lacks
        /// it, then is appended after root plus resource 3162.
        /// </summary>
        public IPhotoFolder Add(string path, MediaFolderCategory category)
        {
            if (path == null || path.Length <= 0)
            {
                path = device.Device.Storage.StorageMtpObject.FullPath + StringResources.GetString(3162);
            }
            else
            {
                bool isStoragePath = false;
                if (path.Length >= device.Device.Storage.StorageMtpObject.FullPath.Length)
                {
                    // Compares the whole path when lengths match, else only its first root-length
                    // characters, so for root R both R and R followed by more text count as
                    // storage paths; the comparison is case-sensitive.
                    if (string.Compare(path.Length == device.Device.Storage.StorageMtpObject.FullPath.Length ? path : path.Substring(0, device.Device.Storage.StorageMtpObject.FullPath.Length), device.Device.Storage.StorageMtpObject.FullPath) == 0)
                    {
                        isStoragePath = true;
                    }
                }
                if (!isStoragePath)
                {
                    if (!path.StartsWith(StringResources.GetString(16)))
                    {
                        path = StringResources.GetString(16) + path;
                    }
                    path = device.Device.Storage.StorageMtpObject.FullPath + StringResources.GetString(3162) + path;
                }
            }
            // Every folder made here gets the same fixed attribute set, Modified included, and the
            // PhotoFolder constructor adds Modified again.
            PhotoFolder photoFolder = new PhotoFolder(device, path, category, MediaAttributes.ReadOnly | MediaAttributes.Computed | MediaAttributes.Folder | MediaAttributes.Image | MediaAttributes.Modified);
            this.Add(photoFolder);
            return photoFolder;
        }

        /// <summary>
        /// Linear scan; with several Camera folders only the first is returned.
        /// </summary>
        public PhotoFolder CameraFolderItem
        {
            get
            {
                foreach (PhotoFolder photoFolder in this)
                {
                    if (photoFolder.Category == MediaFolderCategory.Camera)
                        return photoFolder;
                }
                return null;
            }
        }

        IPhotoFolder IPhotoFolderList.CameraFolder
        {
            get { return this.CameraFolderItem; }
        }
        /// <summary>
        /// The first Library folder: the storage's photo root, which a load adds first; null when
        /// absent.
        /// </summary>
        public PhotoFolder PicturesFolder
        {
            get
            {
                foreach (PhotoFolder photoFolder in this)
                {
                    if (photoFolder.Category == MediaFolderCategory.Library)
                        return photoFolder;
                }
                return null;
            }
        }

        /// <summary>
        /// Case-insensitive match on the full stored path, so callers must pass the rooted form Add
        /// produced, not the short path given to Add.
        /// </summary>
        public PhotoFolder FindByPath(string path)
        {
            foreach (PhotoFolder photoFolder in this)
            {
                if (string.Compare(photoFolder.Path, path, true) == 0)
                {
                    return photoFolder;
                }
            }
            return null;
        }

        IPhotoFolder IPhotoFolderList.Find(string path)
        {
            return this.FindByPath(path);
        }

        void IPhotoFolderList.Clear()
        {
            base.Clear();
        }

        bool IPhotoFolderList.Remove(IPhotoFolder item)
        {
            return base.Remove(item);
        }

        void IPhotoFolderList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        IPhotoFolder IPhotoFolderList.this[int index]
        {
            get { return base[index]; }
        }

        #endregion
    }
}
