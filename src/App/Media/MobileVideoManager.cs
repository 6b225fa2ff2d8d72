/*
 * Keeps an in-memory model of the videos and playlists on a mobile device and queues the tasks
 * that read, save and clear them. Load runs a LoadTask on the primary source, which rebuilds the
 * folder list from the device's media source. Save and ClearAll run their tasks on the secondary
 * source. The fields syncState, syncVersion and syncSupports are shared with the nested tasks,
 * which write them as they run and finish. ClearAll and PrepareSave check syncState first, so a
 * clear or save requested before a successful load gets a load ahead of it.
 */
namespace App.Media
{
    /// <summary>
    /// Media, Device, PrimarySource and SecondarySource come from SyncWatcherBase; every interface
    /// listed here is served from the same folder list and sync fields.
    /// </summary>
    internal class MobileVideoManager : SyncWatcherBase, ZALRELIN.Device.IVideoManager, ZALRELIN.Device.IMobilePrepareSaveSync, ZALRELIN.Device.IMobileListSync, ZALRELIN.Device.IMobileSync, ZALRELIN.Device.IMobileReadSync, ZALRELIN.Device.IMobileWriteSync, ZALRELIN.Device.IMediaCapacitability
    {
        /// <summary>
        /// Root list of VideoFolder objects; LoadTask clears and refills it, ClearTask empties it,
        /// and its pending changes decide which folders Save writes.
        /// </summary>
        private VideoFolderList folders;
        /// <summary>
        /// Loading while a load runs, CompletedSuccessfully after a full load or a successful
        /// clear, NotLoaded when a load stops early at a progress check.
        /// </summary>
        private ZALRELIN.Device.SyncState syncState;
        /// <summary>
        /// Incremented after each full load and each time a save task raises Completed, so readers
        /// can tell the model has changed.
        /// </summary>
        private int syncVersion;
        /// <summary>
        /// Starts as ReadAndWrite and is replaced by media.SupportedSyncModes whenever a load or
        /// clear task reports its result while Media is non-null.
        /// </summary>
        private ZALRELIN.Device.MobileSyncSupports syncSupports = ZALRELIN.Device.MobileSyncSupports.ReadAndWrite;

        public MobileVideoManager(MobileDevice device, ApartmentGate primaryScheduler, ApartmentGate secondaryScheduler)
            : base(device, primaryScheduler, secondaryScheduler, ZALRELIN.Device.MediaType.Video)
        {
            folders = new VideoFolderList(this);
        }

        /// <summary>
        /// Five entries read from the string table once, when the type initializes;
        /// SupportFileExtensions hands this same array to every caller.
        /// </summary>
        internal static string[] FileExtensions = new string[]
        {
            StringTable.ReadString(68661),
            StringTable.ReadString(68668),
            StringTable.ReadString(68675),
            StringTable.ReadString(68682),
            StringTable.ReadString(68689)
        };

        protected override void ReleaseResources(bool disposing)
        {
            base.ReleaseResources(disposing);
            // Media is disposed only when disposing is true; otherwise only the base cleanup runs.
            if (disposing)
            {
                if (Media != null)
                {
                    Media.Dispose();
                }
            }
        }

        public ZALRELIN.Device.IAsyncTask Load(ZALRELIN.Device.SyncCompletedHandler callback, object userState)
        {
            // Set before queuing, so a PrepareSave or ClearAll that arrives while this load waits
            // sees a state other than CompletedSuccessfully.
            syncState = ZALRELIN.Device.SyncState.Loading;
            LoadTask task = CreateLoadTask(callback, userState);
            // Loads go to the primary source, while saves and clears go to the secondary source.
            PrimarySource.Enqueue(task);
            return task;
        }

        private LoadTask CreateLoadTask(ZALRELIN.Device.SyncCompletedHandler completed, object userState)
        {
            return new LoadTask(this, completed, userState);
        }

        public ZALRELIN.Device.IAsyncTask Save(ZALRELIN.Device.SyncCompletedHandler callback, object userState)
        {
            // Same save with no per-item callback.
            return Save(callback, null, userState);
        }

        public ZALRELIN.Device.IAsyncTask Save(ZALRELIN.Device.SyncCompletedHandler allCompleted, ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object userState)
        {
            // The changed folders are collected now, so edits made after this call are not part of
            // this save.
            CompositeSyncTask task = CreateSaveTask(allCompleted, itemCompleted, userState);
            SecondarySource.Enqueue(task);
            return task;
        }

        private CompositeSyncTask CreateSaveTask(ZALRELIN.Device.SyncCompletedHandler allCompleted, ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object userState)
        {
            CompositeSyncTask task = new CompositeSyncTask(allCompleted, userState);
            // Progress starts the media session and Completed stops it, so the session brackets
            // the save.
            task.Progress += new System.EventHandler(OnSaveProgress);
            task.Completed += new System.EventHandler(OnSaveCompleted);
            // Only folders returned by GetChanges get a child task; with no changes the composite
            // has no children.
            foreach (VideoFolder folder in folders.GetChanges())
            {
                task.AddChild(folder.CreateSaveTask(itemCompleted, userState));
            }
            return task;
        }

        private void OnSaveCompleted(object sender, System.EventArgs e)
        {
            // Closes the session opened in OnSaveProgress and bumps syncVersion so the saved state
            // counts as a new version.
            Media.Stop();
            syncVersion++;
        }

        private void OnSaveProgress(object sender, System.EventArgs e)
        {
            Media.Start();
        }

        public ZALRELIN.Device.IAsyncTask ClearAll(ZALRELIN.Device.SyncCompletedHandler callback, object userState)
        {
            // Already loaded: the clear runs alone.
            if (syncState == ZALRELIN.Device.SyncState.CompletedSuccessfully)
            {
                IDeviceOperation task = CreateClearTask(callback, userState);
                SecondarySource.Enqueue(task);
                return task;
            }
            else
            {
                // Not loaded: a load and then the clear run as children of one composite, in that
                // order, with null child callbacks so only the outer callback reports.
                CompositeSyncTask task = new CompositeSyncTask(callback, userState);
                task.AddChild(CreateLoadTask(null, null));
                task.AddChild(CreateClearTask(null, null));
                SecondarySource.Enqueue(task);
                return task;
            }
        }

        public IDeviceOperation CreateClearTask(ZALRELIN.Device.SyncCompletedHandler completed, object userState)
        {
            // ClearTask throws on a null owner; here the owner is always this manager.
            ClearTask task = new ClearTask(this, completed, userState);
            return task;
        }

        public ZALRELIN.Device.IAsyncTask PrepareSave(ZALRELIN.Device.PurposeOfPrepareSave purpose, ZALRELIN.Device.SyncCompletedHandler completed, object userState)
        {
            // Add and Change need a loaded model: an already loaded model is reused, otherwise a
            // load is queued. For example, with SyncState still Loading, Load is called again.
            switch (purpose)
            {
                case ZALRELIN.Device.PurposeOfPrepareSave.Add:
                case ZALRELIN.Device.PurposeOfPrepareSave.Change:
                    {
                        if (SyncState == ZALRELIN.Device.SyncState.CompletedSuccessfully)
                        {
                            // Stands in for a load, so the caller gets a task to wait on and no
                            // device work is queued.
                            return new ZALRELIN.Device.DummyAsyncTask(true, completed, userState);
                        }
                        else
                        {
                            return Load(completed, userState);
                        }
                    }
                case ZALRELIN.Device.PurposeOfPrepareSave.Clear:
                    {
                        // ClearAll itself queues a load first when the model is not loaded.
                        return ClearAll(completed, userState);
                    }
                default:
                    // Any other purpose value is rejected.
                    throw new System.ArgumentOutOfRangeException(StringTable.ReadString(68646));
            }
        }

        public ZALRELIN.Device.IAsyncTask CheckSave(ZALRELIN.Device.PurposeOfPrepareSave purpose, ZALRELIN.Device.SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public ZALRELIN.Device.IVideoFolderList Folders
        {
            get { return folders; }
        }

        public int VideoCount
        {
            get
            {
                // Virtual folders are skipped. For example, a Library folder with 10 items and a
                // Virtual folder with 3 give 10.
                int count = 0;
                foreach (VideoFolder folder in folders)
                {
                    if (folder.Category != ZALRELIN.Device.MediaFolderCategory.Virtual)
                    {
                        count += folder.ItemCollection.Count;
                    }
                }
                return count;
            }
        }

        public ZALRELIN.Device.MobileSyncMethods SupportSyncMethods
        {
            // Fixed value, independent of syncSupports, which reflects what the device reports.
            get { return ZALRELIN.Device.MobileSyncMethods.ReadAndWrite; }
        }

        public ZALRELIN.Device.SyncState SyncState
        {
            get { return syncState; }
        }

        public int SyncVersion
        {
            get { return syncVersion; }
        }

        public ZALRELIN.Device.MobileSyncSupports SyncSupports
        {
            get { return syncSupports; }
        }

        public string[] SupportFileExtensions
        {
            get { return FileExtensions; }
        }

        public ZALRELIN.Device.IEncodeParams EncodeParams
        {
            get
            {
                // Built anew on each read from the device's screen size, for video and the iOS
                // platform kind.
                return ZALRELIN.Conversion.EPEncodeParams.Build(Device.DeviceDetails.ScreenSize, ZALRELIN.Device.MediaType.Video, App.Embedded.PlatformKind.iOS);
            }
        }

        public ZALRELIN.Device.MediaCapacitability Capacitabilities
        {
            get
            {
                // A fixed set of flags, the same for every device.
                return ZALRELIN.Device.MediaCapacitability.WriteLiteral | ZALRELIN.Device.MediaCapacitability.RandomAccess
                    | ZALRELIN.Device.MediaCapacitability.ReadRecentPlaylist | ZALRELIN.Device.MediaCapacitability.TranscodeDestination
                    | ZALRELIN.Device.MediaCapacitability.WriteOptimize;
            }
        }

        /// <summary>
        /// Rebuilds the whole folder model from the device: one library folder of all video tracks
        /// plus one folder per uncompressed playlist.
        /// </summary>
        private class LoadTask : SingleSyncTask
        {
            private MobileVideoManager owner;

            public LoadTask(MobileVideoManager owner, ZALRELIN.Device.SyncCompletedHandler completed, object userState)
                : base(owner, userState, completed)
            {
                this.owner = owner;
            }

            protected override void OnExecute()
            {
                // Set again at execution time, since other tasks may have changed the state
                // between queuing and running.
                owner.syncState = ZALRELIN.Device.SyncState.Loading;
                IMediaSource media = owner.Media;
                var progress = new ProgressScaler(this, 2);
                try
                {
                    // Cleared before the access check, so a device without access leaves an empty
                    // model.
                    owner.folders.ListClear();
                    // Without access, progress is finished and the state becomes NotLoaded before
                    // returning.
                    if (!media.CheckAccess(progress))
                    {
                        progress.FinishOnce();
                        owner.syncState = ZALRELIN.Device.SyncState.NotLoaded;
                        return;
                    }
                    // The kinds detected on the device choose which tracks are listed.
                    AccessFlags kinds = media.DetectDeviceKinds();
                    MediaMetaInfo[] videoPids = media.GetTracksByKind(kinds);
                    // When TryReportProgress returns true, loading stops with state NotLoaded; the
                    // same check follows at 50 and 80.
                    if (SyncStateHelper.TryReportProgress(progress, 10))
                    {
                        progress.FinishOnce();
                        owner.syncState = ZALRELIN.Device.SyncState.NotLoaded;
                        return;
                    }
                    string text = DORLAVIO.Localization.ML.GetText(StringTable.ReadString(69481), StringTable.ReadString(69514));
                    // A single read-only Library folder with id 0 holds the video tracks.
                    var folder = new VideoFolder(0, text, ZALRELIN.Device.MediaFolderCategory.Library, ZALRELIN.Device.MediaAttributes.ReadOnly);
                    foreach (MediaMetaInfo pid in videoPids)
                    {
                        // The track list can hold other kinds; only Video entries become items.
                        if (pid.MediaType == FileMediaKind.Video)
                        {
                            MediaItem item = new MediaItem(pid);
                            folder.ItemCollection.ListAdd(item);
                            // Accepting changes on each loaded item keeps loaded content from
                            // showing up as pending changes that Save would write back.
                            item.AcceptChanges();
                        }
                    }
                    owner.folders.ListAdd(folder);
                    folder.AcceptChanges();
                    if (SyncStateHelper.TryReportProgress(progress, 50))
                    {
                        progress.FinishOnce();
                        owner.syncState = ZALRELIN.Device.SyncState.NotLoaded;
                        return;
                    }
                    // Compressed playlists are skipped; each other playlist becomes its own
                    // folder.
                    foreach (IPlaylistInfo playlist in media.GetPlaylists())
                    {
                        if (!playlist.IsCompressed)
                        {
                            var playlistFolder = new VideoFolder(playlist);
                            // Playlist entries are persistent ids, so each one is looked up with
                            // FindTrackEntry before an item is built.
                            var pids = media.GetPlaylistTracks(playlist.Id, AccessFlags.Write);
                            foreach (long pid in pids)
                            {
                                MediaMetaInfo originalVideo = media.FindTrackEntry(pid);
                                MediaItem item = new MediaItem(originalVideo);
                                ((ZALRELIN.Device.DataItemList<MediaItem, ZALRELIN.Device.IVideo>)playlistFolder.ItemCollection).Add(item);
                                item.AcceptChanges();
                            }
                            owner.folders.ListAdd(playlistFolder);
                            playlistFolder.AcceptChanges();
                        }
                    }
                    if (SyncStateHelper.TryReportProgress(progress, 80))
                    {
                        progress.FinishOnce();
                        owner.syncState = ZALRELIN.Device.SyncState.NotLoaded;
                        return;
                    }
                    // Reached only when no progress check stopped the load; the whole list accepts
                    // changes last, after the version and state are set.
                    Outcome = ZALRELIN.Device.SyncResult.Success;
                    owner.syncVersion++;
                    owner.syncState = ZALRELIN.Device.SyncState.CompletedSuccessfully;
                    owner.folders.AcceptChanges();
                }
                catch
                {
                    // Any exception marks the load as failed; NotifyComplete still runs afterward.
                    Outcome = ZALRELIN.Device.SyncResult.Failure;
                }
                NotifyComplete();
            }

            protected override void OnResultReady(ZALRELIN.Device.SyncCompletedEventArgs e)
            {
                // Before the result is passed on, syncSupports is refreshed from the device, if
                // Media is non-null.
                IMediaSource media = owner.Media;
                if (media != null)
                {
                    owner.syncSupports = media.SupportedSyncModes;
                }
                base.OnResultReady(e);
            }
        }

        /// <summary>
        /// Empties the model and removes every video track from the device.
        /// </summary>
        private class ClearTask : SingleSyncTask
        {
            private MobileVideoManager owner;
            /// <summary>
            /// Holds the first video found; while it stays null, no removal call has received this
            /// task as its callback.
            /// </summary>
            private MediaMetaInfo firstTrack;

            public ClearTask(MobileVideoManager owner, ZALRELIN.Device.SyncCompletedHandler completed, object userState)
                : base(owner, userState, completed)
            {
                if (owner == null)
                {
                    throw new System.ArgumentNullException(StringTable.ReadString(69535));
                }
                this.owner = owner;
            }

            protected override void OnExecute()
            {
                // The model is emptied before any device removal starts.
                owner.folders.ListClear();
                var media = owner.Media;
                firstTrack = null;
                try
                {
                    // Start and Stop bracket the removals; the finally block calls Stop even when
                    // a removal throws.
                    media.Start();
                    // All kinds are listed, and only video tracks are removed.
                    foreach (var track in media.GetTracksByKind(AccessFlags.All))
                    {
                        if (track.MediaType == FileMediaKind.Video)
                        {
                            if (firstTrack == null)
                            {
                                firstTrack = track;
                                // Only the first movie removed is handed this task, and the rest
                                // are removed with SyncCallback.Shared. When no movie is found, no
                                // removal call gets the task, so completion is fired below
                                // instead.
                                media.RemoveTrack(track.PersistentId, this);
                            }
                            else
                            {
                                media.RemoveTrack(track.PersistentId, SyncCallback.Shared);
                            }
                        }
                    }
                }
                finally
                {
                    media.Stop();
                }
                // No video track was found, so no removal will report back and completion is
                // raised here.
                if (firstTrack == null)
                {
                    FireCompleted();
                }
            }

            protected override void OnResultReady(ZALRELIN.Device.SyncCompletedEventArgs e)
            {
                // Only a successful clear marks the model as loaded, which lets later ClearAll and
                // PrepareSave calls skip the load; on failure syncState keeps its current value.
                if (SyncResult == ZALRELIN.Device.SyncResult.Success)
                {
                    owner.syncState = ZALRELIN.Device.SyncState.CompletedSuccessfully;
                }
                IMediaSource media = owner.Media;
                if (media != null)
                {
                    // The device's supported sync modes are refreshed after a clear as well,
                    // before the base class reports the result.
                    owner.syncSupports = media.SupportedSyncModes;
                }
                base.OnResultReady(e);
            }
        }
    }
}
