/*
 * Turns iTunes backup playlists into device playlist objects. A Playlist2 is built either from a
 * Playlist or from an id, a name and a MusicDetail array. Each source entry becomes a
 * PlaylistItem2 that holds only a media id, and the entries are appended in source order to a
 * PlaylistItemList that points back to the playlist. When the source has no entries, the item list
 * stays null. Saving, thumbnails and most playlist flags and timestamps throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;

using Syromex.iTunes;
using ZALRELIN.Device;
using ZALRELIN.Device.iTunesBackup;

namespace App.Contacts
{
    internal class Playlist2 : DataItem<Playlist2.PlaylistRecord>, IPlaylist, IObjectIdKeyDataItem
    {
        public class PlaylistRecord : DataRecord
        {
            public int PlaylistId;
            public string Name;
        }

        PlaylistItemList items;

        public Playlist2(Playlist playlist)
        {
            this.Record.PlaylistId = (int)playlist.Id;
            this.Record.Name = playlist.Name;

            // The item list is created only for a non-null, non-empty source, so Items and
            // ItemList return null, not an empty list, for an empty playlist.
            if(playlist.Items!=null)
            {
                if(playlist.Items.Count>0)
                {
                    items = new PlaylistItemList(this);

                    foreach (PlaylistItem item in playlist.Items)
                    {
                        // Only the track id is carried over; the item's Media stays null and its
                        // Order stays 0.
                        PlaylistItem2 cb = new PlaylistItem2(item.TrackId);
                        items.Add(cb);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as the Playlist constructor, taking each detail's ID as the
        /// media id.
        /// </summary>
        public Playlist2(int playlistId, string name, MusicDetail[] details)
        {
            this.Record.PlaylistId = playlistId;
            this.Record.Name = name;
            if (details != null)
            {
                if (details.Length > 0)
                {
                    items = new PlaylistItemList(this);

                    foreach (MusicDetail item in details)
                    {
                        PlaylistItem2 cb = new PlaylistItem2(item.ID);
                        items.Add(cb);
                    }
                }
            }
        }

        #region IIdKeyDataItem 成员

        /// <summary>
        /// The key is the PlaylistId, returned as a boxed int.
        /// </summary>
        object IObjectIdKeyDataItem.Id
        {
            get
            {
                return Record.PlaylistId;
            }
        }

        public int PlaylistId
        {
            get { return Record.PlaylistId; }
            set { Record.PlaylistId = value; }
        }

        #endregion

        #region IPlaylist 成员

        public string Title
        {
            get { return Record.Name; }
            set { Record.Name = value; }
        }

        /// <summary>
        /// Kind, Attributes and Category are fixed values, the same for every instance.
        /// </summary>
        public ZALRELIN.Device.PlaylistKind Kind
        {
            get { return ZALRELIN.Device.PlaylistKind.Normal; }
        }

        public MediaAttributes Attributes
        {
            get { return MediaAttributes.None; }
        }

        public MediaFolderCategory Category
        {
            get { return MediaFolderCategory.Playlist; }
        }

        IPlaylistItems IPlaylist.Items
        {
            get { return items; }
        }

        public PlaylistItemList ItemList
        {
            get { return items; }
        }

        #endregion

        public IAsyncTask GetThumbnail(IStreamStorage storage, System.Drawing.Size resolution, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// These flags, ids and timestamps throw rather than return defaults, so generic code that
        /// reads every IPlaylist property fails on this type.
        /// </summary>
        public bool IsSmart
        {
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
            get
            {
                throw new NotSupportedException();
            }
        }

        public DateTime AddedTime
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public DateTime ModifiedTime
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public byte[] SmartCriteria
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public byte[] SmartInfo
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Unlike the neighbouring properties, this one answers with false.
        /// </summary>
        public bool IsAppleMusic
        {
            get { return false; }
        }
    }

    /// <summary>
    /// One playlist entry, referring to a track by media id.
    /// </summary>
    internal class PlaylistItem2 : DataItem<PlaylistItem2.PlaylistItemRecord>, IPlaylistItem
    {
        public class PlaylistItemRecord : DataRecord
        {
            public int ItemId;
            public int Order;
            public int MediaId;
        }

        public PlaylistItem2(int mediaId)
        {
            Record.MediaId = mediaId;
            // Seeds a fresh Random from a new Guid's hash code, and Next gives a non-negative int
            // below int.MaxValue. Uniqueness within a list is not checked, so two items can share
            // an ItemId, and FindById then returns the earlier one.
            Record.ItemId = new System.Random(System.Guid.NewGuid().GetHashCode()).Next();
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

        /// <summary>
        /// The checked flag lives outside the record, in the item object itself.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        bool isChecked;

        public bool Checked
        {
            get { return isChecked; }
            set { isChecked = value; }
        }

        #region IIdKeyDataItem 成员

        object IObjectIdKeyDataItem.Id
        {
            get
            {
                return Record.ItemId;
            }
        }

        public int ItemId
        {
            get { return Record.ItemId; }
            set { Record.ItemId = value; }
        }

        #endregion

        /// <summary>
        /// Nothing in these types assigns Media; it stays null until a caller sets it.
        /// </summary>
        IPlayableMedia media;

        public IPlayableMedia Media
        {
            get { return media; }
            set { media = value; }
        }

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }
    }

    internal class PlaylistItemList : DataItemList<PlaylistItem2, IPlaylistItem>, IPlaylistItems
    {
        Playlist2 playlist;

        public PlaylistItemList(Playlist2 playlist)
        {
            this.playlist = playlist;

        }

        #region IPlaylistItems 成员

        /// <summary>
        /// The cast unboxes mediaId as int, so a boxed long or any other type throws
        /// InvalidCastException. The new item is appended at the end.
        /// </summary>
        IPlaylistItem IPlaylistItems.Add(object mediaId)
        {
            PlaylistItem2 c = new PlaylistItem2((int)mediaId);

            Add(c);

            return c;
        }

        /// <summary>
        /// Scans in list order and returns the first match, or null. int.Equals(object) is true
        /// only for a boxed int of the same value, so a long 5 does not match ItemId 5.
        /// </summary>
        public IPlaylistItem FindById(object id)
        {
            foreach (PlaylistItem2 c in this)
            {
                if (c.ItemId.Equals(id))
                {
                    return c;
                }
            }

            return null;
        }

        /// <summary>
        /// Walks backward and removes only the last item whose Id equals the argument, returning
        /// true after that single removal. Because it stops there, no index shift affects the loop.
        /// </summary>
        public bool RemoveById(object id)
        {
            for (int i = (this.Count - 1); i >= 0; i--)
            {
                IPlaylistItem p = this[i];
                if (p.Id.Equals(id))
                {
                    RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        bool IPlaylistItems.Contains(IPlaylistItem value)
        {
            return base.Contains(value);
        }

        void IPlaylistItems.Clear()
        {
            base.Clear();
        }

        bool IPlaylistItems.Remove(IPlaylistItem value)
        {
            return base.Remove(value);
        }

        void IPlaylistItems.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        IPlaylistItem IPlaylistItems.this[int index]
        {
            get { return base[index]; }
        }

        #endregion
    }
}
