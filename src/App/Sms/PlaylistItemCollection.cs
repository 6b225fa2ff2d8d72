/*
 * Holds a playlist's members and links them to the playlist's change state. Any add, delete or
 * reorder marks the owning playlist as Modified, so its next save sends an update. ToNodes
 * supplies the member changes for that request, and the lookup helpers compare items by their
 * boxed integer ids.
 */
using System;

using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols.Packets;

#pragma warning disable 1591
namespace App.Sms {

    class PlaylistItemCollection : DataItemList<PlaylistItem, IPlaylistItem>, IPlaylistItems {
        private Playlist playlist;

        public PlaylistItemCollection(Playlist playlist) {
            this.playlist = playlist;
        }

        public PlaylistItemCollection(Playlist playlist, PlaylistItemNode[] nodes) {
            this.playlist = playlist;

            if (nodes != null) {
                foreach (PlaylistItemNode node in nodes) {
                    var item = new PlaylistItem(playlist, node);
                    // Each loaded item is accepted right after it is added, so members read from
                    // the device are not sent back as additions.
                    this.ListAdd(item);
                    item.AcceptChanges();
                }
            }
        }

        protected override void OnItemChanged(DataItemChangeEventArgs e) {
            base.OnItemChanged(e);

            switch (e.Action) {
                case DataItemAction.Add:
                case DataItemAction.Delete:
                case DataItemAction.Order:
                    // Only an Unchanged playlist is switched to Modified. An Added or Deleted
                    // playlist keeps its state, so the save still sends an add or a remove.
                    if (this.playlist.ItemState == DataItemState.Unchanged) {
                        this.playlist.SetModified();
                    }
                    break;
            }
        }

        public PlaylistItemNode[] ToNodes(DataItemState state) {
            var nodes = new System.Collections.Generic.List<PlaylistItemNode>();

            foreach (PlaylistItem item in this.GetSubChanges(state)) {
                // Each item is converted using its own state, not the state passed in. That state
                // only selects which changes GetSubChanges returns.
                nodes.Add(item.Record.ToNode(item.ItemState));
            }

            return nodes.ToArray();
        }

        IPlaylistItem IPlaylistItems.Add(object mediaId) {
            // The media id must be a boxed int, or the cast throws InvalidCastException.
            var item = new PlaylistItem(this.playlist, (int)mediaId);
            this.Add(item);
            return item;
        }

        public IPlaylistItem FindById(object id) {
            foreach (PlaylistItem item in this) {
                // Int32.Equals(object) matches only a boxed int of the same value, so a long 5
                // never finds the item with Id 5.
                if (item.Id.Equals(id)) {
                    return item;
                }
            }

            return null;
        }

        public bool RemoveById(object id) {
            // Scans from the end and removes only the first match found, so if two items share an
            // id, the later one goes.
            for (int i = this.Count - 1; i >= 0; i--) {
                IPlaylistItem item = this[i];
                if (((IObjectIdKeyDataItem)item).Id.Equals(id)) {
                    this.RemoveAt(i);
                    return true;
                }
            }

            return false;
        }

        bool IPlaylistItems.Contains(IPlaylistItem item) {
            return this.Contains(item);
        }

        void IPlaylistItems.Clear() {
            this.Clear();
        }

        bool IPlaylistItems.Remove(IPlaylistItem item) {
            return this.Remove(item);
        }

        void IPlaylistItems.RemoveAt(int index) {
            this.RemoveAt(index);
        }

        IPlaylistItem IPlaylistItems.this[int index] {
            get {
                return this[index];
            }
        }
    }
}
