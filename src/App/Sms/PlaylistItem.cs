/*
 * Represents one playlist member as a device-side id, a media key and a sort order. Saving an item
 * sends nothing on its own: it joins the owning playlist's save, so member edits reach the device
 * inside the playlist's update request. Record.ToNode turns the member into the node for that
 * request according to the item's state.
 */
using System;

using ZALRELIN.Device;
using ZALRELIN.Common;
using ZALRELIN.Device.Android.Protocols.Packets;

#pragma warning disable 1591
namespace App.Sms {
    class PlaylistItem : DataItem<PlaylistItem.PlaylistItemRecord>, IPlaylistItem {
        public class PlaylistItemRecord : DataRecord {
            public int RecordId;
            public int SortOrder;
            public int MediaKey;

            public void CopyFrom(ZALRELIN.Device.Android.Protocols.Packets.PlaylistItemNode node) {
                RecordId = node.id;
                MediaKey = node.mediaid;
                SortOrder = node.order;
            }

            /// <summary>
            /// Added sets state Add and falls through to also send the order. Modified sends the
            /// order with the state left at its default. Deleted sets state Remove with no order.
            /// Any other state sends only id and mediaid.
            /// </summary>
            public ZALRELIN.Device.Android.Protocols.Packets.PlaylistItemNode ToNode(DataItemState state) {
                var node = new ZALRELIN.Device.Android.Protocols.Packets.PlaylistItemNode();
                node.id = this.RecordId;
                node.mediaid = this.MediaKey;

                switch (state) {
                    case DataItemState.Added:
                        node.state = ZALRELIN.Device.Android.Protocols.Packets.DataUpdateState.Add;
                        goto case DataItemState.Modified;
                    case DataItemState.Modified:
                        node.order = this.SortOrder;
                        break;
                    case DataItemState.Deleted:
                        node.state = ZALRELIN.Device.Android.Protocols.Packets.DataUpdateState.Remove;
                        break;
                }

                return node;
            }
        }

        private Playlist playlist;
        private IPlayableMedia media;
        /// <summary>
        /// Checked and Media live only on this object; they are not in the record, so ToNode never
        /// sends them.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool isChecked;

        public PlaylistItem(Playlist playlist, int mediaKey) {
            this.playlist = playlist;
            this.Record.MediaKey = mediaKey;
            // A temporary random id. Playlist.OnUpdateResponse swaps it for the device id when the
            // response reports it as oldid.
            this.Record.RecordId = new Random(Guid.NewGuid().GetHashCode()).Next();
        }

        public PlaylistItem(Playlist playlist, ZALRELIN.Device.Android.Protocols.Packets.PlaylistItemNode node) {
            this.playlist = playlist;
            this.Record.CopyFrom(node);
        }

        public PageReadTask BeginSave(SyncItemCompletedHandler callback, object userState) {
            return this.playlist.BeginSave(callback, userState);
        }

        object IObjectIdKeyDataItem.Id {
            get { return this.Record.RecordId; }
        }

        public int Id {
            get { return this.Record.RecordId; }
            set { this.Record.RecordId = value; }
        }

        public object MediaId {
            get { return this.Record.MediaKey; }
        }

        public int Order {
            get { return this.Record.SortOrder; }
            set { this.Record.SortOrder = value; }
        }

        public bool Checked {
            get { return this.isChecked; }
            set { this.isChecked = value; }
        }

        public IPlayableMedia Media {
            get { return this.media; }
            set { this.media = value; }
        }

        /// <summary>
        /// Returns the playlist's shared task, which other callers' callbacks may also be attached
        /// to.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState) {
            var task = this.BeginSave(callback, userState);

            return task;
        }
    }
}
