using ZALRELIN.Device;

namespace MobileSync
{
    /// <summary>
    /// Implements the <see cref="IFavoriteItem"/> interface.
    /// </summary>
    /// <remarks>
    /// Enties in the <see cref="IFavoriteFolder"/> collection are
    /// contained in this wrapper. A shared memeber between all <see cref="IFavoriteItem"/>
    /// enties in a given <see cref="IFavoriteFolder"/> collection is
    /// the <see cref="FavoriteFolder"/> instance.
    /// </remarks>
    internal class FavoriteItem :
            SyncableDataItem<FolderMediaEntry>,
            IFavoriteItem
    {
        /// <summary>
        /// Reference to the parent <see cref="IFavoriteFolder"/> that contains
        /// this instance of the favorite item.
        /// </summary>
        private FavoriteFolder parent;

        /// <summary>
        /// The order of the favorite item in the folder.
        /// </summary>
        private int order;

        /// <summary>
        /// The media item pointed to by this favorite item.
        /// </summary>
        private IMedia media;

        /// <summary>
        /// The media folder that contains the <see cref="media">IMedia</see>
        /// item pointed to by this favorite item.
        /// </summary>
        private IMediaFolder folder;

        /// <summary>
        /// This constructor sets no record, so Id, FolderId and MediaId depend on SyncableDataItem
        /// supplying one before they are set.
        /// </summary>
        public FavoriteItem(FavoriteFolder parent)
        {
            this.parent = parent;
        }

        public FavoriteItem(FavoriteFolder parent, FolderMediaEntry record)
        : this(parent)
        {
            // Wraps an entry read from the device; its id, folder id and media id come straight
            // from this record.
            this.Record = record;
        }

        #region IFavoriteItem Members

        /// <summary>
        /// Accessor for the unique identifier of this item.
        /// </summary>
        public object Id
        {
            get { return this.Record.Id; }
            // The value must be a boxed long; any other type, including int, throws
            // InvalidCastException when unboxed.
            set { this.Record.Id = (long)value; }
        }

        /// <summary>
        /// Accessor for the unique identifier of the folder that
        /// contains this item.
        /// </summary>
        public object FolderId
        {
            get { return this.Record.FolderId; }
            set { this.Record.FolderId = (long)value; }
        }

        /// <summary>
        /// Accessor for the unique id of the underlying <see cref="IMedia"/> item.
        /// </summary>
        public object MediaId
        {
            get { return this.Record.MediaId; }
            set { this.Record.MediaId = (long)value; }
        }

        /// <summary>
        /// Accessor for the order/index of this item in the parent collection.
        /// </summary>
        public int Order
        {
            // Order, Media and Folder live only in this wrapper and are not part of the record, so
            // they are not saved to the device.
            get { return order; }
            set { order = value; }
        }

        /// <summary>
        /// Accessor for the underlying <see cref="IMedia"/> item.
        /// </summary>
        public IMedia Media
        {
            get { return media; }
            set { media = value; }
        }

        /// <summary>
        /// Accessor for the <see cref="IMediaFolder"/> that contains the underlying <see cref="IMedia"/>.
        /// </summary>
        public IMediaFolder Folder
        {
            get { return folder; }
            set { folder = value; }
        }

        #endregion

        #region IMobileItemSync Members

        /// <summary>
        /// Saving a single item runs the shared sync path, and the handler is called when that task
        /// completes.
        /// </summary>
        IAsyncTask IMobileItemSync.Save(SyncItemCompletedHandler handler, object state)
        {
            return BeginSync(handler, state);
        }
        #endregion
    }
}
