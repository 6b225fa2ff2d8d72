/*
 * Represents one playlist on an MTP device as a data item. Its record holds the playlist's object
 * id and name, and its PlaylistItemList holds entries that each carry a media id. A playlist read
 * from the device is wrapped with its MtpPlayList and filled by LoadFromDevice. One built from a
 * name has no device object until it is first saved. Edits to the item list call MarkDirty, and
 * Save returns an async task whose work writes the ordered id list to the device only while the
 * dirty flag is set, creating the playlist there if needed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ZALRELIN.Device;

namespace ContactSync
{
    internal class DevicePlaylist : ZALRELIN.Device.DataItem<DevicePlaylist.PlaylistRecord>, ZALRELIN.Device.IPlaylist, ZALRELIN.Device.IBaseFolder, ZALRELIN.Device.IObjectIdKeyDataItem, ZALRELIN.Device.IDataItem, ZALRELIN.Device.IMobileItemSync
    {
        #region Private Variables
        /// <summary>
        /// Entries in playlist order; the list calls back into this playlist to mark it dirty when
        /// entries are added, removed or cleared through its interface methods.
        /// </summary>
        private PlaylistItemList items;

        /// <summary>
        /// Device-side playlist object. It is null for a playlist created by name until
        /// SavePlayListItems creates it, and while set the ObjectId and Title getters read from it
        /// instead of the record.
        /// </summary>
        private ZALRELIN.Device.MtpPlatform.MtpPlayList mtpPlayList;

        private PlaylistCollection playlistCollection;

        /// <summary>
        /// Dirty flag read by IsDirty; set by the name constructor and by MarkDirty, and cleared
        /// only after OnSaveWork has written the list.
        /// </summary>
        private bool isChanged;

        #endregion

        #region internal constructors
        public DevicePlaylist(PlaylistCollection playlistCollection)
            : base()
        {
            this.playlistCollection = playlistCollection;
            this.items = new PlaylistItemList(this);
        }

        /// <summary>
        /// Wraps a playlist that already exists on the device; mtpPlayList must not be null because
        /// its id and name are copied into the record right away. Entries are not read until
        /// LoadFromDevice is called.
        /// </summary>
        public DevicePlaylist(PlaylistCollection playlistCollection, ZALRELIN.Device.MtpPlatform.MtpPlayList mtpPlayList)
            : base() 
        {
            this.playlistCollection = playlistCollection;
            this.items = new PlaylistItemList(this);

            this.mtpPlayList = mtpPlayList;

            // for existing playlists
            this.Record.ObjectId = this.mtpPlayList.ObjectID;
            this.Record.Name = this.mtpPlayList.Name;
        }

        // constructor for new created playlist, this playlist is not exists on device
        public DevicePlaylist(PlaylistCollection playlistCollection, string name)
            : base()
        {
            this.playlistCollection = playlistCollection;
            this.items = new PlaylistItemList(this);

            this.mtpPlayList = null;

            this.Record.ObjectId = null;
            this.Record.Name = name;

            this.isChanged = true; //always need SyncItem
        }
        #endregion

        #region internal functions
        /// <summary>
        /// Must only be called on a playlist built with an MtpPlayList, since it reads from that
        /// object. Each media id returned by the device becomes a new PlaylistEntry in device
        /// order, and AcceptChanges then takes the loaded list as the unchanged baseline.
        /// </summary>
        public void LoadFromDevice()
        {
            // for existing playlist, read list
            string name = this.mtpPlayList.Name;
            string fullPath = this.mtpPlayList.FullPath;
            System.Collections.Generic.List<string> mtpIds = this.mtpPlayList.readMtpPlayList();
            foreach (string mediaId in mtpIds)
            {
                PlaylistEntry item = new PlaylistEntry(mediaId);
                // This calls the list's class-level Add. The explicit IPlaylistItems.Add that
                // marks the playlist dirty is not reachable through this typed reference, so
                // loading leaves isChanged false.
                this.items.Add(item);
            }

            this.AcceptChanges();
        }
        #endregion

        #region IPlaylist Members

        /// <summary>
        /// Keyed lookups use ObjectId, which is null for a playlist not yet created on the device.
        /// </summary>
        object IObjectIdKeyDataItem.Id
        {
            get { return this.ObjectId; }
        }

        public ZALRELIN.Device.MtpPlatform.MtpObject MtpObject
        {
            get { return this.mtpPlayList; } // this may be null
        }

        public string ObjectId
        {
            get 
            {
                // Once a device object exists its id is returned, so a value written by the setter
                // is only read back while mtpPlayList is null.
                return (this.mtpPlayList != null) ? this.mtpPlayList.ObjectID : this.Record.ObjectId;
            }
            set
            {
                this.Record.ObjectId = value;
            }
        }

        public string Title
        {
            get 
            {
                // Same rule as ObjectId: the device name is returned while a device object is
                // attached, otherwise Record.Name. Record.Name is also the name SavePlayListItems
                // gives a newly created device playlist.
                return (this.mtpPlayList != null) ? this.mtpPlayList.Name : this.Record.Name; 
            }
            set
            {
                this.Record.Name = value;
            }
        }

        public ZALRELIN.Device.PlaylistKind Kind
        {
            get { return PlaylistKind.Normal; }
        }

        public ZALRELIN.Device.MediaAttributes Attributes
        {
            get { return MediaAttributes.None; }
        }

        public ZALRELIN.Device.MediaFolderCategory Category
        {
            get { return ZALRELIN.Device.MediaFolderCategory.Playlist; }
        }

        IPlaylistItems IPlaylist.Items
        {
            get { return this.items; }
        }

        public PlaylistItemList ItemList
        {
            get { return this.items; }
        }

        public ZALRELIN.Device.IAsyncTask GetThumbnail(ZALRELIN.Device.IStreamStorage storage, System.Drawing.Size resolution, ZALRELIN.Device.SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        #region private save playlist function
        void SavePlayListItems() // called by OnSaveWork
        {            
            // Collects each entry's media id in list order, which is the order written to the
            // device. Every item must be a PlaylistEntry or the cast throws InvalidCastException.
            System.Collections.Generic.List<string> newList = new System.Collections.Generic.List<string>();
            newList.Clear(); // clear list

            foreach (IPlaylistItem item in this.ItemList)
            {
                PlaylistEntry playListItem = (PlaylistEntry)item;
                newList.Add((string)playListItem.MediaId); // will not check if MediaId exists on the device
            }

            // No device object yet means the playlist was built by name. It is created inside the
            // folder found by appending a resource path to the storage root path, and mtpPlayList
            // is then set so later saves take the update branch.
            if (this.MtpObject == null)
            {
                // new playlist, create playlist object
                ZALRELIN.Device.MtpPlatform.MtpObject playlistFolder = this.playlistCollection.Device.MtpDevice.Storage.GetMtpObjByPath(this.playlistCollection.Device.MtpDevice.Storage.StorageMtpObject.FullPath + StringResources.GetString(3131));

                this.mtpPlayList = new ZALRELIN.Device.MtpPlatform.MtpPlayList(
                            this.playlistCollection.Device.MtpDevice.Storage,
                            playlistFolder,
                            this.Record.Name,
                            null);

                this.mtpPlayList.createPlayList(newList);
            }
            else
            {
                // For an existing playlist the full id list is handed to addPlayListItem and then
                // committed with updatePlayList.
                this.mtpPlayList.addPlayListItem(newList);

                // A failed update throws, so the playlist is not marked clean.
                bool result = this.mtpPlayList.updatePlayList();
                if (!result)
                {
                    throw new InvalidOperationException("Playlist update failed.");
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs on the async save task. The flag is cleared after writing, so if SavePlayListItems
        /// throws the playlist stays dirty and the next Save writes it again.
        /// </summary>
        protected virtual bool OnSaveWork(ZALRELIN.Device.AsyncTask sender, object parameter)
        {
            if (isChanged)
            {
                SavePlayListItems();
                isChanged = false;
                AcceptChanges();
            }
            return true;
        }

        private void OnSaveCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
        {
            // Only a successful result accepts changes; on any other result the record keeps its
            // pending changes.
            if (e.Result == ZALRELIN.Device.SyncResult.Success)
            {
                AcceptChanges();
            }
        }

        /// <summary>
        /// The returned task runs OnSaveWork and then reports through OnSaveCompleted and the
        /// caller's callback.
        /// </summary>
        public ZALRELIN.Device.IAsyncTask Save(ZALRELIN.Device.SyncItemCompletedHandler callback, object userState)
        {
            return new ZALRELIN.Device.SyncItemAsyncTask(new ZALRELIN.Device.AsyncTaskWorkCallback(OnSaveWork), null, OnSaveCompleted, userState, callback, this);
        }

        public bool IsSmart
        {
            // This getter and the others down to SmartInfo throw NotSupportedException, so callers
            // must not read them on this type.
            get { throw new NotSupportedException(); }
        }

        public bool IsFolder
        {
            get { throw new NotSupportedException(); }
        }

        public bool Shuffled
        {
            get { throw new NotSupportedException(); }
        }

        public bool ShuffleItems
        {
            get { throw new NotSupportedException(); }
        }

        public object ParentId
        {
            get { throw new NotSupportedException(); }
        }

        public int PlayOrder
        {
            get { throw new NotSupportedException(); }
        }

        public DateTime AddedTime
        {
            get { throw new NotSupportedException(); }
        }

        public DateTime ModifiedTime
        {
            get { throw new NotSupportedException(); }
        }

        public byte[] SmartCriteria
        {
            get { throw new NotSupportedException(); }
        }

        public byte[] SmartInfo
        {
            get { throw new NotSupportedException(); }
        }

        public bool IsAppleMusic
        {
            get { return false; }
        }
        #endregion

        #region IDataItemSyncable Members
        /// <summary>
        /// for public function call
        /// </summary>
        public bool IsDirty
        {
            get { return isChanged; }
        }

        /// <summary>
        /// for public function call
        /// </summary>
        public void MarkDirty()
        {
            // PlaylistItemList calls this whenever entries are added, removed or cleared, so the
            // next Save writes the list.
            isChanged = true;
        }
        #endregion

        /// <summary>
        /// Per-playlist data held by the base DataItem; ObjectId is null for a playlist not yet on
        /// the device.
        /// </summary>
        public class PlaylistRecord : ZALRELIN.Device.DataRecord
        {
            public string ObjectId;
            public string Name;
        }

    }
}
