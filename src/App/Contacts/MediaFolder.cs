using System;
using System.Drawing;
using ZALRELIN.Device;

namespace App.Contacts
{
    /// <summary>
    /// A photo album of the backup's photo library, holding the album's pictures and films. A
    /// backup is only read: nothing is saved.
    /// </summary>
    internal class MediaFolder : DataItem<MediaFolder.Playlist2>, IPhotoFolder
    {
        /// <summary>
        /// One album row of the photo library.
        /// </summary>
        public class Playlist2 : DataRecord
        {
            public int Number;
            public Guid ItemGuid;
            public string Title;
            public Guid KeyPhotoGuid;
            public MediaFolderCategory FolderCategory;
            public ToggleState State;
            public int FolderKind;

            public Playlist2() { }

            public Playlist2(int number, Guid itemGuid, string title, MediaFolderCategory category, ToggleState state)
            {
                Number = number;
                ItemGuid = itemGuid;
                Title = title;
                FolderCategory = category;
                State = state;
            }
        }

        private readonly PhotoManager manager;
        private readonly PhotoList items;

        public MediaFolder(PhotoManager manager, Playlist2 record) : base(record)
        {
            this.manager = manager;
            items = new PhotoList();
        }

        public PhotoManager Manager { get { return manager; } }
        public PhotoList ItemList { get { return items; } }
        IPhotoList IPhotoFolder.Items { get { return items; } }
        public int RecordNumber { get { return Record.Number; } }
        public Guid PersistentId { get { return Record.ItemGuid; } }
        public Guid ObjectId { get { return Record.ItemGuid; } }
        object IObjectIdKeyDataItem.Id { get { return ObjectId; } }
        public string Title { get { return Record.Title; } set { Record.Title = value; } }
        public string Path { get { return Record.Title; } }
        public MediaFolderCategory Category { get { return Record.FolderCategory; } }
        public MediaAttributes Attributes { get { return MediaAttributes.None; } }

        public IAsyncTask GetThumbnail(IStreamStorage storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            return null;
        }
    }

    /// <summary>
    /// The pictures and films of one album.
    /// </summary>
    internal class PhotoList : DataItemList<MediaItem, IPhoto>, IPhotoList
    {
        public IPhoto Add(string destFileName)
        {
            throw new NotSupportedException();
        }

        public IPhoto Add(string destFileName, MediaType mediaType, DateTime createTime, DateTime modifiedTime)
        {
            throw new NotSupportedException();
        }

        public IPhoto Find(object id)
        {
            foreach (MediaItem item in this)
            {
                if (item.ObjectId.Equals(id))
                    return item;
            }
            return null;
        }
    }

    /// <summary>
    /// The albums of the backup's photo library.
    /// </summary>
    internal class PhotoFolderList : DataItemList<MediaFolder, IPhotoFolder>, IPhotoFolderList
    {
        private readonly PhotoManager manager;

        public PhotoFolderList(PhotoManager manager)
        {
            this.manager = manager;
        }

        public IPhotoFolder Add(string path, MediaFolderCategory category)
        {
            throw new NotSupportedException();
        }

        public IPhotoFolder Find(string path)
        {
            return FindCategory(folder => folder.Path == path);
        }

        public IPhotoFolder CameraFolder
        {
            get { return FindCategory(folder => folder.Category == MediaFolderCategory.Camera); }
        }

        /// <summary>
        /// The library's favourites album, or null.
        /// </summary>
        public MediaFolder FavoriteFolder
        {
            get { return FindCategory(folder => folder.Category == MediaFolderCategory.User); }
        }

        /// <summary>
        /// Accepts the changes of every album's items, after the albums' own.
        /// </summary>
        public void CommitChanges()
        {
            foreach (MediaFolder folder in this)
                folder.ItemList.AcceptChanges();
        }

        private MediaFolder FindCategory(Predicate<MediaFolder> match)
        {
            foreach (MediaFolder folder in this)
            {
                if (match(folder))
                    return folder;
            }
            return null;
        }
    }
}
