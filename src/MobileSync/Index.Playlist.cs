/*
 * Keeps the device's playlists in memory and writes them back as one serialized object.
 * PlaylistCollection.ExecuteLoad clears the list and loads a PlaylistList through the device file
 * manager. It wraps each Playlist2 record and its PlaylistItem2 records and accepts their changes,
 * so loaded data starts without pending edits. Item edits pass through PlaylistItemList, which
 * marks an unchanged owning playlist as Modified. ExecuteSync gathers the records of all
 * playlists, with Playlist.Record pulling the current items into each one, and saves them in one
 * call. New playlist ids come from a per-collection counter, and new item ids come from a static
 * counter.
 */
using System;
using System.Collections;
using System.Drawing;
using ZALRELIN.Device;

namespace MobileSync
{
    /// <summary>
    /// 播放列表
    /// </summary>
    internal class Playlist : SyncableDataItem<Playlist2>, IPlaylist, IMobileAssignable, IBaseFolder,
        IObjectIdKeyDataItem, IDataItem, IMobileItemSync
    {
        PlaylistCollection m_playlists;

        /// <summary>
        /// Must exist before Record is touched, because the overridden Record getter reads it.
        /// </summary>
        PlaylistItemList m_items;

        /// <summary>
        /// Fixed attribute set returned by Attributes; nothing in this class changes it.
        /// </summary>
        MediaAttributes attribute = MediaAttributes.Local | MediaAttributes.AMS;

        #region Constructors
        /// <summary>
        /// Creates a new playlist; its id is assigned afterwards by PlaylistCollection.Add.
        /// </summary>
        internal Playlist(PlaylistCollection playlists, string name)
        {
            m_playlists = playlists;
            // Created before the Record.Title write, which goes through the overridden getter; the
            // reverse order would throw on the null list.
            m_items = new PlaylistItemList(this);
            Record.Title = name;
        }

        /// <summary>
        /// Wraps a loaded record; ExecuteLoad adds the items afterwards.
        /// </summary>
        internal Playlist(PlaylistCollection playlists, Playlist2 record)
        {
            m_playlists = playlists;
            m_items = new PlaylistItemList(this);
            Record = record;
        }

        /// <summary>
        /// Copies playlist settings from any IPlaylist and ignores other sources; the id and the
        /// items are not copied.
        /// </summary>
        public virtual void Assign(object src)
        {
            var srcPlaylist = src as IPlaylist;
            if (srcPlaylist != null)
            {
                Record.Title = ((IBaseFolder)srcPlaylist).Title;
                Record.PlayOrder = srcPlaylist.PlayOrder;
                Record.IsSmart = srcPlaylist.IsSmart;
                Record.IsFolder = srcPlaylist.IsFolder;
                Record.Shuffled = srcPlaylist.Shuffled;
                Record.ShuffleItems = srcPlaylist.ShuffleItems;
                Record.SmartCriteria = srcPlaylist.SmartCriteria;
                Record.SmartInfo = srcPlaylist.SmartInfo;

                // DateTime.MinValue counts as unset and leaves the current time; any other value
                // is converted with PathHelper.ToUtc.
                if (srcPlaylist.AddedTime != DateTime.MinValue)
                {
                    Record.AddedTime = PathHelper.ToUtc(srcPlaylist.AddedTime);
                }

                if (srcPlaylist.ModifiedTime != DateTime.MinValue)
                {
                    Record.ModifiedTime = PathHelper.ToUtc(srcPlaylist.ModifiedTime);
                }
            }
        }
        #endregion Constructors
        /// <summary>
        /// Every read overwrites record.Items with the records of the current item list, so a saved
        /// record matches the items. Plain property reads such as Title also pay for this rebuild.
        /// </summary>
        public override Playlist2 Record
        {
            get
            {
                var record = base.Record;
                record.Items = m_items.GetRecords<PlaylistItem2>();
                return record;
            }
        }

        /// <summary>
        /// Accepts the playlist's own changes first and then those of its item list.
        /// </summary>
        public override void AcceptChanges()
        {
            base.AcceptChanges();
            m_items.AcceptChanges();
        }

        public IAsyncTask GetThumbnail(IStreamStorage storage, Size resolution,
            SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        #region IPlaylist
        /// <summary>
        /// Boxed long, so comparing it against a boxed int fails.
        /// </summary>
        object IObjectIdKeyDataItem.Id { get { return Record.Id; } }

        /// <summary>
        /// Casts the long id to int; values outside int range are truncated.
        /// </summary>
        public int PlaylistId { get { return (int)Record.Id; } set { Record.Id = value; } }

        public string Title { get { return Record.Title; } set { Record.Title = value; } }

        /// <summary>
        /// Always reported as a normal playlist; IsAppleMusic is always false.
        /// </summary>
        public PlaylistKind Kind { get { return PlaylistKind.Normal; } }

        public MediaAttributes Attributes { get { return attribute; } }

        public MediaFolderCategory Category { get { return MediaFolderCategory.Playlist; } }

        /// <summary>
        /// Interface and class views of the same list; ExecuteLoad uses ItemCollection to reach
        /// ListAdd.
        /// </summary>
        IPlaylistItems IPlaylist.Items { get { return m_items; } }
        public PlaylistItemList ItemCollection { get { return m_items; } }

        private long ParentId { get { return Record.ParentId; } }

        /// <summary>
        /// Boxed long, like the Id above.
        /// </summary>
        object IPlaylist.ParentId { get { return Record.ParentId; } }

        public bool IsSmart { get { return Record.IsSmart; } }

        public bool IsFolder { get { return Record.IsFolder; } }

        public byte[] SmartCriteria { get { return Record.SmartCriteria; } }

        public byte[] SmartInfo { get { return Record.SmartInfo; } }

        public DateTime AddedTime { get { return Record.AddedTime; } }

        public DateTime ModifiedTime { get { return Record.ModifiedTime; } }

        public bool Shuffled { get { return Record.Shuffled; } }

        public bool Reversed { get { return Record.Reversed; } }

        public int PlayOrder { get { return Record.PlayOrder; } }

        public bool ShuffleItems { get { return Record.ShuffleItems; } }
        public bool IsAppleMusic { get { return false; } }
        #endregion IPlaylist
        #region IMobileSync
        /// <summary>
        /// Saving runs through BeginSync of the syncable base.
        /// </summary>
        IAsyncTask IMobileItemSync.Save(SyncItemCompletedHandler completed, object userState)
        {
            return BeginSync(completed, userState);
        }

        #endregion IMobileSync
    }

    /// <summary>
    /// One playlist entry that refers to its media by MediaId. Checked and Media live only on this
    /// wrapper and are never copied into the record.
    /// </summary>
    internal class PlaylistItem : SyncableDataItem<PlaylistItem2>, IPlaylistItem, IObjectIdKeyDataItem,
        IDataItem, IMobileItemSync
    {
        Playlist m_playlist;

        IPlayableMedia m_media;

        /// <summary>
        /// Shared across all playlists, so ids given to new items are unique within the process
        /// run, not per playlist. It starts at zero and is raised past the ids of loaded items.
        /// </summary>
        static int sn_itemId;

        #region Constructors
        /// <summary>
        /// Wraps a loaded item and raises the shared counter past its id. For example, loading
        /// items 5 and 9 leaves the counter at 9, so the next new item gets 10.
        /// </summary>
        public PlaylistItem(Playlist playlist, PlaylistItem2 record)
        {
            this.m_playlist = playlist;
            Record = record;
            if (record.Id > sn_itemId) sn_itemId = (int)record.Id;
        }

        /// <summary>
        /// Creates a new entry for mediaId; Order is not set here.
        /// </summary>
        public PlaylistItem(Playlist playlist, long mediaId)
        {
            this.m_playlist = playlist;

            Record.MediaId = mediaId;
            // Pre-increment: a counter of 9 gives id 10 and leaves the counter at 10.
            Record.Id = ++sn_itemId;

        }
        #endregion Constructors

        #region IPlaylistItem
        public object MediaId { get { return Record.MediaId; } }

        public int Order
        {
            get { return Record.Order; }
            set { Record.Order = value; }
        }

        object IObjectIdKeyDataItem.Id { get { return Record.Id; } }

        /// <summary>
        /// Casts the long id to int; values outside int range are truncated.
        /// </summary>
        public int ItemId { get { return (int)Record.Id; } set { Record.Id = value; } }

        public bool Checked { get; set; }

        public IPlayableMedia Media
        {
            get { return m_media; }
            set { m_media = value; }
        }
        #endregion
        #region IMobileSync
        IAsyncTask IMobileItemSync.Save(SyncItemCompletedHandler completed, object userState)
        {
            return BeginSync(completed, userState);
        }
        #endregion
    }

    /// <summary>
    /// The items of one playlist; adding, removing or changing items marks an unchanged playlist
    /// as Modified. A playlist that is already new or modified keeps its state.
    /// </summary>
    internal class PlaylistItemList : DataItemList<PlaylistItem, IPlaylistItem>, IPlaylistItems, ICollection, IEnumerable
    {
        /// <summary>
        /// Owning playlist whose state this list updates.
        /// </summary>
        Playlist m_playlist;

        #region Constructors
        public PlaylistItemList(Playlist playlist)
        { this.m_playlist = playlist; }
        #endregion Constructors

        /// <summary>
        /// Runs the base handling first; any other action kinds leave the playlist state alone.
        /// </summary>
        protected override void OnItemChanged(DataItemChangeEventArgs e)
        {
            base.OnItemChanged(e);

            switch (e.Action)
            {
                case DataItemAction.Change:
                case DataItemAction.Add:
                case DataItemAction.Delete:
                    // Only an unchanged playlist is marked; SetModified throws on a Modified one.
                    if (m_playlist.ItemState == DataItemState.Unchanged)
                    {
                        m_playlist.SetModified();
                    }
                    break;
            }
        }


        #region IPlaylistItems
        /// <summary>
        /// mediaId must be a boxed long; a boxed int makes the unboxing cast throw
        /// InvalidCastException.
        /// </summary>
        IPlaylistItem IPlaylistItems.Add(object mediaId)
        {
            var item = new PlaylistItem(m_playlist, (long)mediaId);
            base.Add(item);

            return item;
        }

        /// <summary>
        /// Linear scan that returns the first match, or null if none matches.
        /// </summary>
        public IPlaylistItem FindById(object id)
        {
            foreach (PlaylistItem item in this)
            {
                // Matches an id boxed as an int or as a long, as in the record.
                if (item.ItemId.Equals(id) || ((IObjectIdKeyDataItem)item).Id.Equals(id)) return item;
            }

            return null;
        }

        /// <summary>
        /// Scans from the end and removes only the last match. Unlike FindById, it compares only
        /// against the boxed long id, so a boxed int id never matches and the method returns false.
        /// </summary>
        public bool RemoveById(object id)
        {
            for (int i = Count - 1; i >= 0; i--)
            {
                IPlaylistItem item = this[i];
                if (((IObjectIdKeyDataItem)item).Id.Equals(id))
                {
                    RemoveAt(i);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This member and the ones below forward directly to the base list.
        /// </summary>
        bool IPlaylistItems.Contains(IPlaylistItem item)
        {
            return base.Contains(item);
        }

        void IPlaylistItems.Clear()
        {
            base.Clear();
        }

        bool IPlaylistItems.Remove(IPlaylistItem item)
        {
            return base.Remove(item);
        }

        void IPlaylistItems.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        IPlaylistItem IPlaylistItems.this[int index]
        {
            get { return base[index]; }
        }
        #endregion IPlaylistItems
    }

    /// <summary>
    /// 播放列表集合
    /// </summary>
    internal class PlaylistCollection : DataItemListSyncBase<Playlist, IPlaylist>, IPlaylists, ICollection, IEnumerable,
        IMobileListSync, IMobileSync, IMobileReadSync, IMobileWriteSync
    {
        /// <summary>
        /// Device whose file manager loads and saves the playlist object.
        /// </summary>
        BackupMobileDevice m_device;

        const string KeyPlaylist = "Playlist.list";

        /// <summary>
        /// Per-collection counter for new playlist ids; it starts at zero on every instance and
        /// is raised past the ids of loaded playlists.
        /// </summary>
        int m_lastPlaylistId;

        internal PlaylistCollection(BackupMobileDevice device)
        {
            m_device = device;
        }

        /// <summary>
        /// Replaces the contents with the stored list. A null result from LoadObject leaves the
        /// collection empty, and the method returns true either way.
        /// </summary>
        protected override bool ExecuteLoad(AsyncTask task, object userState)
        {
            base.ListClear();

            var playlists = m_device.FileManagerInternal.LoadObject<PlaylistList>(
                StringTable.GetString(1304));

            if (playlists != null)
            {
                // Loaded records and their Items must not be null, or the foreach throws.
                foreach (var record in playlists.Playlists)
                {
                    Playlist playlistInfo = new Playlist(this, record);
                    // Raises the counter so that Add hands out ids above every loaded one.
                    if (playlistInfo.PlaylistId > m_lastPlaylistId) m_lastPlaylistId = playlistInfo.PlaylistId;
                    base.ListAdd(playlistInfo);
                    // this playlist changes have been handled
                    playlistInfo.AcceptChanges();

                    // Load Items of playlist
                    foreach (PlaylistItem2 srcPlaylistItem in record.Items)
                    {
                        PlaylistItem dstPlayListItem = new PlaylistItem(playlistInfo, srcPlaylistItem);
                        playlistInfo.ItemCollection.ListAdd(dstPlayListItem);
                        // Each item is accepted right after it is added, so it starts with no
                        // pending change.
                        dstPlayListItem.AcceptChanges();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Because Playlist.Record refreshes Items on every read, the records gathered here carry
        /// each playlist's current items.
        /// </summary>
        protected override bool ExecuteSync(AsyncTask task, object userState)
        {
            var records = new PlaylistList();
            records.Playlists = GetRecords<Playlist2>();

            bool saved = m_device.FileManagerInternal.SaveObject(
                StringTable.GetString(1304), records);

            // On failure nothing is accepted, so the changes stay pending and the method returns
            // false.
            if (saved) AcceptChanges();

            return saved;
        }

        /// <summary>
        /// A null id converts to 0, and values outside int range throw OverflowException.
        /// </summary>
        IPlaylist IPlaylists.Find(object id)
        {
            // The id may be a boxed int or long whose value fits in an int.
            return Find(Convert.ToInt32(id));
        }

        /// <summary>
        /// Linear scan that returns the first playlist with this id, or null.
        /// </summary>
        public Playlist Find(int id)
        {
            foreach (Playlist record in this)
            {
                if (record.PlaylistId == id) return record;
            }

            return null;
        }

        /// <summary>
        /// Takes the next counter value: the first playlist of an empty collection gets id 1, and
        /// after loading ids 3 and 7 the next one gets 8.
        /// </summary>
        public IPlaylist Add(string name)
        {
            var playlist = new Playlist(this, name);
            playlist.PlaylistId = ++m_lastPlaylistId;

            Add(playlist);

            return playlist;
        }

        /// <summary>
        /// These members forward directly to the base list.
        /// </summary>
        bool IPlaylists.Contains(IPlaylist item)
        {
            return base.Contains(item);
        }

        void IPlaylists.Clear()
        {
            base.Clear();
        }

        bool IPlaylists.Remove(IPlaylist item)
        {
            return base.Remove(item);
        }

        void IPlaylists.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        IPlaylist IPlaylists.this[int index]
        {
            get { return base[index]; }
        }
    }
}
