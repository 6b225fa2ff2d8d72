/*
 * Keeps a cached copy of a device's media library (tracks, artists, albums, genres and playlists)
 * and exposes it through a set of sync interfaces. Work is packaged as task objects and enqueued.
 * Load and BeginSync go to PrimarySource, while Save, BeginTransaction, Commit and ClearAll go to
 * SecondarySource. LoadTask rebuilds the caches under the media list's SyncRoot lock and keeps
 * items that are still uploading or newly added. Save builds one child save task per changed
 * cached item. The shared m_state field is written by Load and by the nested tasks, and
 * PrepareSave and ClearAll read it to decide whether a load must run first.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;
using ZALRELIN.Common;
using ZALRELIN.Conversion;

namespace App.Media
{
    /// <summary>
    /// Members used here but not declared in this class, such as Media, Device, PrimarySource and
    /// SecondarySource, are inherited from SyncWatcherBase.
    /// </summary>
    internal class MediaLibrarySync : SyncWatcherBase,
        IMediaLibManager, IMobileTransaction, ISyncSource, IMobilePrepareSaveSync, IMobileListSync, IMobileSync,
        IMobileReadSync, IMobileWriteSync, IPlaylistManager, IMediaCategoryManager, IMediaCapacitability
    {
        #region Fields
        /// <summary>
        /// Created only on first access through CategoryManager.
        /// </summary>
        private MediaCategoryList m_category;
        /// <summary>
        /// Cache of tracks. LoadTask and ClearAllTask empty and refill it, Save reads its
        /// GetChanges, and SyncVersion comes from its internal version counter.
        /// </summary>
        private PlayableMediaList m_cache_Medias;
        /// <summary>
        /// Emptied by ClearAllTask, which also accepts its changes when the clear succeeds.
        /// </summary>
        private PlaylistCollection m_cache_Playlists;
        /// <summary>
        /// Written by Load (Syncing) and by LoadTask and ClearAllTask when they finish. Read by
        /// ClearAll and PrepareSave. Until one of these writes it, it holds the enum's default
        /// value.
        /// </summary>
        private SyncState m_state;
        /// <summary>
        /// Returned unchanged by SupportSyncMethods.
        /// </summary>
        private const MobileSyncMethods c_supportSyncMethods = ZALRELIN.Device.MobileSyncMethods.Explicit | ZALRELIN.Device.MobileSyncMethods.Implicit;
        /// <summary>
        /// The artist, album and genre caches are cleared and refilled by LoadTask, with one entry
        /// per distinct non-empty label.
        /// </summary>
        private AudioCategoryCollection m_cache_Artists = new AudioCategoryCollection();
        private AudioCategoryCollection m_cache_Albums = new AudioCategoryCollection();
        private AudioCategoryCollection m_cache_Genres = new AudioCategoryCollection();
        /// <summary>
        /// Replaced by CountTask with fresh totals and exposed through Owner.
        /// </summary>
        private StatItem m_GlobalStat = new StatItem();
        #endregion

        #region Constructors
        /// <summary>
        /// The media list and playlist collection both get this instance as their owner, and the
        /// playlists also receive both apartment gates.
        /// </summary>
        public MediaLibrarySync(MobileDevice device, ApartmentGate primaryGate, ApartmentGate secondaryGate)
            : base(device, primaryGate, secondaryGate)
        {
            m_cache_Medias = new PlayableMediaList(this);
            m_cache_Playlists = new PlaylistCollection(this, primaryGate, secondaryGate);
        }
        #endregion

        /// <summary>
        /// Static, so it is shared by every instance. Returned for Podcast and iTunesU categories
        /// and by SupportFileExtensions.
        /// </summary>
        internal static string[] supportFileExtensions = new string[]
        {
            StringTable.ReadString(68661), StringTable.ReadString(68668), StringTable.ReadString(68675),
            StringTable.ReadString(68682), StringTable.ReadString(68689), StringTable.ReadString(1374),
            StringTable.ReadString(68696), StringTable.ReadString(68703), StringTable.ReadString(68710),
            StringTable.ReadString(68717), StringTable.ReadString(68724), StringTable.ReadString(68731)
        };

        #region Dispose
        /// <summary>
        /// Base resources are released first. Media is disposed only on the disposing path and only
        /// when it is not null.
        /// </summary>
        protected override void ReleaseResources(bool disposing)
        {
            base.ReleaseResources(disposing);
            if (disposing)
            {
                if (Media != null)
                {
                    Media.Dispose();
                }
            }
        }
        #endregion

        #region IMediaLibManager Members
        /// <summary>
        /// Music and AudioBook use the music provider's list, Podcast and iTunesU use this class's
        /// static list, and the four video categories use the video manager's list. Any other
        /// category gets a new empty array rather than null.
        /// </summary>
        public string[] GetSupportFileExtensions(MediaCategoryType category)
        {
            switch (category)
            {
                case MediaCategoryType.Music:
                case MediaCategoryType.AudioBook:
                    return MobileMusicSyncProvider.fileExtensions;
                case MediaCategoryType.Podcast:
                case MediaCategoryType.iTunesU:
                    return supportFileExtensions;
                case MediaCategoryType.Movie:
                case MediaCategoryType.TVShow:
                case MediaCategoryType.MusicVideo:
                case MediaCategoryType.HomeVideos:
                    return MobileVideoManager.FileExtensions;
                default:
                    return new string[] { };
            }
        }

        /// <summary>
        /// Chooses the target media type from the category. Video categories and any unlisted
        /// category give Video, and Music and AudioBook give Audio. Podcast and iTunesU follow the
        /// source: a Podcast with an Audio source gives Audio, while a Podcast with a Video source
        /// keeps the starting value Video.
        /// </summary>
        public IEncodeParams GetEncodeParams(MediaType sourceMediaType, MediaCategoryType toCategory)
        {
            MediaType toMediaType = ZALRELIN.Device.MediaType.Video;
            switch (toCategory)
            {
                case MediaCategoryType.Movie:
                case MediaCategoryType.TVShow:
                case MediaCategoryType.MusicVideo:
                case MediaCategoryType.HomeVideos:
                    toMediaType = ZALRELIN.Device.MediaType.Video;
                    break;
                case MediaCategoryType.Music:
                case MediaCategoryType.AudioBook:
                    toMediaType = ZALRELIN.Device.MediaType.Audio;
                    break;
                case MediaCategoryType.Podcast:
                case MediaCategoryType.iTunesU:
                    if (sourceMediaType == ZALRELIN.Device.MediaType.Audio)
                    {
                        toMediaType = MediaType.Audio;
                    }
                    break;
            }

            // The encode parameters are those of the iOS platform whatever the target type.
            // Video sizing follows the device's screen size.
            return EPEncodeParams.Build(Device.DeviceDetails.ScreenSize, toMediaType, App.Embedded.PlatformKind.iOS);
        }

        /// <summary>
        /// Builds the same parameters that GetEncodeParams returns for a video target, and builds
        /// them anew on every read.
        /// </summary>
        public IEncodeParams EncodeParams
        {
            get
            {
                return EPEncodeParams.Build(Device.DeviceDetails.ScreenSize, ZALRELIN.Device.MediaType.Video, App.Embedded.PlatformKind.iOS);
            }
        }


        /// <summary>
        /// Reports saving, deleting and category support as one combined flag value.
        /// </summary>
        public MediaCapacitability Capacitabilities
        {
            get { return MediaCapacitability.Save | MediaCapacitability.Delete | MediaCapacitability.Category; }
        }

        public string[] SupportFileExtensions
        {
            get { return supportFileExtensions; }
        }

        /// <summary>
        /// The state is set to Syncing before the task is queued, so SyncState reports Syncing
        /// until LoadTask sets Synced, SyncFailed or SyncNeed. The returned task is the one queued,
        /// so the caller can track it.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            m_state = ZALRELIN.Device.SyncState.Syncing;
            LoadTask proc = LoadAsyncProc(callback, userState);

            PrimarySource.Enqueue(proc);

            return proc;
        }

        /// <summary>
        /// Used both by Load and by ClearAll, where the load is placed ahead of the clear inside a
        /// composite.
        /// </summary>
        private LoadTask LoadAsyncProc(
        SyncCompletedHandler _completed,
        object _userState)
        {
            return new LoadTask(this, _completed, _userState);
        }

        /// <summary>
        /// Same as the three-argument Save with no per-item callback.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return Save(callback, null, userState);
        }

        /// <summary>
        /// The composite is built now, before it is queued, so it only covers the changes that
        /// exist at the time of this call.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            CompositeSyncTask handler = SaveAsyncProc(allCompleted, itemCompleted, userState);
            SecondarySource.Enqueue(handler);
            return handler;
        }

        /// <summary>
        /// Progress starts the media source and Completed stops it, which brackets the child save
        /// tasks. There is one child per entry from GetChanges, so with no changes the composite
        /// has no children.
        /// </summary>
        private CompositeSyncTask SaveAsyncProc(SyncCompletedHandler _allCompleted, SyncItemCompletedHandler _itemCompleted, object _userState)
        {
            CompositeSyncTask handler = new CompositeSyncTask(_allCompleted, _userState);

            handler.Progress += new EventHandler(handler_AfterBeginTransaction);
            handler.Completed += new EventHandler(handler_BeforeCommit);

            foreach (SyncMediaItem entry in m_cache_Medias.GetChanges())
            {
                handler.AddChild(entry.CreateSaveTask(_itemCompleted, _userState));
            }
            return handler;
        }

        /// <summary>
        /// Runs on the composite's Completed event.
        /// </summary>
        void handler_BeforeCommit(object sender, EventArgs e)
        {
            Media.Stop();
        }

        /// <summary>
        /// Runs on the composite's Progress event.
        /// </summary>
        void handler_AfterBeginTransaction(object sender, EventArgs e)
        {
            Media.Start();
        }

        /// <summary>
        /// When the cache is already Synced, only the clear task is queued. Otherwise a composite
        /// runs a load and then the clear, so the clear happens after the cache has been loaded.
        /// </summary>
        public IAsyncTask ClearAll(SyncCompletedHandler callback, object userState)
        {
            if (m_state == SyncState.Synced)
            {
                IDeviceOperation proc = CreateClearAllTask(callback, userState);
                SecondarySource.Enqueue((IRefreshable)proc);
                return proc;
            }
            else
            {
                CompositeSyncTask handler = new CompositeSyncTask(callback, userState);

                // The child tasks get no callbacks, so only the composite's callback reports to
                // the caller.
                handler.AddChild(LoadAsyncProc(null, null));
                handler.AddChild(CreateClearAllTask(null, null));

                SecondarySource.Enqueue(handler);
                return handler;
            }
        }

        /// <summary>
        /// Each call creates a new task bound to this instance. The task is not queued here.
        /// </summary>
        public IDeviceOperation CreateClearAllTask(
            SyncCompletedHandler _completed,
            object _userState)
        {
            return new ClearAllTask(this, _completed, _userState);
        }

        /// <summary>
        /// Add and Change need a loaded cache. If the state is already Synced, a DummyAsyncTask
        /// built with true is returned instead of loading a second time, and otherwise Load runs.
        /// Clear delegates to ClearAll, and any other purpose throws ArgumentOutOfRangeException.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case ZALRELIN.Device.PurposeOfPrepareSave.Add:
                case ZALRELIN.Device.PurposeOfPrepareSave.Change:
                    if (SyncState == SyncState.Synced)
                    {
                        // do not require loading twice.
                        return new DummyAsyncTask(true, completed, userState);
                    }
                    return Load(completed, userState);

                case ZALRELIN.Device.PurposeOfPrepareSave.Clear:
                    return ClearAll(completed, userState);

                default:
                    throw new ArgumentOutOfRangeException(StringTable.ReadString(68646));
            }
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        /// <summary>
        /// Fixed value that is not derived from the device.
        /// </summary>
        public int BatchCount
        {
            get { return 50; }
        }

        /// <summary>
        /// Queues a task that starts the media source and returns true at once, before that task
        /// has run, so the return value does not report whether the start succeeded.
        /// </summary>
        public bool BeginTransaction()
        {
            TransactionTask p = new TransactionTask(this, null);
            SecondarySource.Enqueue(p);
            return true;
        }

        /// <summary>
        /// Transactions cannot be rolled back; calling this always throws NotSupportedException.
        /// </summary>
        public void Rollback()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Queued on the same secondary source as BeginTransaction and Save; the task stops the
        /// media source.
        /// </summary>
        public IAsyncTask Commit(SyncCompletedHandler completed, object userState)
        {
            CommitTask proc = new CommitTask(this, completed, userState);
            SecondarySource.Enqueue(proc);
            return proc;
        }

        /// <summary>
        /// Queued on the primary source. The task totals track counts and sizes and publishes them
        /// through Owner.
        /// </summary>
        public IAsyncTask BeginSync(SyncCompletedHandler completed)
        {
            CountTask proc = new CountTask(this, completed);

            PrimarySource.Enqueue(proc);

            return proc;
        }


        #endregion

        #region Conversions
        /// <summary>
        /// Maps a category to the device's internal flag. Movie and HomeVideos both map to Write, so
        /// this mapping cannot be reversed one-to-one. ToMediaCategoryType turns Write back into
        /// Movie only. Unlisted categories throw InvalidCastException.
        /// </summary>
        public static AccessFlags ToInternalCategory(ZALRELIN.Device.MediaCategoryType categoryType)
        {
            switch (categoryType)
            {
                case ZALRELIN.Device.MediaCategoryType.Music:
                    return AccessFlags.Read;
                case ZALRELIN.Device.MediaCategoryType.Movie:
                    return AccessFlags.Write;
                case ZALRELIN.Device.MediaCategoryType.Podcast:
                    return AccessFlags.Execute;
                case ZALRELIN.Device.MediaCategoryType.iTunesU:
                    return AccessFlags.Create;
                case ZALRELIN.Device.MediaCategoryType.TVShow:
                    return AccessFlags.Modify;
                case ZALRELIN.Device.MediaCategoryType.MusicVideo:
                    return AccessFlags.Share;
                case ZALRELIN.Device.MediaCategoryType.AudioBook:
                    return AccessFlags.Delete;
                case ZALRELIN.Device.MediaCategoryType.HomeVideos:
                    return AccessFlags.Write;
                default:
                    throw new InvalidCastException();
            }
        }

        /// <summary>
        /// Reverse of ToInternalCategory. Admin maps to HomeVideos, and any value that is not one
        /// of the eight listed flags throws InvalidCastException.
        /// </summary>
        public static ZALRELIN.Device.MediaCategoryType ToMediaCategoryType(AccessFlags categoryType)
        {
            switch (categoryType)
            {
                case AccessFlags.Read:
                    return ZALRELIN.Device.MediaCategoryType.Music;
                case AccessFlags.Write:
                    return ZALRELIN.Device.MediaCategoryType.Movie;
                case AccessFlags.Execute:
                    return ZALRELIN.Device.MediaCategoryType.Podcast;
                case AccessFlags.Delete:
                    return ZALRELIN.Device.MediaCategoryType.AudioBook;
                case AccessFlags.Create:
                    return ZALRELIN.Device.MediaCategoryType.iTunesU;
                case AccessFlags.Modify:
                    return ZALRELIN.Device.MediaCategoryType.TVShow;
                case AccessFlags.Share:
                    return ZALRELIN.Device.MediaCategoryType.MusicVideo;
                case AccessFlags.Admin:
                    return ZALRELIN.Device.MediaCategoryType.HomeVideos;
                default:
                    throw new InvalidCastException();
            }
        }

        /// <summary>
        /// Unlike the two category conversions, an unlisted kind returns MediaType.Unknown instead
        /// of throwing.
        /// </summary>
        public static MediaType ToMediaType(FileMediaKind kind)
        {
            switch (kind)
            {
                case FileMediaKind.Audio:
                    return ZALRELIN.Device.MediaType.Audio;
                case FileMediaKind.RingTone:
                    return ZALRELIN.Device.MediaType.RingTone;
                case FileMediaKind.Video:
                    return ZALRELIN.Device.MediaType.Video;
                default:
                    return MediaType.Unknown;
            }
        }
        #endregion

        #region properties
        /// <summary>
        /// Built on the first read and reused afterwards; CountTask iterates it to decide which
        /// categories to count.
        /// </summary>
        internal MediaCategoryList CategoryManager
        {
            get
            {
                if (m_category == null)
                {
                    m_category = new MediaCategoryList(this);
                }
                return m_category;
            }
        }
        #region IMediaLibManager Members

        /// <summary>
        /// Returns the same lazily built list as CategoryManager.
        /// </summary>
        IMediaCategoryList IMediaLibManager.Categories
        {
            get { return CategoryManager; }
        }


        /// <summary>
        /// Returns the live cache, so its contents change whenever LoadTask or ClearAllTask runs.
        /// </summary>
        public IPlayableMediaList Medias
        {
            get { return m_cache_Medias; }
        }

        public IPlaylists Playlists
        {
            get { return m_cache_Playlists; }
        }
        #endregion

        #region IMobileDevice Members
        /// <summary>
        /// Artists, Albums and Genres return live collections that LoadTask clears and rebuilds.
        /// </summary>
        public IAudioCategoryList Artists
        {
            get { return m_cache_Artists; }
        }

        public IAudioCategoryList Albums
        {
            get { return m_cache_Albums; }
        }

        public IAudioCategoryList Genres
        {
            get { return m_cache_Genres; }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return c_supportSyncMethods; }
        }

        public SyncState SyncState
        {
            get { return m_state; }
        }

        /// <summary>
        /// Read through the list's internal interface. LoadTask increments it each time it
        /// completes.
        /// </summary>
        public int SyncVersion
        {
            get { return ((DataItemListInternal)m_cache_Medias).SyncVersion; }
        }

        /// <summary>
        /// Holds an empty StatItem until a CountTask has run, and a new object after each count.
        /// </summary>
        public StatItem Owner
        {
            get { return m_GlobalStat; }
        }

        /// <summary>
        /// Delegated to the media source on every read.
        /// </summary>
        public MobileSyncSupports SyncSupports
        {
            get
            {
                return Media.SupportedSyncModes;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Has no user state and no completion handler. It starts the media source and completes
        /// straight away.
        /// </summary>
        private class TransactionTask : SingleSyncTask
        {
            private MediaLibrarySync owner;
            public TransactionTask(MediaLibrarySync owner, SyncCompletedHandler completed)
                : base(owner, null, completed)
            {
                this.owner = owner;
            }

            protected override void OnExecute()
            {
                owner.Media.Start();
                NotifyComplete();
            }
        }

        /// <summary>
        /// Stops the media source and then completes, passing on the caller's handler and user
        /// state.
        /// </summary>
        private class CommitTask : SingleSyncTask
        {
            private MediaLibrarySync owner;
            public CommitTask(MediaLibrarySync owner, SyncCompletedHandler completed, object userState)
                : base(owner, userState, completed)
            {
                this.owner = owner;
            }

            protected override void OnExecute()
            {
                owner.Media.Stop();
                NotifyComplete();
            }
        }

        /// <summary>
        /// 读取所有项，刷新缓存
        /// </summary>
        private class LoadTask : SingleSyncTask
        {
            /// <summary>
            /// Keeps its owner so it can reach the owner's private caches and state.
            /// </summary>
            private MediaLibrarySync owner;
            public LoadTask(
                MediaLibrarySync owner,
                SyncCompletedHandler completed,
                object userState)
                : base(owner, userState, completed)
            {
                this.owner = owner;
            }

            /// <summary>
            /// An already active media source counts as loaded and no read is done. Otherwise
            /// access is checked, the source is paused, and the caches are rebuilt under the list's
            /// lock. The progress check at 10 or 60 can stop the task early and leave the state as
            /// SyncNeed.
            /// </summary>
            protected override void OnExecute()
            {
                IMediaSource media = owner.Media;
                // Success is the default, and each failure path below changes it to Failure.
                SyncResult = SyncResult.Success;
                if (media.IsActive)
                {
                    owner.m_state = SyncState.Synced;
                    NotifyComplete();
                    return;
                }

                ProgressScaler scaler = new ProgressScaler(this, 2);
                // An access failure ends the task before the media source is paused, so there is
                // nothing to resume.
                if (!((IStatusControl)media).CheckAccess(scaler))
                {
                    Outcome = SyncResult.Failure;
                    owner.m_state = SyncState.SyncFailed;
                    NotifyComplete();
                    return;
                }

                if (media != null)
                {
                    // Paired with Resume in the finally block, so the source resumes on success,
                    // on an early progress return and on an exception.
                    media.Pause();
                }
                try
                {
                    // The whole clear-and-refill happens under SyncRoot, so code that locks the
                    // same root never sees a half-built cache.
                    lock (owner.m_cache_Medias.SyncRoot)
                    {
                        // Both dictionaries are keyed by PersistentId. A repeated id makes Add
                        // throw, and the catch block turns that into a failed load.
                        Dictionary<long, SyncMediaItem> mediaLstInfo = new Dictionary<long, SyncMediaItem>();
                        Dictionary<long, SyncMediaItem> mediaLstNew = new Dictionary<long, SyncMediaItem>();

                        // Walks the cache from the end so each item is read before ListClear
                        // empties it. Items still flagged IsUploading or NewAdded are kept aside so
                        // a reload does not drop edits that were never saved.
                        for (int i = owner.m_cache_Medias.Count - 1; i >= 0; i--)
                        {
                            SyncMediaItem item = (SyncMediaItem)owner.m_cache_Medias[i];

                            // An item is kept only when the whole IsUploading bit is set. The
                            // NewAdded check is separate, so one item can go into both
                            // dictionaries.
                            if ((item.Attributes & MediaAttributes.IsUploading) == MediaAttributes.IsUploading)
                            {
                                mediaLstInfo.Add(item.PersistentId, item);
                            }

                            if ((item.Attributes & MediaAttributes.NewAdded) == MediaAttributes.NewAdded)
                            {
                                mediaLstNew.Add(item.PersistentId, item);
                            }
                        }

                        // All four caches are emptied together so that the category lists are
                        // rebuilt only from the tracks added below.
                        owner.m_cache_Medias.ListClear();
                        owner.m_cache_Albums.Clear();
                        owner.m_cache_Artists.Clear();
                        owner.m_cache_Genres.Clear();

                        // AddCategory stores each label as both key and value. The default
                        // comparer is case-sensitive, so "Rock" and "rock" become two entries.
                        Dictionary<string, string> dicArtist = new Dictionary<string, string>(); // <lower, upper>
                        Dictionary<string, string> dicAlbum = new Dictionary<string, string>(); // <lower, upper>
                        Dictionary<string, string> dicGenre = new Dictionary<string, string>(); // <lower, upper>

                        // Only the track kinds the device reports are requested.
                        AccessFlags ct = media.DetectDeviceKinds();
                        MediaMetaInfo[] medias = media.GetTracksByKind(ct);

                        // When TryReportProgress returns true, the task marks the scaler finished
                        // once, sets SyncNeed and returns with the caches still empty.
                        if (SyncStateHelper.TryReportProgress(scaler, 10))
                        {
                            scaler.FinishOnce();
                            owner.m_state = SyncState.SyncNeed;
                            return;
                        }

                        foreach (MediaMetaInfo source in medias)
                        {
                            // Device tracks whose PersistentId matches a kept item's PersistentId are
                            // skipped. The pending local copy is added back afterwards instead, so
                            // no track appears twice.
                            if (mediaLstNew.ContainsKey(source.PersistentId))
                            {
                                continue;
                            }
                            if (mediaLstInfo.ContainsKey(source.PersistentId))
                            {
                                continue;
                            }

                            // Each device track gets a new wrapper, and AcceptChanges is called
                            // right after it is added to the cache.
                            SyncMediaItem item = new SyncMediaItem(source);
                            owner.m_cache_Medias.Add(item);
                            item.AcceptChanges();

                            AddCategory(source.Artist, dicArtist, owner.m_cache_Artists);
                            AddCategory(source.Album, dicAlbum, owner.m_cache_Albums);
                            AddCategory(source.Genre, dicGenre, owner.m_cache_Genres);
                        }

                        if (SyncStateHelper.TryReportProgress(scaler, 60))
                        {
                            scaler.FinishOnce();
                            owner.m_state = SyncState.SyncNeed;
                            return;
                        }

                        // Kept uploading items are added back unless they are marked Deleted, in
                        // which case they are dropped from the rebuilt cache. Their labels also
                        // feed the category lists.
                        foreach (KeyValuePair<long, SyncMediaItem> item in mediaLstInfo)
                        {
                            if (item.Value.ItemState != DataItemState.Deleted)
                            {
                                // rebuild the indexer
                                owner.m_cache_Medias.ListAdd(item.Value);
                                AddCategory(item.Value.Artist, dicArtist, owner.m_cache_Artists);
                                AddCategory(item.Value.Album, dicAlbum, owner.m_cache_Albums);
                                AddCategory(item.Value.Genre, dicGenre, owner.m_cache_Genres);
                            }
                        }

                        // Kept new items are added back in the same way, after the uploading
                        // group.
                        foreach (KeyValuePair<long, SyncMediaItem> item in mediaLstNew)
                        {
                            if (item.Value.ItemState != DataItemState.Deleted)
                            {
                                // rebuild the indexer
                                owner.m_cache_Medias.ListAdd(item.Value);
                                AddCategory(item.Value.Artist, dicArtist, owner.m_cache_Artists);
                                AddCategory(item.Value.Album, dicAlbum, owner.m_cache_Albums);
                                AddCategory(item.Value.Genre, dicGenre, owner.m_cache_Genres);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception message is logged, and the state becomes SyncFailed. The
                    // finally block still resumes the media source.
                    Loger.WriteLine(String.Format(StringTable.ReadString(68738), ex.Message), LogLevel.Error);
                    Outcome = SyncResult.Failure;
                    owner.m_state = SyncState.SyncFailed;
                    NotifyComplete();
                    return;
                }
                finally
                {
                    if (media != null)
                    {
                        media.Resume();
                    }
                }
                // Reached only when the try block finishes without returning early.
                owner.m_state = SyncState.Synced;
                NotifyComplete();
            }

            /// <summary>
            /// 获得所有媒体库内歌手，专辑和流派，并保存到字典
            /// </summary>
            private void AddCategory(string lbl, Dictionary<string, string> _dic, AudioCategoryCollection cache)
            {
                // Null or empty labels never create a category. For the labels "A", "B", "A", the
                // second "A" is found in the dictionary, so the cache gets two entries, each built
                // with 0 and the label.
                if (String.IsNullOrEmpty(lbl)) { return; }
                string proly;
                if (!_dic.TryGetValue(lbl, out proly))
                {
                    _dic.Add(lbl, lbl);
                    CategoryEntry entry = new CategoryEntry(0, lbl);
                    cache.Add(entry);
                }
            }

            /// <summary>
            /// The version is incremented before the base completion handling runs.
            /// </summary>
            protected override void OnCompleting(EventArgs e)
            {
                ((DataItemListInternal)owner.m_cache_Medias).IncVersion();
                base.OnCompleting(e);
            }
        }

        private class ClearAllTask : SingleSyncTask
        {
            private MediaLibrarySync owner;
            private MobileDevice device;


            public ClearAllTask(MediaLibrarySync owner,
                SyncCompletedHandler completed,
                object userState)
                : base(owner, userState, completed)
            {
                // A null owner is rejected before any field is assigned.
                if (owner == null)
                {
                    throw new ArgumentNullException(StringTable.ReadString(68805));
                }
                this.owner = owner;
                device = owner.Device;
                if (owner == null)
                {
                    throw new ArgumentException(StringTable.ReadString(68830));
                }
            }

            /// <summary>
            /// The state is reset and every cache, including playlists, is emptied before the
            /// device is touched. The media source is started for the deletions and stopped in the
            /// finally block. This task does not call NotifyComplete itself; it is passed to
            /// ResetTracks as that call's callback.
            /// </summary>
            protected override void OnExecute()
            {
                owner.m_state = SyncState.None;
                owner.m_cache_Medias.ListClear();
                owner.m_cache_Albums.Clear();
                owner.m_cache_Artists.Clear();
                owner.m_cache_Genres.Clear();
                owner.m_cache_Playlists.Clear();

                IMediaSource media = owner.Media;
                try
                {
                    media.Start();
                    foreach (IPlaylistInfo item in media.GetPlaylists())
                    {
                        // Compressed playlists are skipped and stay on the device.
                        if (item.IsCompressed) continue;
                        media.DeletePlaylist(item.Id, SyncCallback.Shared);
                    }
                    // Resets the tracks of the kinds the device reports, with this task receiving
                    // the callbacks.
                    media.ResetTracks(media.DetectDeviceKinds(), this);
                }
                finally
                {
                    media.Stop();
                }
            }

            protected override void OnCompleting(EventArgs e)
            {
                // On success the state becomes Synced and the emptied playlist collection's
                // changes are accepted. Any other outcome sets SyncFailed.
                if (Outcome == SyncResult.Success)
                {
                    owner.m_state = SyncState.Synced;
                    owner.m_cache_Playlists.AcceptChanges();
                    owner.m_cache_Playlists.AcceptChanges();
                }
                else
                {
                    owner.m_state = SyncState.SyncFailed;
                }
                base.OnCompleting(e);
            }
        }

        private class CountTask : SingleSyncTask
        {
            private MediaLibrarySync owner;

            public CountTask(MediaLibrarySync owner,
                SyncCompletedHandler completed)
                : base(owner, null, completed)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Adds up track counts and sizes over every category in CategoryManager. For example,
            /// 120 music tracks of 500,000,000 and 3 movies of 2,000,000,000 give StatItem(123,
            /// 2,500,000,000). The size total is a long because it can pass the int range.
            /// </summary>
            protected override void OnExecute()
            {
                int medNum = 0;
                long medSize = 0;

                IMediaSource media = owner.Media;
                bool succeed = ((IStatusControl)media).CheckAccess(new SyncCallback());
                foreach (MediaCategory ci in owner.CategoryManager)
                {
                    int itemNum;
                    // A category outside the eight that ToInternalCategory knows makes it throw
                    // InvalidCastException, which ends the count.
                    succeed = media.TryGetTrackCount(out itemNum, ToInternalCategory(ci.CategoryType));
                    long count;
                    media.TryGetSizeAndReport(out count, ToInternalCategory(ci.CategoryType), new SyncCallback());

                    medNum += itemNum;
                    medSize += count;
                }
                // A new StatItem replaces the old one, so a reference taken earlier from Owner
                // keeps the old totals.
                owner.m_GlobalStat = new StatItem(medNum, medSize);
                NotifyComplete();
            }
        }
    }
}
