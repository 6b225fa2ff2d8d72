using System;

using ZALRELIN.Device;
using ZALRELIN.Common;

namespace DeviceSync
{
    /// <summary>
    /// Represents a Favorite Folder cls.
    /// </summary>
    internal class FavoriteFolder: DataItem<FavoriteFolder.FavoriteFolderRecord>, IFavoriteFolder
    {
        private PhotoManager owner;
        private FavoriteItemList items;
        private MediaAttributes attributes;

        #region Constructor and Destructor

        /// <summary>
        /// Initializes a new instance of the FavoriteFolder class.
        /// </summary>
        /// <param name="owner">the ower photo manager of the current object</param>
        /// <param name="defaultFolderId">The indentify of default folder.</param>
        /// <param name="subClass">The subclass of FavoriteFolder </param>
        /// <param name="name">The name of favorite</param>
        internal FavoriteFolder(PhotoManager owner, Guid defaultFolderId, FavoriteSubClass subClass, string name)
        {
            this.owner = owner;
            // Draws a new number from the owner, so creating folders advances that owner's shared
            // folder counter.
            Record.sequenceNumber = owner.NextFolderId();
            // Starts from the default of 0 and ORs in the editable-folder flags; these include
            // CanAdd, so IsHidden reports true for every folder made with this constructor.
            attributes |= MediaAttributes.CreateNewFolder |MediaAttributes.CanAdd | MediaAttributes.CanRename | MediaAttributes.Move| MediaAttributes.CanRemove;
            Record.defaultFolderId = defaultFolderId;
            // A new Guid is created on each call, so two folders with the same name are still
            // distinct to FindFavoriteFolder.
            Record.objectId = Guid.NewGuid();
            Record.title = name;
            Record.subClass = subClass;
            this.items = new FavoriteItemList(this);
        }

        /// <summary>
        ///  Initializes a new instance of the FavoriteFolder class.
        /// </summary>
        /// <param name="owner">the ower photo manager of the current object.</param>
        /// <param name="defaultFolderId">The indentify of default folder</param>
        /// <param name="record">favorite folder record</param>
        internal FavoriteFolder(PhotoManager owner, Guid defaultFolderId, FavoriteFolderRecord record)
            :base(record)
        {
            this.owner = owner;
            Record.defaultFolderId = defaultFolderId;
            this.items = new FavoriteItemList(this);

            // Snapshot taken before the switch, because the DefaultFolder branch resets attributes
            // to 0 and would otherwise lose the preserved flag.
            MediaAttributes oldAttrs = attributes;

            switch (record.subClass)
            {
                case FavoriteSubClass.User:           //标准文件列表
                case FavoriteSubClass.ReadLater:            //稍后阅读
                case FavoriteSubClass.BuildInQueue:         //内置队列
                case FavoriteSubClass.BlackBerryConnect:    //连接

                    attributes |= MediaAttributes.CanModify;
                    break;

                case FavoriteSubClass.Default:
                default:

                    // DefaultFolder and any unknown subclass get no editable attributes.
                    attributes = 0;     //还原默认列表
                    break;
            }

            // 保留非汉字字符标志位
            if ((oldAttrs & MediaAttributes.Dirty) == MediaAttributes.Dirty)
            {
                // Put back after the switch so that this one flag survives the reset above.
                attributes |= MediaAttributes.Dirty;
            }
        }

        /// <summary>
        /// Clears the synced attribute flag.
        /// </summary>
        private void ClearSyncedAttribute()
        {
            attributes &= ~MediaAttributes.Dirty;
        }

        /// <summary>
        /// Saves the favorite items. Not supported.
        /// </summary>
        /// <param name="callback">The destnation method.</param>
        /// <param name="userState">The state information.</param>
        /// <returns>no task</returns>
        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            return null;
        }

        /// <summary>
        /// Gets corver data stream
        /// </summary>
        /// <param name="storage">The stream storage information.</param>
        /// <param name="resolution">Cover the target resolution</param>
        /// <param name="completed">callback</param>
        /// <param name="userState">status information</param>
        /// <returns>async task</returns>
        public IAsyncTask GetThumbnail(IStreamStorage storage, System.Drawing.Size resolution,
                SyncCompletedHandler completed, object userState)
        {
            // Looks up the cover by its Guid among the manager's loaded photos; an unset cover or
            // one that was not loaded falls through to the dummy task.
            MediaFileItem photo = Manager.FindPhoto(CoverMedia);
            if (null != photo)
            {
                return photo.GetThumbnail(storage, resolution, completed, userState);
            }

            // A non-null task is always returned, so callers still get their completion callback
            // even when there is no cover.
            return new DummyAsyncTask(false, completed, userState);
        }

        #endregion Constructor and Destructor

        object IObjectIdKeyDataItem.Id
        {
            get { return Record.objectId; }
        }

        /// <summary>
        /// Gets folder sequence number
        /// </summary>
        public int SequenceNumber
        {
            get { return Record.sequenceNumber; }
        }

        /// <summary>
        /// Favorite indentify
        /// </summary>
        public Guid ObjectId
        {
            get { return Record.objectId; }
        }

        object IFavoriteFolder.DefaultFolderId
        {
            get { return Record.defaultFolderId; }
        }

        /// <summary>
        /// Default folder indentify
        /// </summary>
        public Guid DefaultFolderGuid
        {
            get { return Record.defaultFolderId; }
        }

        object IFavoriteFolder.CoverMediaId
        {
            get
            {
                return CoverMedia;
            }
            set
            {
                CoverMedia = (Guid)value;
            }
        }

        /// <summary>
        /// Favorite cover indentify
        /// </summary>
        public Guid CoverMedia
        {
            get
            {
                return Record.coverMediaId;
            }
            set
            {
                if (Record.coverMediaId != value)
                {
                    Record.coverMediaId = value;
                }
            }
        }

        /// <summary>
        /// Gets whether the folder is hidden.
        /// </summary>
        public bool IsHidden
        {
            // The check is on the CanAdd flag, not on Record.isHidden.
            get { return (attributes & MediaAttributes.CanAdd) == MediaAttributes.CanAdd; }
        }

        public string Title
        {
            get { return Record.title; }
            set
            {
                if (Record.title != value)
                {
                    Record.title = value;
                }
            }
        }

        public MediaFolderCategory Category
        {
            get { return MediaFolderCategory.Virtual; }
        }

        /// <summary>
        /// Gets Favorite subclass
        /// </summary>
        public FavoriteSubClass SubClass
        {
            get { return Record.subClass; }
        }

        IFavoriteItems IFavoriteFolder.Items
        {
            get { return items; }
        }

        /// <summary>
        /// Gets Favorite album items.
        /// </summary>
        public FavoriteItemList ItemList
        {
            get { return items; }
        }

        /// <summary>
        /// Gets the attributes of the collection.
        /// </summary>
        public MediaAttributes Attributes
        {
            get { return attributes; }
        }

        /// <summary>
        /// A favorite folder groups photos of other folders and has no path of its own.
        /// </summary>
        public string Path
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Gets the owning photo manager
        /// </summary>
        public PhotoManager Manager
        {
            get { return owner; }
        }

        /// <summary>
        ///  Favorite Folder records
        /// </summary>
        public class FavoriteFolderRecord : DataRecord
        {
            public int sequenceNumber;
            public Guid objectId;
            public Guid defaultFolderId;
            public string title;
            public FavoriteSubClass subClass;
            public Guid coverMediaId;
            /// <summary>
            /// isHidden and category on the record are not read by FavoriteFolder; IsHidden and
            /// Category come from attributes and a constant instead.
            /// </summary>
            public bool isHidden = true;
            public MediaFolderCategory category = MediaFolderCategory.Virtual;
        }
    }
}
