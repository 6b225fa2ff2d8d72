/*
 * Exposes a device's audio library as the music, category and playlist lists, and keeps them in
 * step with the device through queued tasks. Loads run on PrimarySource and rebuild the track list
 * and the artist, album and genre lists. Saves, clears, commits and closes run on SecondarySource.
 * The nested task classes change the provider's private state directly: the status, the sync
 * version, the lists and the supported sync modes. The public methods only build those tasks and
 * queue them. Callers receive the task as the handle for the work.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;
using ZALRELIN.Conversion;

namespace App.Media
{
	/// <summary>
	/// Several interfaces share single backing objects here: each public typed property and its
	/// explicit interface twin return the same list instance.
	/// </summary>
	internal class MobileMusicSyncProvider : SyncWatcherBase, IMusicManager, IMobilePrepareSaveSync, IMobileListSync, IMobileSync, IMobileReadSync, IMobileWriteSync, IPlaylistManager, IMediaCategoryManager, IMediaCapacitability
	{
        #region Fields
        /// <summary>
        /// Emptied and refilled by LoadOperation and emptied by ClearOperation; Save reads its
        /// pending changes through GetChanges.
        /// </summary>
        private AudioItemList muslst;
        private PlaylistCollection plslst;
        /// <summary>
        /// Set to Loading when a load is queued. A completed load sets it to Synchronized, an
        /// aborted load to None, and a clear to Saveing, then Synchronized or OutOfSynchro.
        /// </summary>
        private SyncState status;
        /// <summary>
        /// Incremented each time LoadOperation runs through to its end, including after a caught
        /// exception, but not when a load stops early.
        /// </summary>
        private int syncversion;
        private AudioCategoryCollection artists = new AudioCategoryCollection();
        private AudioCategoryCollection albums = new AudioCategoryCollection();
        private AudioCategoryCollection genres = new AudioCategoryCollection();
        private MobileSyncMethods supports = MobileSyncMethods.PCToDev;
        internal AccessFlags currentScope = AccessFlags.Read;
        /// <summary>
        /// Initial value only; after each load or clear finishes, OnResultReady replaces it with
        /// the media source's SupportedSyncModes.
        /// </summary>
        private MobileSyncSupports m_mobilesupports = MobileSyncSupports.RemoveOnlyAdded | MobileSyncSupports.RemindPCRemovedOnly;
        /// <summary>
        /// Static, so one array is shared by all instances and is returned as is by
        /// SupportFileExtensions; a change made through that property is seen everywhere.
        /// </summary>
        internal static string[] fileExtensions = new string[] { ".mp3", ".m4a", ".m4p", ".aiff", ".aif", ".wav", ".aac" };
        #endregion

		#region Constructors
        /// <summary>
        /// The lists are built here because they take this provider as their owner. The playlist
        /// collection also receives both gates passed to the base.
        /// </summary>
        public MobileMusicSyncProvider(MobileDevice minfo, ApartmentGate aexec, ApartmentGate queue)
            : base(minfo, aexec, queue, MediaType.Audio)
		{
            muslst = new AudioItemList(this);
            plslst = new PlaylistCollection(this, aexec, queue);
        }
		#endregion

        #region Dispose
        /// <summary>
        /// Base cleanup runs first. The media source is disposed only on an explicit dispose, and
        /// only when one is present.
        /// </summary>
        protected override void ReleaseResources(bool disposing)
        {
            base.ReleaseResources(disposing);

            if (disposing)
            {
                if (Media != null)
                    Media.Dispose();
            }
        }
        #endregion

        #region Load
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // The status is set while the caller still holds the task, before it runs, so
            // PrepareSave and ClearAll see Loading rather than a stale Synchronized.
            status = SyncState.Loading;
            LoadOperation ex = CreateLoadAllSyncExecutor(callback, userState);
            // Loads go on PrimarySource, while saves, clears, commits and closes share
            // SecondarySource.
            PrimarySource.Enqueue(ex);
            return ex;
        }

        LoadOperation CreateLoadAllSyncExecutor(SyncCompletedHandler callback, object userState)
        {
            return new LoadOperation(this, callback, userState);
        }
        #endregion

        #region Save
        /// <summary>
        /// Same as the three-argument overload with no per-item callback.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return Save(callback, null, userState);
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            CompositeSyncTask ex = CreateSaveAllSyncExecutor(allCompleted, itemCompleted, userState);
            SecondarySource.Enqueue(ex);
            return ex;
        }

        /// <summary>
        /// Builds one child save operation per changed item, in the order GetChanges yields them.
        /// With no changes, the composite has no children.
        /// </summary>
        CompositeSyncTask CreateSaveAllSyncExecutor(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            CompositeSyncTask 
                rv = new CompositeSyncTask(allCompleted, userState);
            // The media source is started on each progress report and stopped when the whole
            // composite completes.
            rv.Progress += new EventHandler(Save_Progress);
            rv.Completed += new EventHandler(Save_Completed);

            foreach (AudioFileItem ipf in muslst.GetChanges())
            {
                rv.AddChild(ipf.CreateSaveOperation(itemCompleted, userState));
            }

            return rv;
        }

        void Save_Completed(object sender, EventArgs e)
        {
            Media.Stop();
        }

        void Save_Progress(object sender, EventArgs e)
        {
            Media.Start();
        }
        #endregion

        #region ClearAll
        public IAsyncTask ClearAll(SyncCompletedHandler callback, object userState)
        {
            // When already synchronized, the clear runs at once. Otherwise a load is chained
            // first, so the clear starts from a freshly read device list.
            if (status == SyncState.Synchronized)
            {
                IDeviceOperation ex = CreateClearOperation(callback, userState);
                SecondarySource.Enqueue(ex);
                return ex;
            }
            else
            {
                CompositeSyncTask blockex = new CompositeSyncTask(callback, userState);
                // The children get null callbacks because only the composite reports back to the
                // caller.
                blockex.AddChild(CreateLoadAllSyncExecutor(null, null));
                blockex.AddChild(CreateClearOperation(null, null));
                SecondarySource.Enqueue(blockex);

                return blockex;
            }
        }

        public IDeviceOperation CreateClearOperation(SyncCompletedHandler callback, object userState)
        {
            return new ClearOperation(this, callback, userState);
        }
        #endregion
        
        #region PrepareSave
        /// <summary>
        /// Add and Change need the lists loaded. When they already are, the method returns an
        /// already-finished task built with true. Otherwise it returns a real load. Clear is handed
        /// straight to ClearAll.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.Add:
                case PurposeOfPrepareSave.Change:
                    if (SyncState == SyncState.Synchronized)
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }
                    else
                    {
                        return Load(completed, userState);
                    }
                case PurposeOfPrepareSave.Clear:
                    return ClearAll(completed, userState);

                default:
                    // Any other enum value ends up here.
                    throw new ArgumentOutOfRangeException("s_big_enum");
            }
        }
        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }
        #endregion

        #region Commit / Close
        public void CommitAsync()
        {
            // Commit only starts the media source, queued behind any pending saves on SecondarySource.
            CommitOperation executor = new CommitOperation(this, null);
            SecondarySource.Enqueue(executor);
        }

        public void CloseAsync()
        {
            // Close stops the media source, also queued on SecondarySource after earlier work.
            CloseOperation executor = new CloseOperation(this, null);
            SecondarySource.Enqueue(executor);
        }
        #endregion

        #region IMobileSync member

        /// <summary>
        /// Always PCToDev, because nothing in this class assigns the field after it is initialised.
        /// </summary>
        public MobileSyncMethods SupportSyncMethods
        {
            get { return supports; }
        }

        public SyncState SyncState
        {
            get { return status; }
        }

        public int SyncVersion
        {
            get { return syncversion; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return m_mobilesupports; }
        }

        #endregion

        #region IMediaManager Members

        public string[] SupportFileExtensions
        {
            get { return fileExtensions; }
        }

        #endregion

        #region IMobileListSync Members

        public IEncodeParams EncodeParams
        {
            // A new parameter set is built on each read, always for the iOS platform kind.
            get { return EPEncodeParams.BuildAudioEncodeParams(App.Embedded.PlatformKind.iOS); }
        }

        #endregion

        #region IMediaCapcabilities
        public MediaCapacitability Capacitabilities
        {
            get { return MediaCapacitability.Include_MusicArtist | MediaCapacitability.Include_MusicAlbum | MediaCapacitability.Include_MusicGenres; }
        }
        #endregion

        #region IMusicManager Members

        public AudioItemList Musics
        {
            get { return muslst; }
        }

        IAudioList IMusicManager.Musics
        {
            get { return muslst; }
        }

        public AudioCategoryCollection Artists
        {
            get { return artists; }
        }

        IAudioCategoryList IMediaCategoryManager.Artists
        {
            get { return artists; }
        }

        public AudioCategoryCollection Albums
        {
            get { return albums; }
        }

        IAudioCategoryList IMediaCategoryManager.Albums
        {
            get { return albums; }
        }

        public AudioCategoryCollection Genres
        {
            get { return genres; }
        }

        IAudioCategoryList IMediaCategoryManager.Genres
        {
            get { return genres; }
        }

        /// <summary>
        /// Subscriptions are forwarded to the music list's own event, so handlers fire when that
        /// list commits an item.
        /// </summary>
        public event DataItemCommitEventHandler ItemCommitted
        {
            add { muslst.ItemCommited += value; }
            remove { muslst.ItemCommited -= value; }
        }
        #endregion

        #region IPlaylistManager Members

        public PlaylistCollection Playlists
        {
            get { return plslst; }
        }

        IPlaylists IPlaylistManager.Playlists
        {
            get { return plslst; }
        }

        #endregion       

        public AccessFlags CurrentScope
        {
            get { return currentScope; }
            set { currentScope = value; }
        }

        /// <summary>
        /// Runs in queue order with the saves, so the media source starts only after the work
        /// already queued on SecondarySource.
        /// </summary>
        private class CommitOperation : SingleSyncTask
        {
            private MobileMusicSyncProvider m_device;
            public CommitOperation(MobileMusicSyncProvider device, SyncCompletedHandler completed)
                : base(device, null, completed)
            {
                this.m_device = device;
            }

            protected override void OnExecute()
            {
                m_device.Media.Start();
                NotifyComplete();
            }
        }

        /// <summary>
        /// Like CommitOperation, but stops the media source once the earlier queued work has run.
        /// </summary>
        private class CloseOperation : SingleSyncTask
        {
            private MobileMusicSyncProvider m_device;
            public CloseOperation(MobileMusicSyncProvider device, SyncCompletedHandler completed)
                : base(device, null, completed)
            {
                this.m_device = device;
            }

            protected override void OnExecute()
            {
                m_device.Media.Stop();
                NotifyComplete();
            }
        }

        class LoadOperation : SingleSyncTask
        {
            private MobileMusicSyncProvider m_device;
            public LoadOperation(MobileMusicSyncProvider device, SyncCompletedHandler completed, object userState)
                : base(device, userState, completed)
            {
                this.m_device = device;
            }

            /// <summary>
            /// The lists are cleared before the access check. A load that is denied or stopped
            /// early therefore leaves them empty, sets the status to None and returns without
            /// calling NotifyComplete.
            /// </summary>
            protected override void OnExecute()
            {
                m_device.status = SyncState.Loading;
                IMediaSource migration = m_device.Media;
                // Progress from this task goes through the scaler. The checkpoints 10, 30 and 70
                // below are passed to TryReportProgress, and a true result means the load should
                // stop.
                ProgressScaler progress = new ProgressScaler(this, 2);
                try
                {
                    m_device.muslst.ListClear();
                    m_device.albums.Clear();
                    m_device.artists.Clear();
                    m_device.genres.Clear();
                    if (!((IStatusControl)migration).CheckAccess(progress))
                    {
                        progress.FinishOnce();
                        m_device.status = SyncState.None;
                        return;
                    }

                    Dictionary<string, string> artistsMap = new Dictionary<string, string>();
                    Dictionary<string, string> albumsMap = new Dictionary<string, string>();
                    Dictionary<string, string> genresMap = new Dictionary<string, string>();
                    // The detected kinds decide which tracks are fetched, so a narrower result
                    // returns fewer tracks.
                    AccessFlags kinds = migration.DetectDeviceKinds();

                    if (SyncStateHelper.TryReportProgress(progress, 10))
                    {
                        progress.FinishOnce();
                        m_device.status = SyncState.None;
                        return;
                    }

                    MediaMetaInfo[] media = migration.GetTracksByKind(kinds);

                    if (SyncStateHelper.TryReportProgress(progress, 30))
                    {
                        progress.FinishOnce();
                        m_device.status = SyncState.None;
                        return;
                    }

                    foreach (MediaMetaInfo m in media)
                    {
                        // Only audio entries become items. Other media kinds are skipped and add
                        // no categories.
                        if (m.MediaType == FileMediaKind.Audio)
                        {
                            AudioFileItem file = new AudioFileItem(m);
                            m_device.muslst.ListAdd(file);
                            // Each item is accepted at once, so freshly loaded tracks do not
                            // appear in GetChanges and are not saved back.
                            file.AcceptChanges();

                            AddCategoryField(m.Artist, artistsMap, m_device.artists);
                            AddCategoryField(m.Album, albumsMap, m_device.albums);
                            AddCategoryField(m.Genre, genresMap, m_device.genres);

                        }
                    }

                    // Success is set before the final progress check. An exception thrown there,
                    // or earlier, is turned into Failure by the catch.
                    Outcome = SyncResult.Success;
                    if (SyncStateHelper.TryReportProgress(progress, 70))
                    {
                        progress.FinishOnce();
                        m_device.status = SyncState.None;
                        return;
                    }
                }
                catch
                {
                    Outcome = SyncResult.Failure;
                }
                m_device.syncversion++;
                m_device.status = SyncState.Synchronized;
                NotifyComplete();
            }

            /// <summary>
            /// Refreshes the supported sync modes from the media source, when one exists, before
            /// base reporting runs.
            /// </summary>
            protected override void OnResultReady(SyncCompletedEventArgs e)
            {
                IMediaSource m_migration = m_device.Media;
                if (m_migration != null)
                {
                    m_device.m_mobilesupports = m_migration.SupportedSyncModes;
                }
                base.OnResultReady(e);
            }

            /// <summary>
            /// Adds each distinct non-empty name only once. The map uses the default ordinal string
            /// comparison. For example, artists "A", "A", "a" and null give two entries, "A" and
            /// "a".
            /// </summary>
            private void AddCategoryField(string category, Dictionary<string, string> map, AudioCategoryCollection categoryList)
            {
                if (!string.IsNullOrEmpty(category))
                {
                    string tmp;
                    if (!map.TryGetValue(category, out tmp))
                    {
                        map.Add(category, category);
                        // Entries are created with id 0.
                        CategoryEntry item = new CategoryEntry(0L, category);
                        categoryList.Add(item);
                    }
                }
            }
        }

        class ClearOperation : SingleSyncTask
        {
            private MobileMusicSyncProvider m_device;
            private MobileDevice minfo;
            private MediaMetaInfo firstTrack;

            public ClearOperation(MobileMusicSyncProvider player, SyncCompletedHandler completed, object userState)
                : base(player, userState, completed)
            {
                // Checked after the base constructor has already received the player.
                if (player == null)
                {
                    throw new ArgumentNullException("DNE");
                }
                m_device = player;
                minfo = player.Device;
            }

            protected override void OnExecute()
            {
                // The local lists, including the playlists, are emptied before the device is
                // touched. If the device work then throws, the local view is still empty.
                m_device.status = SyncState.Saveing;
                m_device.muslst.ListClear();
                m_device.albums.Clear();
                m_device.artists.Clear();
                m_device.genres.Clear();
                m_device.plslst.Clear();
                IMediaSource migration = m_device.Media;
                try
                {
                    // Start and Stop bracket all device calls. The finally block stops the media
                    // source even when a deletion throws, and the exception then leaves OnExecute.
                    migration.Start();

                    foreach (IPlaylistInfo pl in migration.GetPlaylists())
                    {
                        // Only playlists whose IsCompressed is false are deleted; the others stay
                        // on the device.
                        if (!pl.IsCompressed)
                        {
                            migration.DeletePlaylist(pl.Id, SyncCallback.Shared);
                        }
                    }

                    foreach (MediaMetaInfo m in migration.GetTracksByKind(AccessFlags.All))
                    {
                        if (m.MediaType == FileMediaKind.Audio)
                        {
                            // Only the first audio track's removal is given this task. All later
                            // removals use SyncCallback.Shared.
                            if (firstTrack == null)
                            {
                                firstTrack = m;
                                // This task is passed as the callback for the first audio removal.
                                // The later removals use SyncCallback.Shared.
                                migration.RemoveTrack(m.PersistentId, this);
                            }
                            else
                            {
                                migration.RemoveTrack(m.PersistentId, SyncCallback.Shared);
                            }
                        }
                    }
                }
                finally
                {
                    migration.Stop();
                }
                // NotifyComplete is called here only when no audio track was found. When there was
                // one, completion is left to the callback given to the first RemoveTrack call.
                if (firstTrack == null)
                {
                    NotifyComplete();
                }
            }

            /// <summary>
            /// On success, the empty lists are accepted as the new baseline, so the removed items
            /// do not show up as pending changes. On any other outcome, the provider is marked
            /// OutOfSynchro.
            /// </summary>
            protected override void OnCompleting(EventArgs e)
            {
                if (Outcome == SyncResult.Success)
                {
                    m_device.status = SyncState.Synchronized;
                    m_device.muslst.AcceptChanges();
                    m_device.plslst.AcceptChanges();
                }
                else
                {
                    m_device.status = SyncState.OutOfSynchro;
                }
                base.OnCompleting(e);
            }

            /// <summary>
            /// Refreshes the supported sync modes after a clear, in the same way LoadOperation does
            /// after a load.
            /// </summary>
            protected override void OnResultReady(SyncCompletedEventArgs e)
            {
                IMediaSource m_migration = m_device.Media;
                if (m_migration != null)
                {
                    m_device.m_mobilesupports = m_migration.SupportedSyncModes;
                }
                base.OnResultReady(e);
            }
        }
    }
}
