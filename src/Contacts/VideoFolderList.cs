/*
 * Keeps a list of video folders that are looked up by path without regard to case. GetOrAddFolder
 * adds a folder only when none has the same path, while AddFolder and Add always append, so paths
 * can repeat through them. CameraFolder creates the camera folder on first use, under the "My
 * Videos" folder of the card root taken from the sync provider's session. The explicit interface
 * members forward to the base list.
 */
using System;

using ZALRELIN.Device;

namespace Contacts
{
    #region Video Folder List
    internal class VideoFolderList : DataItemList<VideoFolder, IVideoFolder>, IVideoFolderList
    {
        #region Private Members
        private VideoSyncProvider _syncProvider;
        #endregion


        #region Constructor
        public VideoFolderList(VideoSyncProvider syncProvider)
        {
            _syncProvider = syncProvider;
        }
        #endregion

        #region IVideoFolderList Members
        /// <summary>
        /// Reuses an existing folder whose Path matches dirInfo.Path; otherwise it builds a new one
        /// from dirInfo, so its Id follows the category.
        /// </summary>
        public IVideoFolder GetOrAddFolder(IDeviceFileInfo dirInfo, MediaFolderCategory category)
        {
            IVideoFolder folder = FindByPath(dirInfo.Path);
            if (folder == null)
            {
                folder = new VideoFolder(dirInfo, category);
                base.Add(folder);
            }
            return folder;
        }

        public IVideoFolder AddFolder(string name, string path, MediaFolderCategory category)
        {
            IVideoFolder folder = new VideoFolder(name, path, category);
            base.Add(folder);
            return folder;
        }

        /// <summary>
        /// The title comes from PhotoFolderList.FolderName(path), and the folder is always
        /// appended, even if the path is already listed.
        /// </summary>
        public IVideoFolder Add(string path, MediaFolderCategory category)
        {
            return AddFolder(PhotoFolderList.FolderName(path), path, category);
        }

        public VideoFolder CameraFolder
        {
            get
            {
                VideoFolder cameraFolder = FindFolderByCategory();
                if (cameraFolder == null)
                {
                    // For example, a root of "E:\" or "E:" gives "E:\My Videos". Every link in the
                    // DeviceManager.Session.StorageInfos.Card chain must be non-null.
                    string cameraPath = PathHelper.CombinePath(_syncProvider.DeviceManager.Session.StorageInfos.Card.RootPath, "My Videos");
                    cameraFolder = new VideoFolder("My Videos", cameraPath, MediaFolderCategory.Camera);
                    Add(cameraFolder);
                    // The new folder is built with the title-and-path constructor, so its Id is 0
                    // rather than 3.
                    cameraFolder.AcceptChanges();
                }
                return cameraFolder;
            }
        }

        IVideoFolder IVideoFolderList.CameraFolder
        {
            get
            {
                return this.CameraFolder;
            }
        }

        IVideoFolder IVideoFolderList.Find(string path)
        {
            return FindByPath(path);
        }
        #endregion


        #region Find Methods
        public VideoFolder FindByPath(string path)
        {
            foreach (VideoFolder folder in this)
            {
                // String.Compare with ignoreCase true uses the current culture, so "E:\My Videos"
                // matches "e:\my videos". The first match in list order wins.
                if (String.Compare(folder.Path, path, true) == 0)
                    return folder;
            }
            return null;
        }

        /// <summary>
        /// Only the Camera category is checked; the first Camera folder in list order is returned,
        /// or null if there is none.
        /// </summary>
        public VideoFolder FindFolderByCategory()
        {
            foreach (VideoFolder folder in this)
            {
                if (folder.Category == MediaFolderCategory.Camera)
                    return folder;
            }
            return null;
        }
        #endregion

        void IVideoFolderList.Clear()
        {
            Clear();
        }

        bool IVideoFolderList.Remove(IVideoFolder item)
        {
            return Remove(item);
        }

        void IVideoFolderList.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        IVideoFolder IVideoFolderList.this[int index]
        {
            get => this[index];
        }
    }
    #endregion
}
