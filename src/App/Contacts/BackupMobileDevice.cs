/*
 * Presents a backup directory as an IMobileDevice, handing out one lazily built manager per
 * feature area, each given this device as its owner. The isiTunesBackup flag chosen at
 * construction becomes IsFullAccess, which selects the capability set, the second argument given
 * to BackupDeviceInfo and whether a music manager can exist at all. BackupMusicManager.RunSync
 * reads the iTunes library file, fills its own track list and playlist collection, and rewrites
 * the static PlayList and TransferPlaylistIds lists on BackupDiretoryManager. The Musics and
 * Playlists getters filter against those shared static lists, so they return useful results only
 * after RunSync has run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using DORLAVIO.Localization;

using ZALRELIN.Conversion;
using ZALRELIN.Device;
using ZALRELIN.Device.iTunesBackup;
using ZALRELIN.Serialization;

namespace App.Contacts
{
    /// <summary>
    /// Device facade over a backup folder; every feature property either builds its manager on
    /// first read and caches it, returns null, or throws NotSupportedException.
    /// </summary>
    internal class BackupMobileDevice : IMobileDevice
    {
        /// <summary>
        /// Built in the constructor from the backup directory; ProductVersion, BackupInfo and
        /// Connection all read through it.
        /// </summary>
        private BackupDeviceConnection connection;
        /// <summary>
        /// These manager fields stay null until their matching property is first read, after which
        /// that same instance is returned on every later read.
        /// </summary>
        private BackupDeviceInfo deviceInfo;
        private BackupStorageInfos storageInfos;
        private BackupFileManager fileManager;
        private PhotoManager photoManager;
        private SmsManager smsManager;
        private ContactProvider contactManager;
        private PhotoManager2 videoManager;
        private BackupMusicManager musicManager;
        private CalendarManager calendarManager;
        private CallManager callManager;
        /// <summary>
        /// Fixed at construction; IsFullAccess returns it unchanged, and it gates the music
        /// manager.
        /// </summary>
        private bool isiTunesBackup = false;
        public BackupMobileDevice(BackupDiretoryInfo backupDiretoryInfo, bool isiTunesBackup = false)
        {
            this.connection = new BackupDeviceConnection(this, backupDiretoryInfo);
            this.isiTunesBackup = isiTunesBackup;
        }

        public Version ProductVersion
        {
            get { return this.connection.ProductVersion; }
        }

        public BackupDiretoryInfo BackupInfo
        {
            get { return this.connection.BackupInfo; }
        }

        public bool IsFullAccess
        {
            get { return this.isiTunesBackup; }
        }

        /// <summary>
        /// Finalizer and Dispose follow the usual pattern: Dispose calls Dispose(true) and then
        /// suppresses finalization, while the finalizer calls Dispose(false).
        /// </summary>
        ~BackupMobileDevice()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {

        }

        public Bitmap GetScreenshot()
        {
            return null;
        }

        public bool IsStorageExists
        {
            get
            {
                return true;
            }
        }

        public IDeviceConnection Connection
        {
            get { return this.connection; }
        }

        /// <summary>
        /// Shares the deviceInfo field with the explicit IMobileDevice.DeviceInfo below, so
        /// whichever is read first creates the object and both return that one instance; the flag
        /// passed is true exactly when the device is not full access.
        /// </summary>
        public BackupDeviceInfo DeviceDetails
        {
            get
            {
                if (this.deviceInfo == null)
                {
                    this.deviceInfo = new BackupDeviceInfo(this, this.IsFullAccess == false);
                }
                return this.deviceInfo;
            }
        }

        IDeviceInfo IMobileDevice.DeviceInfo
        {
            get
            {
                if (this.deviceInfo == null)
                {
                    this.deviceInfo = new BackupDeviceInfo(this, this.IsFullAccess == false);
                }
                return this.deviceInfo;
            }
        }

        public IDaemonManager DaemonManager
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// The two sets share no flags: a full-access backup offers Contact, Calendar and Music,
        /// while any other backup offers Photo, SyncAfterConvert, StorageInfos, FileManagable and
        /// Video.
        /// </summary>
        public DeviceCapacitabilities Capacitabilities
        {
            get
            {
                return this.IsFullAccess ? (DeviceCapacitabilities.Contact | DeviceCapacitabilities.Calendar | DeviceCapacitabilities.Music) : (DeviceCapacitabilities.Photo | DeviceCapacitabilities.SyncAfterConvert | DeviceCapacitabilities.StorageInfos | DeviceCapacitabilities.FileManagable | DeviceCapacitabilities.Video);
            }
        }

        /// <summary>
        /// Reading Settings, Statistics or MediaManager throws NotSupportedException instead of
        /// returning null, so callers must check Capacitabilities first.
        /// </summary>
        public IDeviceSettings Settings
        {
            get { throw new NotSupportedException(); }
        }

        public IDataStatistics Statistics
        {
            get { throw new NotSupportedException(); }
        }

        public IStorageSpaceInfos StorageInfos
        {
            get
            {
                if (this.storageInfos == null)
                {
                    this.storageInfos = new BackupStorageInfos(this);
                }
                return this.storageInfos;
            }
        }

        public IFileManager FileManager
        {
            get
            {
                if (this.fileManager == null)
                {
                    this.fileManager = new BackupFileManager(this);
                }
                return this.fileManager;
            }
        }

        public ContactProvider Contacts
        {
            get
            {
                if (this.contactManager == null)
                {
                    this.contactManager = new ContactProvider(this);
                }
                return this.contactManager;
            }
        }

        IContactManager IMobileDevice.ContactManager
        {
            get { return this.Contacts; }
        }

        public ISmsManager SmsManager
        {
            get
            {
                if (this.smsManager == null)
                {
                    this.smsManager = new SmsManager(this);
                }
                return this.smsManager;
            }
        }

        public IPhotoManager PhotoManager
        {
            get
            {
                if (this.photoManager == null)
                {
                    this.photoManager = new PhotoManager(this);
                }
                return this.photoManager;
            }
        }

        /// <summary>
        /// Returns null for a non-iTunes backup on every read, because the manager is only created
        /// when isiTunesBackup is true.
        /// </summary>
        public IMusicManager MusicManager
        {
            get
            {
                if (this.musicManager == null && this.isiTunesBackup)
                {
                    this.musicManager = new BackupMusicManager(this);
                }
                return this.musicManager;
            }
        }

        public IVideoManager VideoManager
        {
            get
            {
                if (this.videoManager == null)
                {
                    this.videoManager = new PhotoManager2(this);
                }
                return this.videoManager;
            }
        }

        public IAppManager AppManager
        {
            get
            {
                return null;
            }
        }

        public IMediaLibManager MediaManager
        {
            get { throw new NotSupportedException(); }
        }

        public ICallManager CallManager
        {
            get
            {
                if (this.callManager == null)
                {
                    this.callManager = new CallManager(this);
                }
                return this.callManager;
            }
        }


        public ICalendarManager CalendarManager
        {
            get
            {
                if (this.calendarManager == null)
                {
                    this.calendarManager = new CalendarManager(this);
                }
                return this.calendarManager;
            }
        }
    }

    #region MusicManager

    /// <summary>
    /// Music manager for an iTunes backup; RunSync loads it, and the getters expose filtered copies
    /// of what it loaded.
    /// </summary>
    internal class BackupMusicManager : ReadSyncBase, IMusicManager
    {
        #region fields and properities
        private BackupMobileDevice deviceHandler;
        private AudioList audioList;
        private PlaylistCollection playlistCollection;

        /// <summary>
        /// Opened by RunSync and left open after a successful load; it is released only by
        /// CloseLibraryStream or by the failure path in RunSync.
        /// </summary>
        private Stream fs;
        /// <summary>
        /// Both lists start empty here; RunSync clears the audio list and replaces the playlist
        /// collection on each load.
        /// </summary>
        public BackupMusicManager(BackupMobileDevice deviceHandler)
        {
            this.deviceHandler = deviceHandler;
            this.audioList = new AudioList(this);
            this.playlistCollection = new PlaylistCollection(this);
        }

        public BackupMobileDevice OwnerDevice
        {
            get { return deviceHandler; }
        }

        /// <summary>
        /// Builds a fresh collection marked Ready on every read, keeping only loaded playlists
        /// whose Id, converted to text and parsed as a long, is in
        /// BackupDiretoryManager.TransferPlaylistIds.
        /// </summary>
        public IPlaylists Playlists
        {
            get 
            {
                PlaylistCollection playlists = new PlaylistCollection(this);
                playlists.SyncState = SyncState.Ready;

                foreach (IPlaylist i in playlistCollection)
                {
                    if (BackupDiretoryManager.TransferPlaylistIds.Contains(long.Parse(((IObjectIdKeyDataItem)i).Id+"")))
                    {
                        playlists.Add(i);
                    }
                }

                return playlists;
            }
        }

        /// <summary>
        /// Builds a fresh list on every read; when TransferMusics is empty, every loaded track is
        /// returned.
        /// </summary>
        public IAudioList Musics
        {
            get 
            {
                AudioList existAudioList = new AudioList(this);

                foreach (IAudio a in audioList)
                {
                    // Otherwise a track is kept only if some entry with the same ID, compared as
                    // text, has the value true; e.g. track 42 paired with false is passed over and
                    // the search goes on, so a later true entry for 42 still adds it.
                    if (BackupDiretoryManager.TransferMusics.Count > 0)
                    {
                        foreach (KeyValuePair<MusicDetail, Boolean> music in BackupDiretoryManager.TransferMusics)
                        {
                            if (music.Key.ID + "" == a.Id + "")
                            {
                                if (music.Value)
                                {
                                    existAudioList.Add(a);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        existAudioList.Add(a);
                    }
                }
                return existAudioList;
            }
        }

        /// <summary>
        /// Artists, Albums and Genres are not grouped for backups and always return null.
        /// </summary>
        public IAudioCategoryList Artists
        {
            get
            {
               return null;
            }
        }

        public IAudioCategoryList Albums
        {
            get { 
                return null;
            }
        }

        public IAudioCategoryList Genres
        {
            get {
                return null;
            }
        }

        public string[] SupportFileExtensions
        {
            get { 
                // A new array is built on every read; RunSync also uses it to decide which
                // compilation tracks are accepted.
                return new string[]{".aac",".m4a",".mp3",".wav",".m4r",".m4b",".aiff",".caf"};
            }
        }

        public IEncodeParams EncodeParams
        {
            get {
                // Encoding settings come from the owning device's screen size, for music media on
                // the iOS platform kind.
                return EPEncodeParams.Build(OwnerDevice.DeviceDetails.ScreenSize, MediaType.Music, App.Embedded.PlatformKind.iOS);
            }
        }

        public MediaCapacitability Capacitabilities
        {
            get { return MediaCapacitability.Delete | MediaCapacitability.Export | MediaCapacitability.Import;
            }
        }

        #endregion

        /// <summary>
        /// Clears the track list, the shared PlayList and TransferPlaylistIds, and replaces the
        /// playlist collection before reading anything, so results from a previous load never mix
        /// with this one.
        /// </summary>
        protected override Boolean RunSync(AsyncTask task, Object userState)
        {
            this.audioList.ListClear();
            BackupDiretoryManager.PlayList.Clear();
            this.playlistCollection = new PlaylistCollection(this);
            BackupDiretoryManager.TransferPlaylistIds.Clear();

            string music_library_file_path = OwnerDevice.BackupInfo.ITunesMusicLibraryITLPath;
            // With no library file the method returns true and leaves every list empty, without
            // setting CurrentState.
            if (!File.Exists(music_library_file_path))
            {
                return true;
            }
            try
            {
                List<MusicDetail> files = new List<MusicDetail>();
                fs = File.Open(music_library_file_path, FileMode.Open, FileAccess.Read, FileShare.Read);
                Syromex.iTunes.iTunesLibrary itl = Syromex.iTunes.iTunesLibrary.FromStream(fs, String.Empty);
                
                if (itl.Tracks != null && itl.Tracks.Count > 0)
                {
                    // Extensions that admit a track as music even when its MediaKind is not 1 and
                    // it is not in the Music playlist.
                    List<string> plists = new List<string> { ".mp3", ".m4a", ".m4p", ".aac" ,".wav",".m4b",".iff",".wma",".aiff"};
                    // Extensions rejected even after a track has passed the selection test; e.g.
                    // an .m4r track with MediaKind 1 is selected and then dropped here.
                    List<string> admittedInvalidPlistType = new List<string> { ".movpkg",".m4v",".m4r",".app",".tv",".mov"};
                    List<string> plistType = new List<string>(SupportFileExtensions);
                    // Track ids that are members of the library's Music playlist, used as the
                    // second way a track can qualify.
                    List<int> ids = new List<int>();
                    foreach (Syromex.iTunes.PlaylistItem item in itl.Playlists.Music.Items)
                    {
                        ids.Add(item.TrackId);
                    }
                    foreach (Syromex.iTunes.Track t in itl.Tracks)
                    {
                        string trackType = Path.GetExtension(t.Path).ToLower();
                        // A track qualifies if any one of the three tests holds; the checks below
                        // can still drop it.
                        if (t.MediaKind == 1
                            || ids.Contains(t.Id)
                            || plists.Contains(trackType))
                        {
                            if (!admittedInvalidPlistType.Contains(trackType))
                            {
                                // Tracks whose stored path does not exist on disk are skipped.
                                if (!File.Exists(t.Path))
                                {
                                    continue;
                                }
                                // Compilation tracks must also have an extension from
                                // SupportFileExtensions; e.g. a compilation .m4p passes the list
                                // above but is skipped here.
                                if (t.IsCompilation && !plistType.Contains(trackType))
                                {
                                    continue;
                                }

                                AudioTrack audio = new AudioTrack(this.audioList,t);
                                this.audioList.ListAdd(audio);
                                // Each accepted track is also recorded as an id and size pair,
                                // which both the library entry and the playlist matching below
                                // use.
                                MusicDetail md = new MusicDetail(t.Id, t.Size);
                                files.Add(md);
                            }
                        }
                    }
                }

                // PlayList was cleared at the start, so this library entry with id -1 sits at
                // index 0.
                BackupDiretoryManager.PlayList.Add(new PlayListInfo(-1, ML.GetText("TransferPlugin", "audio I18N: _Library"), files.ToArray()));

                if (itl.Playlists != null && itl.Playlists.Count > 0)
                {
                    // Playlist ids are assigned from 1 upward, in order, only to playlists that
                    // survive the kind filter.
                    int i = 1;
                    foreach (Syromex.iTunes.Playlist p in itl.Playlists)
                    {
                        // Music and Smart playlists are not turned into entries of their own.
                        if (p.Kind == Syromex.iTunes.PlaylistKind.Music
                            || p.Kind == Syromex.iTunes.PlaylistKind.Smart)
                        {
                            continue;
                        }
                        List<MusicDetail> plsit_files = new List<MusicDetail>();
                        if (p.Items != null && p.Items.Count > 0)
                        {
                            List<Syromex.iTunes.PlaylistItem> musicPlaylistItems = new List<Syromex.iTunes.PlaylistItem>();
                            for (int j = 0; j < p.Items.Count; j++)
                            {
                                int item_id = p.Items[j].TrackId;
                                // Looks up the track among the accepted files; matches go to the
                                // front, so the resulting list is reversed, e.g. items A, B, C
                                // give C, B, A.
                                MusicDetail exist_file = files.Find(delegate(MusicDetail md) { return md.ID == item_id; });
                                if (exist_file != null)
                                {
                                    plsit_files.Insert(0, exist_file);
                                    continue;
                                }
                                else
                                {
                                    musicPlaylistItems.Add(p.Items[j]);
                                    continue;
                                }
                            }
                            // Items with no accepted track are removed from the library playlist
                            // after the loop ends, so the index-based loop is not disturbed while
                            // it runs; this changes the parsed playlist object itself.
                            musicPlaylistItems.ForEach(item => p.Items.Remove(item));
                        }

                        Playlist2 playlist = new Playlist2(p);
                        playlist.PlaylistId = i++;
                        this.playlistCollection.Add(playlist);

                        PlayListInfo playListInfo = new PlayListInfo(playlist.PlaylistId, p.Name, plsit_files.ToArray());
                        // Inserting at 1 keeps the library at index 0 and places each new playlist
                        // before the ones added earlier; e.g. playlists P1 and P2 give [Library,
                        // P2, P1].
                        BackupDiretoryManager.PlayList.Insert(1,playListInfo);
                        // Registering the id here is what lets the Playlists getter return this
                        // playlist.
                        BackupDiretoryManager.TransferPlaylistIds.Add((long)playlist.PlaylistId);

                    }
                }
                base.CurrentState = SyncState.Ready;
            }
            catch (Exception ex)
            {
                // On any failure the error is traced, the state becomes ReadWriteError, the stream
                // is closed and false is returned; items added before the failure stay in the
                // lists.
                Trace.WriteLine(ex);
                base.CurrentState = SyncState.ReadWriteError;
                CloseLibraryStream();
                return false;
            }
            return true;
        }

        private Dictionary<int, Boolean> protectedPlaylist = new Dictionary<int, bool>();
        /// <summary>
        /// Maps each numeric key under "Playlists" in the XML library to false by default, or to
        /// the parsed "Playlist Items" value when that key exists; int.Parse and bool.Parse throw
        /// on text they cannot read.
        /// </summary>
        private void ReadProtectedPlaylist()
        {
            // Clearing first keeps Add from throwing on keys left over from a previous call.
            protectedPlaylist.Clear();

            NSDictionary root = NSDictionary.FromFile(OwnerDevice.BackupInfo.ITunesMusicLibraryXMLPath);

            object tracks = root["Playlists"];

            if (tracks != null)
            {
                NSDictionary tracksDict = tracks as NSDictionary;
                foreach (var track in tracksDict)
                {
                    protectedPlaylist.Add(int.Parse(track.Key), false);
                    NSDictionary trackDict = track.Value as NSDictionary;
                    if (trackDict.ContainsKey("Playlist Items"))
                    {
                        this.protectedPlaylist[int.Parse(track.Key)] =  bool.Parse(trackDict["Playlist Items"].ToString());
                    }

                }
            }

        }

        /// <summary>
        /// The field is set to null after disposal, so a second call does nothing.
        /// </summary>
        public void CloseLibraryStream()
        {
            if (this.fs != null)
            {
                this.fs.Dispose(); this.fs = null;
            }
        }

        #region IMobileSyncItemManager
        /// <summary>
        /// Only loading and reloading are offered; every Save variant and PrepareSave throws
        /// NotSupportedException.
        /// </summary>
        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Load | MobileSyncMethods.Reload; }
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask SaveAsync(SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }
        #endregion

        internal class TrackInfo
        {
            public int ID { get; set; }

            public bool Protected { get; set; }
        }

        internal class ReservedState
        {
        }
    }
    #endregion
}
