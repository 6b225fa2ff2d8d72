using System; 
using System.Collections.Generic;
using ZALRELIN.Device;

namespace ContactSync
{
    internal class PlaylistItemList : ZALRELIN.Device.DataItemList<PlaylistEntry, ZALRELIN.Device.IPlaylistItem>, ZALRELIN.Device.IPlaylistItems, System.Collections.ICollection, System.Collections.IEnumerable
    {
        private DevicePlaylist playlist;

        public PlaylistItemList(DevicePlaylist parent)
        {
            this.playlist = parent;
        }

        #region IPlaylistItems Members

        /// <summary>
        /// Adding through the interface marks the owning playlist dirty so the next Save writes it.
        /// </summary>
        IPlaylistItem IPlaylistItems.Add(object mediaId)
        {
            // add item to the device
            // the item not get its index before it is added into the device

            PlaylistEntry item = new PlaylistEntry((string)mediaId);

            // Adding through other members does not mark the playlist dirty.
            base.Add(item);

            // MarkDirty only sets a flag, so this check does not change the result.
            if (!this.playlist.IsDirty)
            {
                this.playlist.MarkDirty(); 
            }

            return item;
        }

        /// <summary>
        /// Finds the specified media item by its unique ID.
        /// </summary>
        /// <param name="id">The unique identifier of the item in this collection for which to search.</param>
        /// <returns>The device's track if the specified id is found; otherwise, null.</returns>
        /// <remarks>
        /// Note that the built-in ID is <b>unique to an item</b> within a collection, and not to the track.
        /// This means that if the same track is added to a collection twice, the two items in the collection
        /// will have different IDs.
        /// </remarks>
        public IPlaylistItem FindById(object id)
        {
            // Matches on EntryId, which is per entry, not on MediaId; the same media added twice
            // gives two different entries.
            PlaylistEntry item;
            foreach (IPlaylistItem listItem in this)
            {
                item = (PlaylistEntry)listItem;
                if (item.EntryId.Equals(id))
                    return item;
            }
            return null;
        }

        /// <summary>
        /// Removes the playlist item from the <see cref="ZALRELIN.Device.IPlaylistItems"/> collection (if found).
        /// </summary>
        /// <param name="id">The ID of the item to remove.</param>
        /// <returns>True if successful, else false -- specifically, if the specified item is not found.</returns>
        public bool RemoveById(object id)
        {
            // Walks from the end and removes only the last match. Removing here marks the
            // playlist dirty so the next Save writes it.
            for (int i = base.Count - 1; i >= 0; --i)
            {
                ZALRELIN.Device.IPlaylistItem item = base[i];
                if (((IObjectIdKeyDataItem)item).Id.Equals(id))
                {
                    base.RemoveAt(i);
                    this.playlist.MarkDirty();
                    return true;
                }
            }
            return false;
        }

        bool IPlaylistItems.Contains(IPlaylistItem item)
        {
            return base.Contains(item);
        }

        /// <summary>
        /// Clear, Remove and RemoveAt also mark the owning playlist dirty.
        /// </summary>
        void IPlaylistItems.Clear()
        {
            base.Clear();
            this.playlist.MarkDirty();
        }

        bool IPlaylistItems.Remove(IPlaylistItem item)
        {
            bool removed = base.Remove(item);
            if (removed)
            {
                this.playlist.MarkDirty();
            }
            return removed;
        }

        void IPlaylistItems.RemoveAt(int index)
        {
            base.RemoveAt(index);
            this.playlist.MarkDirty();
        }


        IPlaylistItem IPlaylistItems.this[int index]
        {
            get { return base[index]; }
        }
        #endregion
    }
    
}
