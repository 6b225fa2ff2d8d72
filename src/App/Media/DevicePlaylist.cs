/*
 * Wraps one playlist record from a media source and turns its pending local state into a queued
 * save. Local edits mark the item Added, Modified or Deleted through the DataItem base; Save
 * builds a PlaylistSaveOperation and enqueues it on the manager's secondary queue, so Manager must
 * be set before Save or Store is used. When it runs, the operation chooses create, delete or
 * rename-and-update by ItemState. On completion it clears the pending attribute flags, reloads the
 * record for new playlists, accepts changes on both the item list and the playlist, then invokes
 * the caller's callback.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.IO;

using ZALRELIN.Device;

namespace App.Media
{
	/// <summary>
	/// Record holds all persisted values and most properties read straight from it, while
	/// _attributes tracks pending-save flags outside the record.
	/// </summary>
	internal class DevicePlaylist : DataItem<DevicePlaylist.PlaylistRecord>, IPlaylist, IObjectIdKeyDataItem
    {
		/// <summary>
		/// Owning collection that supplies the connection and both queues; it is null until Manager
		/// is assigned, so Store, Queue, PendingQueue and Save fail before that.
		/// </summary>
		private PlaylistCollection _iPod;
		/// <summary>
		/// Created in both constructors with this playlist as owner, so adding, deleting or
		/// clearing items can mark the playlist Modified.
		/// </summary>
		private PlaylistItemCollection _items;
        /// <summary>
        /// Pending-save flags: CreateSaveOperation ORs in Modified or IsDeleteting, and
        /// OnCompleting clears all three pending flags whatever the result.
        /// </summary>
        private MediaAttributes _attributes;

        /// <summary>
        /// Playlist created locally. It starts flagged NewAdded so the save clears the flag once it
        /// has run.
        /// </summary>
        public DevicePlaylist(long playlistId, string title)
		{
            Record = new PlaylistRecord(playlistId, title);
			_items = new PlaylistItemCollection(this);
            _attributes = MediaAttributes.NewAdded;
        }

        /// <summary>
        /// Wraps a playlist read from the source; _attributes keeps its default value because only
        /// the local constructor sets NewAdded.
        /// </summary>
        public DevicePlaylist(IPlaylistInfo playlistInfo)
        {
            ReplaceRecord(playlistInfo);
            _items = new PlaylistItemCollection(this);
        }

        /// <summary>
        /// Replaces the whole record, so an unsaved Title change is lost; used after saves to take
        /// the source's stored values.
        /// </summary>
        public void ReplaceRecord(IPlaylistInfo playlistInfo)
        {
            Record = new PlaylistRecord(playlistInfo);
        }

        /// <summary>
        /// Returns the operation at once; the work happens when the secondary queue processes it,
        /// not during this call.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            IDeviceOperation task = CreateSaveOperation(callback, userState);
            _iPod.SecondaryQueue.Enqueue((IRefreshable)task);
            return task;
        }

        /// <summary>
        /// Flags are set from the state at creation time, while the operation rereads ItemState
        /// when it executes; Unchanged adds no flag. Example: a locally created playlist in Added
        /// state gets Modified ORed in, so it carries NewAdded | Modified until completion.
        /// </summary>
        public IDeviceOperation CreateSaveOperation(SyncItemCompletedHandler callback, object userState)
        {
            switch (base.ItemState)
            {
                case DataItemState.Added:
                    _attributes |= MediaAttributes.Modified;
                    break;

                case DataItemState.Modified:
                    _attributes |= MediaAttributes.Modified;
                    break;

                case DataItemState.Deleted:
                    _attributes |= MediaAttributes.IsDeleteting;
                    break;
            }

            var task = new PlaylistSaveOperation(this, callback, userState);

            // Progress starts Store and Completed stops it; handlers are attached to each new
            // operation and are not detached here.
            task.Progress += new EventHandler(task_Progress);
            task.Completed += new EventHandler(task_Completed);

            return task;
        }

        void task_Completed(object sender, EventArgs e)
        {
            Store.Stop();
        }

        void task_Progress(object sender, EventArgs e)
        {
            Store.Start();
        }

        /// <summary>
        /// Returns null without invoking completed, so callers get no task for playlist thumbnails.
        /// </summary>
        public IAsyncTask GetThumbnail(IStreamStorage storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public long ItemId
        {
            get { return Record.PlaylistId; }
        }

        /// <summary>
        /// Key for keyed lookups; boxes the same PlaylistId that ItemId returns.
        /// </summary>
        object IObjectIdKeyDataItem.Id
        {
            get { return Record.PlaylistId; }
        }

        public string Title
        {
            get { return Record.Name; }
            set { Record.Name = value; }
        }

        public MediaFolderCategory Category
        {
            get { return MediaFolderCategory.Playlist; }
        }

        public PlaylistItemCollection ItemList
        {
            get { return _items; }
        }

        IPlaylistItems IPlaylist.Items
        {
            get { return ItemList; }
        }

        public PlaylistKind Kind
        {
            get { return Record.Kind2; }
        }

        public MediaAttributes Attributes
        {
            get { return _attributes; }
        }

        internal PlaylistCollection Manager
        {
            get { return _iPod; }
            set { _iPod = value; }
        }

        public IMediaSource Store
        {
            get { return _iPod.Connection; }
        }

        public ApartmentGate PendingQueue
        {
            get { return _iPod.PrimaryQueue; }
        }

        public ApartmentGate Queue
        {
            get { return _iPod.SecondaryQueue; }
        }

        public bool IsSmart
        {
            get { return Record.IsSmart2; }
        }

        public byte[] SmartCriteria
        {
            get { return Record.Criteria; }
        }

        public byte[] SmartInfo
        {
            get { return Record.Info; }
        }

        public DateTime AddedTime
        {
            get { return Record.Added; }
        }

        public DateTime ModifiedTime
        {
            get { return Record.Modified; }
        }

        public object ParentId
        {
            get { return Record.FolderId; }
        }

        public bool IsFolder
        {
            get { return Record.IsFolder2; }
        }

        public int PlayOrder
        {
            get { return Record.PlayOrder2; }
        }

        public bool Shuffled
        {
            get { return Record.Shuffled2; }
        }

        public bool ShuffleItems
        {
            get { return Record.ShuffleItems2; }
        }

        /// <summary>
        /// True only for a positive AppleMusicId; zero or a negative value counts as false.
        /// </summary>
        public bool IsAppleMusic
        {
            get { return (Record.AppleMusicId > 0); }
        }

        /// <summary>
        /// Plain field bag for one playlist; fields are public and changed directly, for example
        /// Title's setter writes Name.
        /// </summary>
        public class PlaylistRecord : DataRecord
        {
            public long PlaylistId;
            public long FolderId;
            public string Name;
            public bool IsSmart2;
            public bool IsFolder2;
            public int PlayOrder2;
            public byte[] Criteria;
            public byte[] Info;
            public PlaylistKind Kind2;
            public DateTime Added;
            public DateTime Modified;
            public bool Shuffled2;
            public bool ShuffleItems2;
            public long AppleMusicId;

            public PlaylistRecord()
            {
            }

            /// <summary>
            /// Added and Modified come from two separate DateTime.Now reads; FolderId, the flags
            /// and both byte arrays keep their defaults (0, false, null).
            /// </summary>
            public PlaylistRecord(long playlistId, string title)
            {
                PlaylistId = playlistId;
                Name = title;
                Kind2 = PlaylistKind.Normal;
                Added = DateTime.Now;
                Modified = DateTime.Now;
            }

            /// <summary>
            /// Path becomes Name, IsRepeating drives both Kind2 (Master or Normal) and IsSmart2,
            /// Artwork and Thumbnail fill Criteria and Info, and PositionEnd fills AppleMusicId;
            /// FolderId and IsFolder2 are forced to 0 and false whatever the source holds.
            /// </summary>
            public PlaylistRecord(IPlaylistInfo playlistInfo)
            {
                PlaylistId = playlistInfo.Id;
                FolderId = 0;
                IsFolder2 = false;
                Name = playlistInfo.Path;
                Kind2 = (playlistInfo.IsRepeating ? PlaylistKind.Master : PlaylistKind.Normal);
                IsSmart2 = playlistInfo.IsRepeating;
                Criteria = playlistInfo.Artwork;
                Info = playlistInfo.Thumbnail;
                Added = playlistInfo.DateAdded;
                Modified = playlistInfo.DateModified;
                PlayOrder2 = playlistInfo.PlayOrder;
                Shuffled2 = playlistInfo.Shuffled;
                ShuffleItems2 = playlistInfo.ShuffleItems;
                AppleMusicId = playlistInfo.PositionEnd;
            }
        }

        /// <summary>
        /// Runs one playlist's save from the queue: OnExecute dispatches on ItemState, and
        /// OnCompleting settles the playlist's state and reports back.
        /// </summary>
        private class PlaylistSaveOperation : SingleSyncTask
        {
            private DevicePlaylist _playlist;
            private SyncItemCompletedHandler _callback;
            private SyncItemAction _action;


            /// <summary>
            /// The base constructor receives the playlist before the null check runs.
            /// </summary>
            public PlaylistSaveOperation(DevicePlaylist playlist, SyncItemCompletedHandler callback, object userState)
                : base(playlist, userState, null)
            {
                if (playlist == null)
                {
                    throw new ArgumentNullException(CommonLoc.ParameterNull + "playlist");
                }

                _playlist = playlist;
                _callback = callback;
            }

            /// <summary>
            /// Store is read at execution time; Unchanged completes at once with _action left at
            /// its default, while the other states leave completion to the database calls that
            /// receive this task as callback.
            /// </summary>
            protected override void OnExecute()
            {
                IMediaSource db = _playlist.Store;

                switch (_playlist.ItemState)
                {
                    case DataItemState.Added:
                        SaveNewPlaylist(db, this);
                        _action = SyncItemAction.Add;
                        break;

                    case DataItemState.Deleted:
                        DeletePlaylist(db, this);
                        _action = SyncItemAction.Delete;
                        break;

                    case DataItemState.Modified:
                        _action = SyncItemAction.Modify;
                        SavePlaylist(db, this);
                        break;

                    case DataItemState.Unchanged:
                        NotifyComplete();
                        break;
                }
            }

            protected override void OnCompleting(EventArgs e)
            {
                // Flags are cleared even on failure, while ItemState is only accepted on success,
                // so after a failed save the item is still pending but shows no flag.
                _playlist._attributes &= ~(MediaAttributes.NewAdded | MediaAttributes.Modified | MediaAttributes.IsDeleteting);

                if (base.SyncResult == SyncResult.Success)
                {
                    // A new playlist is reloaded from the source: the row id comes from
                    // TryGetPlaylistTimestamp keyed by ItemId, and a null lookup keeps the current
                    // record.
                    if (_playlist.ItemState == DataItemState.Added)
                    {
                        IMediaSource database = _playlist.Store;
                        long rowId;
                        bool exists = database.TryGetPlaylistTimestamp(_playlist.ItemId, out rowId);
                        IPlaylistInfo info = database.FindPlaylist(rowId);

                        if (info != null)
                        {
                            _playlist.ReplaceRecord(info);
                        }
                    }

                    // Items are accepted before the playlist, and both leave their pending states
                    // only after a successful save.
                    _playlist.ItemList.AcceptChanges();
                    _playlist.AcceptChanges();
                }

                if (_callback != null)
                {
                    // The callback gets the playlist, the result, error text and the action
                    // recorded in OnExecute, and runs before base completion.
                    _callback(_playlist, new SyncItemCompletedEventArgs(this.userState, _playlist, base.SyncResult, 0, ErrorMessage, _action));
                }

                base.OnCompleting(e);
            }

            #region Private Sync Methods

            /// <summary>
            /// Creates the playlist, reads it back if the task already reports completion, writes
            /// each item's media id against the new row, then adopts that info as the record. Each
            /// item write uses a fresh SyncCallback rather than this task, so those writes report
            /// no progress here.
            /// </summary>
            private void SaveNewPlaylist(IMediaSource database, ISyncCallback task)
            {
                IPlaylistInfo info;
                bool exists = database.CreatePlaylist(_playlist.ItemId, _playlist.Title, out info, task);

                if (base.IsCompleted)
                {
                    long rowId;
                    database.TryGetPlaylistTimestamp(_playlist.ItemId, out rowId);
                    info = database.FindPlaylist(rowId);
                }

                foreach (PlaylistItem2 sourceItem in (IEnumerable<IPlaylistItem>)_playlist.ItemList)
                {
                    database.SetPlaylistTimestamp(info.Id, sourceItem.MediaId, new SyncCallback());
                }

                _playlist.ReplaceRecord(info);
            }

            private void DeletePlaylist(IMediaSource database, ISyncCallback task)
            {
                // An ItemId of zero is taken to mean nothing exists on the source, so the task
                // completes without a database call.
                if (_playlist.ItemId == 0)
                {
                    task.NotifyComplete();
                    return;
                }

                database.DeletePlaylist(_playlist.ItemId, task);
            }

            private void SavePlaylist(IMediaSource database, ISyncCallback task)
            {
                PlaylistItem2[] changes = _playlist.ItemList.GetChanges();
                // One progress slot for the rename plus one per changed item; for example, three
                // changed items give four slots.
                ProgressScaler subTask = new ProgressScaler(task, changes.Length + 1);

                database.RenamePlaylist(_playlist.ItemId, _playlist.Title, subTask);

                foreach (PlaylistItem2 item in changes)
                {
                    switch (item.ItemState)
                    {
                        case DataItemState.Deleted:
                            database.AddTrackToPlaylist(_playlist.ItemId, item.MediaId, subTask);
                            break;

                        case DataItemState.Added:
                            database.SetPlaylistTimestamp(_playlist.ItemId, item.MediaId, subTask);
                            break;

                        // A modified item makes two calls: first with OriginalRecord.MediaId, then
                        // with the current MediaId, reporting 20 and 60 within its slot before
                        // completing it.
                        case DataItemState.Modified:
                            subTask.ReportProgress(20);
                            database.AddTrackToPlaylist(_playlist.ItemId, item.OriginalRecord.MediaId, subTask);
                            subTask.ReportProgress(60);
                            database.SetPlaylistTimestamp(_playlist.ItemId, item.MediaId, subTask);
                            subTask.NotifyComplete();
                            break;

                        // Unhandled states still complete their slot so the scaler's count stays
                        // aligned.
                        default:
                            subTask.NotifyComplete();
                            break;
                    }
                }
            }

            #endregion // Private Sync Methods

        } // class PlaylistSaveOperation

    } // class DevicePlaylist

} // namespace App.Media
