/*
 * Keeps the folders of a VideoManager and gives them ids from a counter owned by the list. Add
 * builds and appends a VideoFolder with the next id; Find looks up a folder by path ignoring case,
 * FindByCategory by category, and both return the first match or null. The explicit
 * IVideoFolderList members pass straight to the base list.
 */
namespace DeviceSync
{
    using System;
    using System.Collections;
    using ZALRELIN.Device;

    internal class VideoFolderList : 
        DataItemList<VideoFolder, IVideoFolder>, 
        IVideoFolderList, 
        ICollection, 
        IEnumerable
    {
        private VideoManager manager;
        /// <summary>
        /// Never reset, not even by Clear, so folder ids keep rising across reloads and are not
        /// reused.
        /// </summary>
        private long lastFolderId;

        public VideoFolderList(VideoManager manager)
        {
            this.manager = manager;
        }

        /// <summary>
        /// The new folder gets the manager, the next id, the path and the category.
        /// </summary>
        public IVideoFolder Add(string path, MediaFolderCategory category)
        {
            // The pre-increment makes the first folder's id 1; after three adds and a Clear, the
            // next folder gets id 4.
            VideoFolder item = new VideoFolder(this.manager, ++this.lastFolderId, path, category);
            this.Add(item);
            return item;
        }

        public IVideoFolder Find(string path)
        {
            foreach (IVideoFolder folder in this)
            {
                // Compared with CurrentCultureIgnoreCase, so paths that differ only in letter case
                // match the same folder.
                if (string.Equals(folder.Path, path, StringComparison.CurrentCultureIgnoreCase))
                {
                    return folder;
                }
            }
            return null;
        }

        public VideoFolder FindByCategory(MediaFolderCategory category)
        {
            foreach (VideoFolder folder in this)
            {
                if (folder.Category == category)
                {
                    return folder;
                }
            }
            return null;
        }

        /// <summary>
        /// Always returns null.
        /// </summary>
        public IVideoFolder CameraFolder
        {
            get
            {
                return null;
            }
        }

        void IVideoFolderList.Clear()
        {
            base.Clear();
        }

        bool IVideoFolderList.Remove(IVideoFolder folder)
        {
            return base.Remove(folder);
        }

        void IVideoFolderList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        IVideoFolder IVideoFolderList.this[int index]
        {
            get
            {
                return base[index];
            }
        }
    }
}
