using System;
using System.Drawing;
using ZALRELIN.Device;

namespace DeviceSync
{
    /// <summary>
    /// A photo folder of the backup and its photos. Nothing is written back.
    /// </summary>
    internal class MediaFolder : DataItem<MediaFolder.FolderRecord>, IPhotoFolder
    {
        private readonly PhotoManager manager;
        private readonly PhotoList items;

        public MediaFolder(PhotoManager manager, string path, MediaFolderCategory category)
        {
            this.manager = manager;
            this.items = new PhotoList(this);
            Record.FolderGuid = Guid.NewGuid();
            Record.Path = path;
            Record.Title = System.IO.Path.GetFileName(path);
            Record.Category = category;
        }

        public override void AcceptChanges()
        {
            base.AcceptChanges();
            items.AcceptChanges();
        }

        public PhotoManager Manager
        {
            get { return manager; }
        }

        public PhotoList ItemList
        {
            get { return items; }
        }

        IPhotoList IPhotoFolder.Items
        {
            get { return items; }
        }

        public Guid ItemGuid
        {
            get { return Record.FolderGuid; }
        }

        object IObjectIdKeyDataItem.Id
        {
            get { return Record.FolderGuid; }
        }

        public string Path
        {
            get { return Record.Path; }
        }

        public string Title
        {
            get { return Record.Title; }
            set { Record.Title = value; }
        }

        public MediaFolderCategory Category
        {
            get { return Record.Category; }
        }

        public MediaAttributes Attributes
        {
            get { return MediaAttributes.None; }
        }

        public IAsyncTask GetThumbnail(IStreamStorage storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            return new DummyAsyncTask(false, completed, userState);
        }

        /// <summary>
        /// A backup is read only: nothing is saved.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            return null;
        }

        internal class FolderRecord : DataRecord
        {
            public Guid FolderGuid;
            public string Path;
            public string Title;
            public MediaFolderCategory Category;
        }
    }

    /// <summary>
    /// The photos of one folder.
    /// </summary>
    internal class PhotoList : DataItemList<MediaFileItem, IPhoto>, IPhotoList
    {
        private readonly MediaFolder folder;

        public PhotoList(MediaFolder folder)
        {
            this.folder = folder;
        }

        public IPhoto Add(string destFileName)
        {
            return Add(destFileName, MediaType.Photo, DateTime.Now, DateTime.Now);
        }

        public IPhoto Add(string destFileName, MediaType mediaType, DateTime createTime, DateTime modifiedTime)
        {
            MediaFileItem item = new MediaFileItem(folder, destFileName, mediaType, createTime, modifiedTime);
            Add(item);
            return item;
        }

        public IPhoto Find(object id)
        {
            foreach (MediaFileItem item in this)
            {
                if (item.ObjectGuid.Equals(id))
                    return item;
            }
            return null;
        }
    }
}
