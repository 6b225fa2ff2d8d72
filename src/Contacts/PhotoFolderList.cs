/*
 * Holds the photo folders found on the device, identified by path, and gives PhotoSyncManager ways
 * to reuse or create folders while it walks the device. Lookups are linear scans, and paths are
 * compared without regard to case. The camera folder is the first folder with the Camera category,
 * and DefaultCameraFolder creates one under the storage card root when none exists. The explicit
 * interface members forward straight to the base list.
 */
using System;
using System.Collections.Generic;
using System.Text;

using ZALRELIN.Device;

namespace Contacts
{
    class PhotoFolderList : DataItemList<PhotoAlbum, IPhotoFolder>, IPhotoFolderList
    {
        /// <summary>
        /// Owning manager, used here only to reach the device session for the card root path.
        /// </summary>
        PhotoSyncManager m_parent; 
         
        public PhotoFolderList(PhotoSyncManager parent)
        {
            m_parent = parent;
        }

        /// <summary>
        /// Calling this twice with the same path, in any letter case, returns the same folder
        /// instead of adding a second one.
        /// </summary>
        public IPhotoFolder GetOrAddFolder(IDeviceFileInfo diInfo, MediaFolderCategory category)
        {
            IPhotoFolder ip = Find(diInfo.Path);

            if (ip == null)
            {
                ip = new PhotoAlbum(diInfo, category);
                Add(ip);
            }

            return ip;
        }

        /// <summary>
        /// Adds unconditionally, with no duplicate check, unlike GetOrAddFolder.
        /// </summary>
        public IPhotoFolder CreateFolder(string name, string path, MediaFolderCategory category)
        {
            IPhotoFolder ip = new PhotoAlbum(name, path, category);
            Add(ip);
            return ip;
        }

        /// <summary>
        /// Returns the first Camera folder in list order, or null when there is none.
        /// </summary>
        public PhotoAlbum FindCategoryFolder()
        {
            foreach (PhotoAlbum folder in this)
            {
                if (folder.Category == MediaFolderCategory.Camera)
                {
                    return folder;
                }
            }
            return null;
        }

        #region IPhotoFolderList Members

        public IPhotoFolder Add(string path, MediaFolderCategory category)
        {
            return CreateFolder(FolderName(path), path, category);
        }

        /// <summary>
        /// The last part of a phone path such as E:\Images\, whichever separator it uses.
        /// </summary>
        internal static string FolderName(string path)
        {
            // For "E:\Images\" the trailing separator is removed, leaving "E:\Images", and the
            // last separator is at index 2, so "Images" is returned; a path with no separator
            // returns whole because -1 + 1 is 0.
            string trimmed = path.TrimEnd('\\', '/');
            return trimmed.Substring(trimmed.LastIndexOfAny(new[] { '\\', '/' }) + 1);
        }

        public PhotoAlbum DefaultCameraFolder
        {
            get
            {
                PhotoAlbum camera = FindCategoryFolder();
                if (camera == null)
                {
                    string storeRoot = m_parent.Device.Session.StorageInfos.Card.RootPath;
                    string path = PathHelper.CombinePath(storeRoot, StringTable.GetString(4567));

                    // create camera
                    camera = new PhotoAlbum(StringTable.GetString(4594), path, MediaFolderCategory.Camera);
                    Add(camera);
                    // The new camera folder is accepted right after being added, in the same way
                    // the sync walk accepts the folders it keeps.
                    camera.AcceptChanges();
                }
                return camera;
            }
        }

        IPhotoFolder IPhotoFolderList. CameraFolder
        {
            get { return this.DefaultCameraFolder; }
        }

        public IPhotoFolder Find(string path)
        {
            foreach (PhotoAlbum folder in this)
            {
                // Case-insensitive comparison, so "E:\Photos" matches "e:\photos".
                if (String.Compare(folder.Path, path, true) == 0)
                {
                    return folder;
                }
            }
            return null;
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
