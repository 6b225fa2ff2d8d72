/*
 * Presents a device's MTP storage as a music library. Load runs ExecuteSync on an AsyncTask, which
 * rebuilds the audio list from every storage child whose extension is supported, then loads the
 * playlists and sets the sync state. PrepareSave reuses that load for Add and Change when the
 * library is not already Ready. Loads are serialized through syncLock, and each pass bumps
 * SyncVersion so callers can tell one load from the next. AudioItemList reads MtpDevice from this
 * class to place new files in the storage root.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.MtpPlatform;
using ZALRELIN.Device;
using System.IO;
using System.Diagnostics;

namespace ContactSync
{
    internal class MobileMusicManager : IMusicManager, IMobilePrepareSaveSync, IMobileListSync, IMobileSync, IMobileReadSync, IMobileWriteSync, IPlaylistManager, IMediaCategoryManager, IMediaCapacitability
    {
        private MtpDevice mtpDevice;

        private AudioItemList musics;

        private PlaylistCollection playlists;

        /// <summary>
        /// Extensions are stored lowercase and without the leading dot; IsSupportedFile adds the
        /// dot when comparing.
        /// </summary>
        private List<string> supportedExtensions;

        /// <summary>
        /// Incremented once per ExecuteSync pass, whether or not the storage was found.
        /// </summary>
        private int syncVersion;

        /// <summary>
        /// Written only inside ExecuteSync under syncLock; the SyncState getter reads it without
        /// taking the lock.
        /// </summary>
        protected SyncState syncState;

        /// <summary>
        /// Serializes ExecuteSync runs so two loads never reset and refill the lists at the same
        /// time.
        /// </summary>
        private object syncLock = new object();

        public MobileMusicManager(MtpDevice mtpDevice)
        {
            this.mtpDevice = mtpDevice;
            this.musics = new AudioItemList(this);
            this.playlists = new PlaylistCollection(this);
            this.supportedExtensions = new List<string>();
            this.supportedExtensions.AddRange(new string[]
            {
                "mp3",
                "wma",
                "m4a",
                "aac",
                "amr",
                "ape"
            });
        }

        private bool IsSupportedFile(string fileName)
        {
            bool result = false;
            // GetExtension includes the dot, so 'Song.MP3' gives '.MP3', which matches 'mp3'
            // because the comparison ignores case; a name with no extension yields an empty string
            // and matches nothing.
            string extension = Path.GetExtension(fileName);
            foreach (string current in this.supportedExtensions)
            {
                if (string.Compare(extension, "." + current, true) == 0)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        public MtpDevice MtpDevice
        {
            get
            {
                return this.mtpDevice;
            }
        }

        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        /// <summary>
        /// Add and Change reload from the device unless the last load left the state Ready,
        /// in which case a finished task is returned at once.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.Add:
                case PurposeOfPrepareSave.Change:
                    // Any other state, including Loading while another load runs, starts a fresh
                    // Load, whose worker waits on syncLock behind the running one.
                    if (this.SyncState == SyncState.Ready)
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }
                    return this.Load(completed, userState);
                case PurposeOfPrepareSave.Clear:
                    return this.ClearAll(completed, userState);
                default:
                    // Unknown enum values throw instead of returning a task.
                    throw new ArgumentOutOfRangeException("purpose");
            }
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public IPlaylists Playlists
        {
            get
            {
                return this.playlists;
            }
        }

        public IAudioList Musics
        {
            get
            {
                return this.musics;
            }
        }

        public IAudioCategoryList Artists
        {
            get
            {
                return null;
            }
        }

        public IAudioCategoryList Albums
        {
            get
            {
                return null;
            }
        }

        public IAudioCategoryList Genres
        {
            get
            {
                return null;
            }
        }

        public string[] SupportFileExtensions
        {
            get
            {
                // ToArray builds a new array on each call, so callers cannot change the internal
                // list through it.
                return this.supportedExtensions.ToArray();
            }
        }

        public ZALRELIN.Device.SyncState SyncState
        {
            get
            {
                return this.syncState;
            }
        }

        public int SyncVersion
        {
            get
            {
                return this.syncVersion;
            }
        }

        public ZALRELIN.Device.MobileSyncSupports SyncSupports
        {
            get
            {
                return ZALRELIN.Device.MobileSyncSupports.Music;
            }
        }

        public IEncodeParams EncodeParams
        {
            get
            {
                return ZALRELIN.Conversion.EPEncodeParams.BuildAudioEncodeParams(App.Embedded.PlatformKind.Windows);
            }
        }

        public ZALRELIN.Device.MediaCapacitability Capacitabilities
        {
            get
            {
                return ZALRELIN.Device.MediaCapacitability.ReadWrite;
            }
        }

        protected bool ExecuteSync(AsyncTask task, object state)
        {
            bool loaded = false;
            lock (this.syncLock)
            {
                // Both collections are reset at the start of every pass, before the storage check.
                this.musics.ListClear();
                this.playlists.Clear();
                this.syncState = ZALRELIN.Device.SyncState.Loading;
                // A null storage root means there is nothing to read; the pass then ends with
                // state NotExist and returns false.
                if (this.mtpDevice.Storage.StorageMtpObject != null)
                {
                    Trace.WriteLine(string.Format("this.MtpDevice.Storage.StorageMtpObject != null", new object[0]));
                    loaded = true;
                    // Only objects whose name has a supported extension become audio items; all
                    // others are skipped.
                    List<MtpObject> allChildren = this.mtpDevice.Storage.GetAllChildren();
                    using (List<MtpObject>.Enumerator enumerator = allChildren.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            MtpObject current = enumerator.Current;
                            if (this.IsSupportedFile(current.Name))
                            {
                                this.musics.AddFromMtp(current);
                            }
                        }
                    }
                    this.musics.AcceptChanges();
                    // Playlists load after the audio list is filled and accepted, and WaitDone
                    // blocks so the state becomes Ready only once they have finished.
                    IAsyncTask asyncTask = this.playlists.Load(null, null);
                    asyncTask.WaitDone();
                    asyncTask = null;
                    Trace.WriteLine(string.Format("this.playlists.Load(null, null);", new object[0]));
                }
                if (loaded)
                {
                    this.syncState = ZALRELIN.Device.SyncState.Ready;
                }
                else
                {
                    this.syncState = ZALRELIN.Device.SyncState.NotExist;
                }
                // Bumped under the lock on every pass, successful or not.
                this.syncVersion++;
            }
            // This bool is the worker's result handed back to the AsyncTask that Load created.
            return loaded;
        }

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // ExecuteSync runs as the task's work with a null state; the task is already started
            // when returned, and callback and userState are passed to it.
            AsyncTask asyncTask = new AsyncTask(new AsyncTaskWorkCallback(this.ExecuteSync), null, callback, userState);
            asyncTask.Start();
            return asyncTask;
        }

        public ZALRELIN.Device.MobileSyncMethods SupportSyncMethods
        {
            get
            {
                return ZALRELIN.Device.MobileSyncMethods.ListSync | ZALRELIN.Device.MobileSyncMethods.RWSync;
            }
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }
    }
}
