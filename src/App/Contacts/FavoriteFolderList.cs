using System;
using System.Drawing;
using ZALRELIN.Device;

namespace App.Contacts
{
    /// <summary>
    /// A special album of the backup's photo library (imports, people, places ...), listing the
    /// pictures it shares with the albums.
    /// </summary>
    internal class AlbumSource : DataItem<AlbumSource.Album>, IFavoriteFolder
    {
        /// <summary>
        /// One special album row of the photo library.
        /// </summary>
        public class Album : DataRecord
        {
            public int Number;
            public Guid ItemGuid;
            public string Title;
            public Guid KeyPhotoGuid;
            public MediaFolderCategory FolderCategory;
            public FavoriteSubClass SubClass;
            public ToggleState State;
        }

        private readonly FavoriteItemList items = new FavoriteItemList();

        public AlbumSource(Album record) : base(record)
        {
        }

        public int RecordNumber { get { return Record.Number; } }
        public object Id { get { return Record.ItemGuid; } }
        public object DefaultFolderId { get { return null; } }
        public FavoriteSubClass SubClass { get { return Record.SubClass; } }
        public object CoverMediaId { get { return Record.KeyPhotoGuid; } set { Record.KeyPhotoGuid = (Guid)value; } }
        public IFavoriteItems Items { get { return items; } }
        internal FavoriteItemList ItemList { get { return items; } }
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
    /// A picture's place in a special album: it points at the picture (AssetGuid) that an album
    /// of PhotoManager holds.
    /// </summary>
    internal class FavoriteItem : DataItem<FavoriteItem.ItemRecord>, IFavoriteItem
    {
        public class ItemRecord : DataRecord
        {
            public Guid Number;
            public Guid AssetGuid;
            public MediaFolderCategory FolderCategory;
            public int Order;
        }

        private IMedia media;
        private IMediaFolder folder;

        public FavoriteItem(ItemRecord record) : base(record)
        {
        }

        public object Id { get { return Record.Number; } }
        public object FolderId { get { return folder != null ? folder.Id : null; } }
        public object MediaId { get { return Record.AssetGuid; } }
        public int Order { get { return Record.Order; } set { Record.Order = value; } }
        public IMedia Media { get { return media; } set { media = value; } }
        public IMediaFolder Folder { get { return folder; } set { folder = value; } }

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            return null;
        }
    }

    internal class FavoriteItemList : DataItemList<FavoriteItem, IFavoriteItem>, IFavoriteItems
    {
        public IFavoriteItem Add(object folderId, object photoId)
        {
            throw new NotSupportedException();
        }

        public IFavoriteItem FindById(object id)
        {
            foreach (FavoriteItem item in this)
            {
                if (item.Id.Equals(id))
                    return item;
            }
            return null;
        }

        public bool RemoveById(object id)
        {
            IFavoriteItem item = FindById(id);
            return item != null && Remove(item);
        }
    }

    /// <summary>
    /// The special albums of the backup's photo library, read after the albums so that each of
    /// their pictures is found in PhotoManager's albums.
    /// </summary>
    internal class FavoriteFolderList : DataItemList<AlbumSource, IFavoriteFolder>, IFavoriteFolders
    {
        private readonly PhotoManager manager;
        private SyncState syncState;

        public FavoriteFolderList(PhotoManager manager)
        {
            this.manager = manager;
        }

        public AsyncTask CreateLoadTask(bool firstLoad)
        {
            return new AsyncTask(LoadWork, firstLoad);
        }

        private bool LoadWork(AsyncTask task, object firstLoad)
        {
            ListClear();
            BackupMobileDevice device = manager.Device;
            using (var db = new MediaLibraryReader(device.ProductVersion, device.BackupInfo.PhotoDBFullPath))
            {
                foreach (AlbumSource.Album row in db.GetAlbums())
                {
                    AlbumSource album = new AlbumSource(row);
                    ListAdd(album);
                    foreach (FavoriteItem.ItemRecord entry in db.GetAssetsInAlbum(album))
                    {
                        FavoriteItem item = new FavoriteItem(entry);
                        MediaItem media = manager.FindItemByGuid(entry.AssetGuid);
                        if (media == null)
                            continue;
                        item.Media = media;
                        item.Folder = media.Folder;
                        album.ItemList.ListAdd(item);
                    }
                    album.ItemList.AcceptChanges();
                }
            }
            AcceptChanges();
            syncState = SyncState.Loaded;
            return true;
        }

        public IFavoriteFolder Add(object defaultFolderId, string name)
        {
            throw new NotSupportedException();
        }

        public IFavoriteFolder Add(object defaultFolderId, FavoriteSubClass subClass, string name)
        {
            throw new NotSupportedException();
        }

        public IFavoriteFolder Find(object id)
        {
            foreach (AlbumSource album in this)
            {
                if (album.Id.Equals(id))
                    return album;
            }
            return null;
        }

        public SyncState SyncState { get { return syncState; } }
        public MobileSyncSupports SyncSupports { get { return MobileSyncSupports.Read; } }
        public MobileSyncMethods SupportSyncMethods { get { return MobileSyncMethods.Load; } }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = new AsyncTask(LoadWork, false, completed, userState);
            task.Start();
            return task;
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            throw new NotSupportedException();
        }
    }
}
