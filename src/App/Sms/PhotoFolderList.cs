using System;
using System.Collections.Generic;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols.Packets;
using System.Diagnostics.CodeAnalysis;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Common;

namespace App.Sms
{
    internal class PhotoFolderList : DataItemList<PhotoFolder, IPhotoFolder>, IPhotoFolderList
    {
        PhotoSyncManager owner;

        internal PhotoFolderList(PhotoSyncManager owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Adds a new item with the specified path and category to the collection
        /// </summary>
        /// <param name="path">The path of the folder to create</param>
        /// <param name="category">The category of the new folder</param>
        /// <returns>The new folder that was created</returns>
        public IPhotoFolder Add(string path, MediaFolderCategory category)
        {
            // Slashes are normalized before the path is stored, so later FindByPath calls compare
            // against the normalized form.
            path = DataConverter.NormalizeSlashes(path);
            // The folder gets every capability flag and is added through the list's public Add,
            // unlike the camera folder built in DefaultCameraFolder.
            PhotoFolder folder = new PhotoFolder(owner, path, category, MediaAttributes.CanCreate
                | MediaAttributes.CanModify
                | MediaAttributes.CanRemove
                | MediaAttributes.CanGetCount
                | MediaAttributes.CanGetEnumerator);
            this.Add(folder);
            return folder;
        }

        /// <summary>
        /// Returns the first Camera folder in list order. When there is none, a getter call creates
        /// "dcim\camera" under the card root, adds it and accepts it as unchanged, so reading this
        /// property can grow the list by one.
        /// </summary>
        public PhotoFolder DefaultCameraFolder
        {
            get
            {
                foreach (PhotoFolder folder in this)
                {
                    if (folder.Category == MediaFolderCategory.Camera)
                    {
                        return folder;
                    }
                }
                PhotoFolder folder1 = new PhotoFolder(owner, DataConverter.CombinePaths(this.owner.Device.StorageInfos.Card.RootPath, @"dcim\camera"), MediaFolderCategory.Camera,
                    MediaAttributes.CanCreate
                        | MediaAttributes.CanRemove
                        | MediaAttributes.CanModify
                        | MediaAttributes.CanGetCount
                        | MediaAttributes.CanGetEnumerator);
                // ListAdd followed by AcceptChanges makes the created folder look existing rather
                // than pending creation.
                ListAdd(folder1);
                folder1.AcceptChanges();
                return folder1;
            }
        }

        IPhotoFolder IPhotoFolderList.CameraFolder
        {
            get
            {
                return DefaultCameraFolder;
            }
        }

        /// <summary>
        /// Finds the photo category folder
        /// </summary>
        /// <param name="category">The MediaCategory</param>
        /// <returns>The specified folder if one was found, otherwise return null</returns>
        public PhotoFolder FindByCategory(MediaFolderCategory category)
        {
            foreach (PhotoFolder folder in this)
            {
                if (folder.Category == category)
                {
                    return folder;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the folder with the specified id
        /// </summary>
        /// <param name="id">The id of the folder to find</param>
        /// <returns>The folder, otherwise null</returns>
        public PhotoFolder FindById(int id)
        {
            // The first folder with a matching id wins; null is returned when none matches.
            foreach (PhotoFolder folder in this)
            {
                if (folder.FolderId == id)
                {
                    return folder;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the folder with the specified path
        /// </summary>
        /// <param name="path">The path of the folder</param>
        /// <returns>The folder, otherwise null</returns>
        public PhotoFolder FindByPath(string path)
        {
            foreach (PhotoFolder folder in this)
            {
                // Paths are compared case-insensitively, so "DCIM/Camera" matches "dcim/camera".
                // Separators are not normalized here, and the first match wins.
                if (String.Compare(folder.Path, path, true) == 0)
                {
                    return folder;
                }
            }
            return null;
        }

        IPhotoFolder IPhotoFolderList.Find(string path)
        {
            return FindByPath(path);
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
            get
            {
                return base[index];
            }
        }
    }
}
