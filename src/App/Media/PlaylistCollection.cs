/*
 * Keeps the device's playlists in memory and synchronizes them with the connected media source
 * through two gated queues. Load queues a PlaylistSyncTask on the primary queue, which rebuilds
 * the list from the device and keeps local playlists that are still waiting to be added or
 * deleted. Save queues a composite task on the secondary queue, made from the save operations of
 * the changed playlists. The syncState field is written by Load and by the sync task, and
 * SyncState reads it. Playlists added to the list get this collection as their Manager, and
 * Connection is read again from the watcher on every access.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;
namespace App.Media {
    internal class PlaylistCollection : DataItemList<DevicePlaylist, IPlaylist>, IPlaylists, IMobileListSync {
        private SyncWatcherBase watcher;
        private ApartmentGate primaryQueue;
        private ApartmentGate secondaryQueue;
        private SyncState syncState;
        /// <summary>
        /// Reported through SupportSyncMethods.
        /// </summary>
        private MobileSyncMethods syncMethods = MobileSyncMethods.Pull;

        public PlaylistCollection(SyncWatcherBase watcher, ApartmentGate primaryQueue, ApartmentGate secondaryQueue) {
            this.watcher = watcher;
            this.primaryQueue = primaryQueue;
            this.secondaryQueue = secondaryQueue;
        }

        #region IPlaylists Members

        /// <summary>
        /// Gets a new id from the media source, wraps it in a DevicePlaylist and adds that to the
        /// list, so OnItemChanged can set the playlist's Manager when the list raises the change.
        /// </summary>
        public IPlaylist Add(string name) {
            long id;
            bool created = Connection.TryCreatePlaylistId(out id);
            DevicePlaylist playlist = new DevicePlaylist(id, name);
            Add(playlist);
            return playlist;
        }

        /// <summary>
        /// Marks the list as Syncing before queuing, so SyncState already reports Syncing while the
        /// task waits on the primary queue.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler callback, object userState) {
            syncState = SyncState.Syncing;
            PlaylistSyncTask task = new PlaylistSyncTask(this, callback, userState);
            primaryQueue.Enqueue(task);
            return task;
        }

        public IAsyncTask Save(SyncCompletedHandler callback, object userState) {
            return Save(callback, null, userState);
        }

        /// <summary>
        /// Only changed playlists whose save is not already under way (Modified, IsDeleteting) get a
        /// save operation; an empty change set still queues an empty composite task.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState) {
            CompositeSyncTask task = new CompositeSyncTask(allCompleted, userState);
            // The source is started whenever the composite reports progress and stopped when it
            // completes, so it is active while the child saves run.
            task.Completed += new EventHandler(OnSaveCompleted);
            task.Progress += new EventHandler(OnSaveProgress);
            foreach(DevicePlaylist playlist in GetChanges()) {
                if((playlist.Attributes & MediaAttributes.Modified) != MediaAttributes.Modified) {
                    if((playlist.Attributes & MediaAttributes.IsDeleteting) != MediaAttributes.IsDeleteting) {
                        task.AddChild(playlist.CreateSaveOperation(itemCompleted, userState));
                    }
                }
            }
            secondaryQueue.Enqueue(task);
            return task;
        }

        private void OnSaveProgress(object sender, EventArgs e) {
            Connection.Start();
        }

        private void OnSaveCompleted(object sender, EventArgs e) {
            Connection.Stop();
        }

        /// <summary>
        /// id must be a boxed long; a boxed int fails the unboxing cast with InvalidCastException.
        /// </summary>
        IPlaylist IPlaylists.Find(object id) {
            return FindById((long)id);
        }

        /// <summary>
        /// Linear scan by ItemId; returns null when no playlist matches.
        /// </summary>
        public DevicePlaylist FindById(long id) {
            foreach(DevicePlaylist playlist in this) {
                if(playlist.ItemId == id) {
                    return playlist;
                }
            }
            return null;
        }

        #endregion

        protected override void OnItemChanging(DataItemChangeEventArgs e) {
            base.OnItemChanging(e);
        }

        /// <summary>
        /// For Add and Clear actions, the changed item is treated as a DevicePlaylist and pointed
        /// back at this collection through Manager.
        /// </summary>
        protected override void OnItemChanged(DataItemChangeEventArgs e) {
            base.OnItemChanged(e);
            if(e.Action == DataItemAction.Add || e.Action == DataItemAction.Clear) {
                DevicePlaylist playlist = (DevicePlaylist)e.DataItem;
                playlist.Manager = this;
            }
        }

        #region IMobileListSync Members

        public MobileSyncMethods SupportSyncMethods {
            get { return syncMethods; }
        }

        public SyncState SyncState {
            get { return syncState; }
        }

        public MobileSyncSupports SyncSupports {
            get { return MobileSyncSupports.Read | MobileSyncSupports.Write; }
        }

        #endregion

        #region IMobileSync Members

        public object SyncRoot {
            // Locks on the primary queue's SyncRoot2, so callers synchronize with the queue that
            // runs Load.
            get { return primaryQueue.SyncRoot2; }
        }

        public IMediaSource Connection {
            get { return watcher.Media; }
        }

        public ApartmentGate PrimaryQueue {
            get { return primaryQueue; }
        }

        public ApartmentGate SecondaryQueue {
            get { return secondaryQueue; }
        }
        #endregion

        #region IPlaylists 成员

        bool IPlaylists.Contains(IPlaylist playlist) {
            return base.Contains(playlist);
        }

        void IPlaylists.Clear() {
            base.Clear();
        }

        bool IPlaylists.Remove(IPlaylist playlist) {
            return base.Remove(playlist);
        }

        void IPlaylists.RemoveAt(int index) {
            base.RemoveAt(index);
        }

        IPlaylist IPlaylists.this[int index] {
            get { return base[index]; }
        }

        #endregion

        #region IMobileReadSync 成员

        int IMobileReadSync.SyncVersion {
            get { return base.SyncVersion; }
        }

        #endregion

        #region PlaylistSyncTask
        /// <summary>
        /// Rebuilds the owner's list from the device on the primary queue while keeping playlists
        /// that are still pending locally, and records the result in the owner's syncState.
        /// </summary>
        private class PlaylistSyncTask : SingleSyncTask {
            private PlaylistCollection owner;
            public PlaylistSyncTask(PlaylistCollection owner, SyncCompletedHandler callback, object userState)
                : base(owner, userState, callback) {
                this.owner = owner;
            }

            protected override void OnExecute() {
                // The scaler maps this task's progress reports; AdvanceStep moves it on before the
                // per-playlist loop.
                ProgressScaler scaler = new ProgressScaler(this, 3);
                SyncResult = SyncResult.Success;
                IMediaSource source = owner.Connection;
                // An active source ends the task as a success without rebuilding the list.
                if(source.IsActive) {
                    owner.syncState = SyncState.SyncSuccess;
                    NotifyComplete();
                    return;
                }
                owner.syncState = SyncState.Syncing;
                // When the access check fails, the task finishes with the owner in Error and the
                // list left as it was.
                if(!((IStatusControl)source).CheckAccess(scaler)) {
                    scaler.FinishOnce();
                    owner.syncState = SyncState.Error;
                    return;
                }
                try {
                    if(source != null) {
                        // The source is paused while the list is rebuilt; the finally block
                        // resumes it on every exit from the try, including the early returns.
                        source.Pause();
                    }
                    List<DevicePlaylist> newItems = new List<DevicePlaylist>();
                    Dictionary<long, DevicePlaylist> removedItems = new Dictionary<long, DevicePlaylist>();
                    // Collects playlists marked NewAdded or IsDeleteting before ListClear removes
                    // them. Deleting ones are keyed by ItemId, so two of them with the same id
                    // make Dictionary.Add throw.
                    for(int i = owner.Count - 1; i >= 0; i--) {
                        DevicePlaylist playlist = (DevicePlaylist)owner[i];
                        if((playlist.Attributes & MediaAttributes.NewAdded) == MediaAttributes.NewAdded) {
                            newItems.Add(playlist);
                        }
                        if((playlist.Attributes & MediaAttributes.IsDeleteting) == MediaAttributes.IsDeleteting) {
                            removedItems.Add(playlist.ItemId, playlist);
                        }
                    }
                    owner.ListClear();
                    // Each time TryReportProgress returns true, the pending playlists are put back
                    // and the task stops, so a stop part-way does not lose local additions or
                    // deletions.
                    if(SyncStateHelper.TryReportProgress(scaler, 20)) {
                        RestorePending(newItems, removedItems);
                        scaler.FinishOnce();
                        return;
                    }
                    IPlaylistInfo[] devicePlaylists = source.GetPlaylists();
                    if(SyncStateHelper.TryReportProgress(scaler, 50)) {
                        RestorePending(newItems, removedItems);
                        scaler.FinishOnce();
                        return;
                    }
                    int count = devicePlaylists.Length;
                    int index = 0;
                    scaler.AdvanceStep();
                    foreach(IPlaylistInfo mobilePlaylist in devicePlaylists) {
                        // The loop body runs only when count is above 0, so the division is safe;
                        // with 4 playlists the reported values are 0, 25, 50 and 75.
                        if(SyncStateHelper.TryReportProgress(scaler, index * 100 / count)) {
                            RestorePending(newItems, removedItems);
                            scaler.FinishOnce();
                            return;
                        }
                        // index is increased before the compressed check, so skipped playlists
                        // still move the progress forward.
                        index++;
                        if(mobilePlaylist.IsCompressed) {
                            continue;
                        }
                        // A device playlist that is pending deletion locally is not loaded again;
                        // the local copy kept in removedItems stands in for it.
                        if(!removedItems.ContainsKey(mobilePlaylist.Id)) {
                            DevicePlaylist item = new DevicePlaylist(mobilePlaylist);
                            int tracksIndex = 0;
                            AccessFlags mediaTypes = source.DetectDeviceKinds();
                            // Track positions start at 0 and follow the order the device returns;
                            // the device kinds are read again for each playlist and passed to the
                            // track query.
                            foreach(long mediaId in source.GetPlaylistTracks(mobilePlaylist.Id, mediaTypes)) {
                                PlaylistItem2 track = new PlaylistItem2(item, mediaId, tracksIndex++);
                                item.ItemList.ListAdd(track);
                                // AcceptChanges runs after the add, so the loaded track and,
                                // below, the playlist are accepted as they came from the device.
                                track.AcceptChanges();
                            }
                            owner.ListAdd(item);
                            item.AcceptChanges();
                        }
                    }
                    // Pending playlists are added back after the device playlists. New ones come
                    // in reverse of their earlier list order, because they were collected from the
                    // end of the list.
                    foreach(DevicePlaylist newItem in newItems) {
                        owner.ListAdd(newItem);
                    }
                    foreach(KeyValuePair<long, DevicePlaylist> removed in removedItems) {
                        owner.ListAdd(removed.Value);
                    }
                    SyncResult = SyncResult.Success;
                    owner.syncState = SyncState.SyncSuccess;
                } finally {
                    if(source != null) {
                        source.Resume();
                    }
                    scaler.FinishOnce();
                }
            }

            protected override void OnCompleting(EventArgs e) {
                // Checks Outcome instead of the SyncResult set in OnExecute; any outcome other
                // than Success leaves the owner in Error.
                if(Outcome != SyncResult.Success) {
                    owner.syncState = SyncState.Error;
                }
                base.OnCompleting(e);
            }

            /// <summary>
            /// Appends the saved pending playlists back to the now cleared or partly rebuilt list:
            /// new ones first, then the ones being deleted.
            /// </summary>
            private void RestorePending(List<DevicePlaylist> newItems, Dictionary<long, DevicePlaylist> removedItems) {
                foreach(DevicePlaylist newItem in newItems) {
                    owner.ListAdd(newItem);
                }
                foreach(KeyValuePair<long, DevicePlaylist> removed in removedItems) {
                    owner.ListAdd(removed.Value);
                }
            }
        }
        #endregion
    }
}
