/*
 * Keeps the photo folders of a PhotoManager, numbering each new folder from a running counter and
 * locating folders by category or by path. Lookups scan the list in order and return the first
 * match, or null if there is none.
 */
namespace App.Backup.Internal {
    using ZALRELIN.Device;

    internal class PhotoFolderList : DataItemList<PhotoFolder, IPhotoFolder>, IPhotoFolderList {
        private PhotoManager manager;
        /// <summary>
        /// This counter is only ever incremented and is not reset by Clear or by removals, so
        /// folder numbers are not reused. The first folder gets 1 and the next gets 2.
        /// </summary>
        private int folderCounter;

        internal PhotoFolderList(PhotoManager manager) {
            this.manager = manager;
        }

        public PhotoFolder AddFolder(string path, MediaFolderCategory category) {
            // The folder name is the last path segment, so "DCIM/Camera" gives "Camera". Every
            // folder added here gets attributes 128.
            var folder = new PhotoFolder(manager, (folderCounter = folderCounter + 1), System.IO.Path.GetFileName(path), category, (MediaAttributes)128);
            Add(folder);
            return folder;
        }
        #region IPhotoFolderList

        IPhotoFolder IPhotoFolderList.Add(string path, MediaFolderCategory category) {
            return AddFolder(path, category);
        }

        public PhotoFolder CameraFolder {
            get {
                foreach (PhotoFolder folder in this)
                    if (folder.Category == (MediaFolderCategory)2)
                        return folder;
                return null;
            }
        }

        IPhotoFolder IPhotoFolderList.CameraFolder {
            get { return CameraFolder; }
        }

        public PhotoFolder RootFolder {
            get {
                foreach (PhotoFolder folder in this)
                    if (folder.Category == (MediaFolderCategory)1)
                        return folder;
                return null;
            }
        }

        public PhotoFolder FindByPath(string path) {
            // The comparison ignores case, so "DCIM" matches "dcim".
            foreach (PhotoFolder folder in this)
                if (string.Compare(folder.Path, path, true) == 0) return folder;
            return null;
        }

        IPhotoFolder IPhotoFolderList.Find(string path) {
            return FindByPath(path);
        }

        void IPhotoFolderList.Clear() {
            base.Clear();
        }

        bool IPhotoFolderList.Remove(IPhotoFolder folder) {
            return base.Remove(folder);
        }

        void IPhotoFolderList.RemoveAt(int index) {
            base.RemoveAt(index);
        }

        IPhotoFolder IPhotoFolderList.this[int index] {
            get { return base[index]; }
        }

        #endregion
    }
}
