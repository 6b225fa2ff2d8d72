using ZALRELIN.Device;

namespace DeviceSync
{
    /// <summary>
    /// The backup's photo folders; the photos that are read all go to the library folder.
    /// </summary>
    internal class PhotoFolderList : DataItemList<MediaFolder, IPhotoFolder>, IPhotoFolderList
    {
        private readonly PhotoManager manager;

        public PhotoFolderList(PhotoManager manager)
        {
            this.manager = manager;
        }

        /// <summary>
        /// The library folder, added to the list when it is not there.
        /// </summary>
        public MediaFolder PhotoLibrary
        {
            get
            {
                MediaFolder folder = FindByCategory(MediaFolderCategory.Library);
                if (folder == null)
                    folder = (MediaFolder)Add(string.Empty, MediaFolderCategory.Library);
                return folder;
            }
        }

        public IPhotoFolder CameraFolder
        {
            get { return FindByCategory(MediaFolderCategory.Camera); }
        }

        public IPhotoFolder Add(string path, MediaFolderCategory category)
        {
            MediaFolder folder = new MediaFolder(manager, path, category);
            Add(folder);
            return folder;
        }

        public IPhotoFolder Find(string path)
        {
            foreach (MediaFolder folder in this)
            {
                if (folder.Path == path)
                    return folder;
            }
            return null;
        }

        private MediaFolder FindByCategory(MediaFolderCategory category)
        {
            foreach (MediaFolder folder in this)
            {
                if (folder.Category == category)
                    return folder;
            }
            return null;
        }
    }
}
