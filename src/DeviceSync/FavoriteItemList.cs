using System;
using ZALRELIN.Device;

namespace DeviceSync
{
    /// <summary>
    /// The items of a favorite folder: each names a photo by its id.
    /// </summary>
    internal class FavoriteItemList : DataItemList<FavoriteItem, IFavoriteItem>, IFavoriteItems
    {
        private readonly FavoriteFolder parent;
        private long idCounter;

        public FavoriteItemList(FavoriteFolder parent)
        {
            this.parent = parent;
        }

        public IFavoriteItem Add(object folderId, object photoId)
        {
            FavoriteItem item = new FavoriteItem(parent, ++idCounter, folderId, photoId);
            Add(item);
            return item;
        }

        public IFavoriteItem FindById(object id)
        {
            foreach (IFavoriteItem item in this)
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

    internal class FavoriteItem : DataItem<FavoriteItem.FavoriteItemRecord>, IFavoriteItem
    {
        private IMediaFolder folder;
        private IMedia media;

        public FavoriteItem()
        {
        }

        public FavoriteItem(FavoriteFolder folder, long id, object folderId, object mediaId)
        {
            this.folder = folder;
            Record.Id = id;
            Record.FolderId = folderId;
            Record.MediaId = mediaId;
        }

        public object Id
        {
            get { return Record.Id; }
        }

        public object FolderId
        {
            get { return Record.FolderId; }
        }

        public object MediaId
        {
            get { return Record.MediaId; }
        }

        public int Order
        {
            get { return Record.Order; }
            set { Record.Order = value; }
        }

        public IMedia Media
        {
            get { return media; }
            set { media = value; }
        }

        public IMediaFolder Folder
        {
            get { return folder; }
            set { folder = value; }
        }

        /// <summary>
        /// A backup is read only: nothing is saved.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            return null;
        }

        internal class FavoriteItemRecord : DataRecord
        {
            public long Id;
            public object FolderId;
            public object MediaId;
            public int Order;
        }
    }
}
