/*
 * Keeps a device playlist in step with local edits and sends them to the device as one IQ "set"
 * request. Each save call goes through a single pending task per playlist: BeginSave creates the
 * task and defers its start, later calls join that task, and QueueSave or Save take it over to run
 * at once. CreateSave picks add, remove or update from the item state. ToNode builds the payload,
 * asking PlaylistItemCollection for member changes. The response handlers store the ids the device
 * returns and accept the local changes.
 */
using System;
using System.Threading;
using System.Drawing;

using ZALRELIN.Device;
using ZALRELIN.Common;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols.Packets;

#pragma warning disable 1591

namespace App.Sms {
    class Playlist : DataItem<Playlist.PlaylistRecord>, IPlaylist, IObjectIdKeyDataItem {
        /// <summary>
        /// Record holding the playlist's id and name, filled from a device node or set by the local
        /// constructor.
        /// </summary>
        public class PlaylistRecord : DataRecord {
            public int RecordId;
            public string Name;

            public void CopyFrom(Playlist playlist, ZALRELIN.Device.Android.Protocols.Packets.PlaylistResponse.PlaylistNode node) {
                RecordId = node.id;
                Name = node.name;
            }
        }

        private ZALRELIN.Device.Android.AndroidDevice device;
        private PlaylistItemCollection items;
        private DataItemSyncTask pendingTask;
        private DelayExecutionHelper delayHelper;
        /// <summary>
        /// Starts with all four media kinds combined, and nothing in this class changes it.
        /// </summary>
        private MediaAttributes attributes = MediaAttributes.Music | MediaAttributes.RingTone | MediaAttributes.Podcast | MediaAttributes.Others;

        public ZALRELIN.Device.Android.AndroidDevice Device {
            get { return device; }
        }

        internal Playlist(ZALRELIN.Device.Android.AndroidDevice device, string name) {
            this.device = device;

            // A locally created playlist gets a random non-negative id until OnAddResponse
            // replaces it with the id the device returns.
            this.Record.RecordId = new Random(Guid.NewGuid().GetHashCode()).Next();
            this.Record.Name = name;

            this.items = new PlaylistItemCollection(this);
        }

        internal Playlist(ZALRELIN.Device.Android.AndroidDevice device, ZALRELIN.Device.Android.Protocols.Packets.PlaylistResponse.PlaylistNode node) {
            this.device = device;

            // The node's members are loaded into the collection as unchanged, so only later edits
            // are sent back.
            base.Record.CopyFrom(this, node);
            this.items = new PlaylistItemCollection(this, node.members);
        }

        object IObjectIdKeyDataItem.Id {
            get { return this.Record.RecordId; }
        }

        public int Id {
            get { return this.Record.RecordId; }
            set { this.Record.RecordId = value; }
        }

        public string Title {
            get { return this.Record.Name; }
            set { this.Record.Name = value; }
        }

        public PlaylistKind Kind {
            get { return PlaylistKind.Normal; }
        }

        public MediaAttributes Attributes {
            get { return attributes; }
        }

        public MediaFolderCategory Category {
            get { return MediaFolderCategory.Playlist; }
        }

        IPlaylistItems IPlaylist.Items {
            get { return items; }
        }

        public PlaylistItemCollection Items {
            get { return items; }
        }

        object IPlaylist.ParentId {
            get { return 0; }
        }

        /// <summary>
        /// The values from here down are fixed: these playlists are never smart, folders, shuffled
        /// or read-only, and they carry empty smart data.
        /// </summary>
        public bool IsSmart {
            get { return false; }
        }

        public bool IsFolder {
            get { return false; }
        }

        public DateTime AddedTime {
            get { return DateTime.MinValue; }
        }

        public DateTime ModifiedTime {
            get { return DateTime.MinValue; }
        }

        public bool Shuffled {
            get { return false; }
        }

        public bool IsReadOnly {
            get { return false; }
        }

        public int PlayOrder {
            get { return 0; }
        }

        public bool ShuffleItems {
            get { return false; }
        }

        public bool IsAppleMusic {
            get { return false; }
        }

        public byte[] SmartCriteria {
            get { return new byte[] { }; }
        }

        public byte[] SmartInfo {
            get { return new byte[] { }; }
        }

        /// <summary>
        /// For a Deleted playlist the node carries only the id. For Added or Modified it also
        /// carries the name and the member changes, and each member is turned into a node using its
        /// own state.
        /// </summary>
        public ZALRELIN.Device.Android.Protocols.Packets.PlaylistResponse.PlaylistNode ToNode() {
            ZALRELIN.Device.Android.Protocols.Packets.PlaylistResponse.PlaylistNode node = new ZALRELIN.Device.Android.Protocols.Packets.PlaylistResponse.PlaylistNode();
            node.id = this.Id;

            switch (base.ItemState) {
                case DataItemState.Added:
                case DataItemState.Modified:
                    node.name = this.Title;
                    node.members = this.items.ToNodes(base.ItemState);
                    break;
            }

            return node;
        }

        /// <summary>
        /// Joins the pending save when one exists; otherwise creates one and schedules
        /// OnDelayElapsed. Repeated edits in a short span therefore go out as one request, and
        /// every caller's callback is attached to that same task.
        /// </summary>
        internal PageReadTask BeginSave(SyncItemCompletedHandler callback, object userState) {
            DataItemSyncTask task = this.pendingTask;
            if (task != null) {
                if (this.delayHelper != null) {
                    // Pushes the start further back, so a burst of edits keeps being gathered into
                    // the task.
                    this.delayHelper.ContinueDelay();
                }

                task.AddCompletedHandler(callback, userState);
            } else {
                // CreateSave can return null, for example when the playlist is Unchanged. In that
                // case nothing is pending, and OnDelayElapsed will do nothing.
                task = this.CreateSave(callback, userState);
                this.pendingTask = task;
                // With a synchronization context, the start is posted to run on a later turn of
                // that context. Without one, a DelayExecutionHelper built with 500 calls
                // OnDelayElapsed.
                var context = SynchronizationContext.Current;

                if (context != null) {
                    context.Post(this.OnDelayElapsed, null);
                } else {
                    this.delayHelper = new DelayExecutionHelper(500, this.OnDelayElapsed, null);
                }
            }

            return task;
        }

        /// <summary>
        /// Clears the pending fields before starting the task, so a save requested after this point
        /// builds a new task and does not join one already running. If QueueSave already took the
        /// task, pendingTask is null and this does nothing.
        /// </summary>
        private void OnDelayElapsed(object state) {
            DataItemSyncTask task = this.pendingTask;
            if (task != null) {
                this.delayHelper = null;
                this.pendingTask = null;
                task.Start(this.device.Session);
            }
        }

        /// <summary>
        /// Returns null when there is nothing to send: an Unchanged playlist, or a Modified one
        /// whose Id is 0.
        /// </summary>
        public DataItemSyncTask CreateSave(SyncItemCompletedHandler callback, object userState) {
            DataItemSyncTask task = null;

            switch (base.ItemState) {
                case DataItemState.Added:
                    task = this.CreateSyncTask(MediaAction.add, this.OnAddResponse, callback, userState);
                    break;
                case DataItemState.Deleted:
                    // An Id of 0 means the device holds nothing to remove. The deletion is
                    // accepted locally and reported to the callback at once as a success.
                    if (this.Id != 0) {
                        task = this.CreateSyncTask(MediaAction.remove, null, callback, userState);
                    } else {
                        this.AcceptChanges();

                        if (callback != null) {
                            callback(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.Success, 0, string.Empty, SyncItemAction.Delete));
                        }
                    }
                    break;
                case DataItemState.Modified:
                    if (this.Id != 0) {
                        task = this.CreateSyncTask(MediaAction.update, this.OnUpdateResponse, callback, userState);
                    }
                    break;
            }

            return task;
        }

        /// <summary>
        /// Takes over a deferred task so the caller can start it right away, and cancels the helper
        /// so the task does not start a second time. A start already posted to the context later
        /// finds pendingTask null and skips. With nothing pending, it builds a fresh task that the
        /// caller must start.
        /// </summary>
        public DataItemSyncTask QueueSave(SyncItemCompletedHandler callback, object userState) {
            DataItemSyncTask task = this.pendingTask;
            if (task != null) {
                task.AddCompletedHandler(callback, userState);
                this.pendingTask = null;
                var helper = this.delayHelper;
                if (helper != null) {
                    this.delayHelper = null;
                    helper.Cancel();
                }

                return task;
            } else {
                task = this.CreateSave(callback, userState);
                return task;
            }
        }

        private DataItemSyncTask CreateSyncTask(MediaAction action, IQResponseEventHandler responseHandler, SyncItemCompletedHandler callback, object userState) {
            var node = this.ToNode();
            // Every action, including remove, goes out as an IQ set that carries the node built
            // from the current state.
            var packet = new IQPacket(IQPacketType.set, new PlaylistQuery(action, node));

            return new DataItemSyncTask(this, packet, responseHandler, callback, userState);
        }

        /// <summary>
        /// Only the first node in the response is read, and its id becomes the playlist id. If the
        /// request fails or the response has no items, nothing is accepted and the playlist stays
        /// Added.
        /// </summary>
        private void OnAddResponse(object sender, IQResponseEventArgs e) {
            if (e.State == IQResponseType.response) {
                PlaylistResponse playlistResponse = e.GetResponse<PlaylistResponse>();

                if (playlistResponse.items != null) {
                    PlaylistResponse.PlaylistNode resultNode;
                    foreach (PlaylistResponse.PlaylistNode node in playlistResponse.items) {
                        resultNode = node;
                        this.Id = resultNode.id;
                        this.items.AcceptChanges();
                        this.AcceptChanges();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Items created locally were sent under their random ids. The device answers with oldid
        /// and the new id, and each local item whose Id equals oldid takes the new one. For
        /// example, an item sent as 123 that comes back with oldid 123 and id 45 becomes 45. An
        /// oldid of 0 means no id needs changing.
        /// </summary>
        private void OnUpdateResponse(object sender, IQResponseEventArgs e) {
            if (e.State == IQResponseType.response) {
                PlaylistResponse playlistResponse = e.GetResponse<PlaylistResponse>();
                if (playlistResponse.items != null) {
                    foreach (PlaylistResponse.PlaylistNode resultNode in playlistResponse.items) {
                        foreach (ZALRELIN.Device.Android.Protocols.Packets.PlaylistItemNode member in resultNode.members) {
                            if (member.oldid != 0) {
                                foreach (var entry in this.Items) {
                                    PlaylistItem item = (PlaylistItem)entry;
                                    if (item.Id == member.oldid) {
                                        item.Id = member.id;
                                    }
                                }
                            }
                        }
                    }
                }

                // Changes are accepted on any successful response, even one without items.
                this.Items.AcceptChanges();
                this.AcceptChanges();
            }
        }

        /// <summary>
        /// Any deferred task is started now instead of after the delay. Returns null when
        /// CreateSave had nothing to send.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState) {
            var task = this.QueueSave(callback, userState);
            if (task != null) {
                task.Start(device.Session);
            }

            return task;
        }


        public IAsyncTask GetThumbnail(IStreamStorage storage, Size resolution, SyncCompletedHandler completed, object userState) {
            return null;
        }
    }
}
