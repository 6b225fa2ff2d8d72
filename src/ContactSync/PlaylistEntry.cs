/*
 * Holds one entry of a device playlist: the media id it points to, a randomly drawn entry id that
 * tells entries apart even when two share the same media, and a position. Entries are created by
 * DevicePlaylist.LoadFromDevice and PlaylistItemList.Add. They reach the device only through the
 * owning playlist's save, which builds its id list from MediaId, while Save here throws.
 */
using System; 
using ZALRELIN.Device;

namespace ContactSync
{
    /// <summary>
    /// playlist item
    /// this object exists in local only
    /// It is created from playlist data
    /// </summary>
    internal class PlaylistEntry : ZALRELIN.Device.DataItem<PlaylistEntry.PlaylistEntryRecord>, ZALRELIN.Device.IPlaylistItem, ZALRELIN.Device.IObjectIdKeyDataItem, ZALRELIN.Device.IDataItem, ZALRELIN.Device.IMobileItemSync
    {
        private IPlayableMedia playListObject;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool checkedmark;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="fileMtpId"></param>
        public PlaylistEntry(string fileMtpId)
        {
            this.Record.MediaId = fileMtpId;
            // Random is seeded from a new Guid's hash, and Next gives a value from 0 up to
            // int.MaxValue - 1.
            this.Record.EntryId = new Random(Guid.NewGuid().GetHashCode()).Next();
        }

        public object MediaId
        {
            get { return this.Record.MediaId; }
        }

        /// <summary>
        /// Represents the 0-based position of the item within the collection.
        /// </summary>
        public int Order
        {
            get { return this.Record.Position; }
            // The constructor never sets Position, so Order reads 0 until it is assigned.
            set { this.Record.Position = value; }
        }

        /// <summary>
        /// Checked lives only on this object, not in the record.
        /// </summary>
        public bool Checked
        {
            get { return this.checkedmark; }
            set
            {
                this.checkedmark = value;
            }
        }

        /// <summary>
        /// Returns EntryId boxed as an int. RemoveById compares it with Equals, so an id passed as
        /// a long 5 does not match an entry whose EntryId is 5.
        /// </summary>
        object IObjectIdKeyDataItem.Id
        {
            get { return this.Record.EntryId; }
        }

        public int EntryId
        {
            get { return this.Record.EntryId; }
            set { this.Record.EntryId = value; }
        }

        #region IPlaylistItemContext Members
        
        public IPlayableMedia Media
        {
            get { return this.playListObject; }
            set { this.playListObject = value; }
        }

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }
        #endregion

        public class PlaylistEntryRecord : ZALRELIN.Device.DataRecord
        {
            public int EntryId;
            public int Position;
            public string MediaId;
        }
    }
}
