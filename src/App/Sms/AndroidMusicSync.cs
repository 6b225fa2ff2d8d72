/*
 * Keeps a local copy of an Android device's audio library, with album, artist, genre and playlist
 * lists, in step with the device over its session. Load requests audio in pages, and
 * LoadFilesCompleted rebuilds the category lists and merges each page into the music list. Save
 * sends one task per changed track, and ClearAll sends remove queries and empties the playlists.
 * The _musicState field moves through Init, Sync, Saving, Done or Failed, and PrepareSave reads it
 * to decide whether a load must come before a change.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device;

namespace App.Sms
{
    class AndroidMusicSync
        : IMusicManager, IMediaCategoryManager, IPlaylistManager, IMediaCapacitability
    {
        private string[] _supportFileExtensions;
        ZALRELIN.Device.Android.AndroidDevice _Device;
        MusicList _musics;
        AudioCategoryList _albums;
        AudioCategoryList _artists;
        AudioCategoryList _genres;
        PlaylistSyncList _playlists;
        SyncState _musicState;
        /// <summary>
        /// Map category ids to their FolderInfo, so every track with the same id across the pages
        /// of one load shares one object; they are emptied only when a first page arrives.
        /// </summary>
        Dictionary<int, FolderInfo> _albumIndexes = new Dictionary<int, FolderInfo>();
        Dictionary<int, FolderInfo> _artistIndexes = new Dictionary<int, FolderInfo>();
        Dictionary<int, FolderInfo> _genreIndexes = new Dictionary<int, FolderInfo>();

        public AndroidMusicSync(AndroidDevice device)
        {
            _Device = device;
            // The music list is given this instance, while the category lists need nothing from
            // it.
            _musics = new MusicList(this);
            _albums = new AudioCategoryList();
            _artists = new AudioCategoryList();
            _genres = new AudioCategoryList();
            _playlists = new PlaylistSyncList(device);
        }
        private static string[] video_ext = new string[] {
                "*.mp3",
                "*.mp2",
                "*.wma",
                "*.ogg",
                "*.wav",
                "*.mmf",
                "*.aac"
                
          };
        private static string[] video_ext_2_0 = new string[] {
                "*.mp3",
                "*.mp2",
                "*.wma",
                "*.ogg",
                "*.mmf",
                "*.aac"
  
          };

        /// <summary>
        /// Puts the state back to Init and empties every list, so the next PrepareSave for a change
        /// will load again.
        /// </summary>
        internal void ResetSyncState()
        {
            _musicState = SyncState.Init;
            this._musics.ListClear();
            this._albums.Clear();
            this._artists.Clear();
            this._genres.Clear();
            _playlists.Reset();
        }
        /// <summary>
        /// Uses a page size of 20 and no per-page callback.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            return this.Load(20, null, callback, userState);

        }
        public IAsyncTask Load(int pageSize, SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState)
        {
            // The state stays Sync until LoadFilesCompleted sees the last page or a failed
            // response.
            _musicState = SyncState.Sync;
            return MediaRequests.GetAudioPage(_Device.Session, pageSize, LoadFilesCompleted, pageCompleted, completed, userState);
        }
        /// <summary>
        /// The outer handler runs once the whole task ends: on success every local list is emptied
        /// and the state becomes Done, otherwise the state becomes Failed.
        /// </summary>
        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            PagedSyncTask task = new PagedSyncTask(_Device.Session, (s, e) =>
            {
                if (e.Result == SyncResult.Success)
                {
                    _musics.ListClear();
                    _playlists.ListClear();
                    _genres.Clear();
                    _artists.Clear();
                    _albums.Clear();
                    _musicState = SyncState.Done; //删除所有信息
                }
                else
                {
                    _musicState = SyncState.Failed;
                }
            }, completed, userState);

            task.AddPacket(
                new IQPacket(IQPacketType.set, new MediaIQQuery(EmbeddedStrings.DecodeString(5547), MediaAction.remove))
                , (s2, e2) =>
                {
                    // When the first remove succeeds, the playlists are loaded if not yet Done,
                    // cleared and saved, blocking on each task; the packet then counts as an error
                    // if that save fails.
                    if (e2.State == IQResponseType.response)
                    {
                        IAsyncTask loadPlaylistTask;
                        if (((IMobileReadSync)Playlists).SyncState != SyncState.Done)
                        {
                            loadPlaylistTask = ((IMobileReadSync)Playlists).Load(null, null);
                            loadPlaylistTask.WaitDone();
                        }

                        Playlists.Clear();
                        var clearPlaylistTask = ((IMobileWriteSync)Playlists).Save(null, null);
                        if (clearPlaylistTask.WaitDone())
                        {
                            e2.State = IQResponseType.response;
                        }
                        else
                        {
                            e2.State = IQResponseType.error;
                        }
                        // Both branches leave the local playlists empty and marked Done, whatever
                        // the save result.
                        _playlists.ListClear();
                        _playlists.SyncState = SyncState.Done;
                    }
                    else
                    {
                        _playlists.ListClear();
                        _playlists.SyncState = SyncState.Done;
                    }

                }
                , null);
            // This second remove has no response handler, so its result only reaches the task's
            // overall completion.
            task.AddPacket(
                new IQPacket(IQPacketType.set, new MediaIQQuery(EmbeddedStrings.DecodeString(5564), MediaAction.remove))
                , null, null);
            task.Start();
            return task;
        }
        /// <summary>
        /// Add needs no preparation and finishes at once. Change loads first unless a load has
        /// already completed. Clear wipes the device. Any other value throws.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.Add:
                    return new DummyAsyncTask(true, completed, userState);
                case PurposeOfPrepareSave.Change:
                    if (this.SyncState == SyncState.Done)
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }
                    else
                    {
                        return Load(completed, userState);
                    }
                case PurposeOfPrepareSave.Clear: //清空
                    return ClearAll(completed, userState);
                default:
                    throw new ArgumentOutOfRangeException("purpose");
            }
        }
        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public DeviceSession Session
        {
            get { return this._Device.Session; }
        }

        public ZALRELIN.Device.Android.AndroidDevice Device
        {
            get { return this._Device; }
        }

        /// <summary>
        /// 保存已修改的音频文件
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return Save(callback, null, userState);
        }
        /// <summary>
        /// 保存已修改的音频文件
        /// </summary>
        /// <param name="allcompleted">完成时调用</param>
        /// <param name="itemCompleted">每个项目完成时调用</param>
        /// <returns></returns>
        public IAsyncTask Save(SyncCompletedHandler allcompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            // Only _musics.GetChanges() items are sent; with no changes the task starts empty.
            _musicState = SyncState.Saving;
            PagedSyncTask seq = new PagedSyncTask(this.Session, this.AllCompleted, allcompleted, userState);

            foreach (Music m in _musics.GetChanges())
            {
                seq.AddPageTask(m.GetSaveTask(itemCompleted, userState));
            }
            seq.Start();
            return seq;
        }

        /// <summary>
        /// The state becomes Done only on success; after a failed save it is left as Saving.
        /// </summary>
        void AllCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success)
            {
                this._musicState = SyncState.Done;
            }
        }


        /// <summary>
        /// Returns null for a missing node. Otherwise it reuses the entry for an id it has already
        /// seen, so the first name for an id wins; for example, two tracks with album id 7 share
        /// the FolderInfo made for the first.
        /// </summary>
        private FolderInfo AddCategoryNode(MediaCategoryNode node, Dictionary<int, FolderInfo> indexes, AudioCategoryList categoryList)
        {
            FolderInfo cat = null;
            if (node != null)
            {
                if (!indexes.TryGetValue(node.id, out cat))
                {
                    cat = new FolderInfo(node.id, node.name);
                    indexes.Add(node.id, cat);
                    categoryList.Add(cat);
                }
            }
            return cat;
        }

        private void LoadFilesCompleted(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                Dictionary<string, Music> newMusics = new Dictionary<string, Music>();
                int index;
                Music current;

                // On the first page the existing tracks are taken out one by one from the end, and
                // each one not marked internal is kept by its lower-cased path so it can be
                // matched again. Two such tracks whose paths differ only in case would make
                // Dictionary.Add throw.
                if (e.IsFirstPage)
                {
                    for (index = _musics.Count - 1; index >= 0; index--)
                    {
                        current = (Music)_musics[index];
                        _musics.ListRemoveAt(index);
                        if (!current.IsInternal)
                        {
                            newMusics.Add(current.Path.ToLower(), current);
                        }
                    }

                    _musics.Clear();
                    _albums.Clear();
                    _artists.Clear();
                    _genres.Clear();
                    _albumIndexes.Clear();
                    _artistIndexes.Clear();
                    _genreIndexes.Clear();
                }
                AudioResponse raw = e.GetResponse<AudioResponse>();

                if (raw.items != null)
                {
                    // Local copies point to the same dictionaries, so entries added here persist
                    // for later pages.
                    Dictionary<int, FolderInfo> albumIndexes = _albumIndexes;
                    Dictionary<int, FolderInfo> artistIndexes = _artistIndexes;
                    Dictionary<int, FolderInfo> genreIndexes = _genreIndexes;

                    foreach (AudioNode raw_music in raw.items)
                    {
                        FolderInfo album = AddCategoryNode(raw_music.album, albumIndexes, _albums);
                        FolderInfo artist = AddCategoryNode(raw_music.artist, artistIndexes, _artists);
                        FolderInfo genre = AddCategoryNode(raw_music.genre, genreIndexes, _genres);

                        Music music;
                        // Paths are matched without regard to case. Because newMusics is filled
                        // only on the first page, tracks on later pages are always created new.
                        if (newMusics.TryGetValue(raw_music.path.ToLower(), out music))
                        {
                            music.ClearSyncFlag();
                            music.UpdateRecord(raw_music, album, artist, genre);
                        }
                        else
                        {
                            // Tracks with no earlier match go in through ListAdd, while earlier
                            // tracks go back in through Add below.
                            music = new Music(this, raw_music, album, artist, genre);
                            _musics.ListAdd(music);
                        }
                        // Every track from the response is marked unchanged after it is built or
                        // updated.
                        music.AcceptChanges();
                    }
                }

                if (e.IsFirstPage)
                {
                    // All kept earlier tracks are added back, both those matched in this page and
                    // those the device no longer reported.
                    foreach (var music in newMusics.Values)
                    {
                        _musics.Add(music);
                    }
                }

                // With one page, first and last are the same response, so both branches run.
                if (e.IsLastPage)
                {
                    _musicState = SyncState.Done;
                }
            }
            else
            {
                _musicState = SyncState.Failed;
            }

        }





        #region IMultimediaDeviceManager 成员



        public SyncState SyncState
        {
            get
            {
                return this._musicState;
            }
        }

        #endregion

        #region IMediaDeviceManager 成员

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Sync; }
        }


        public int SyncVersion
        {
            // The sum of the two list versions, for example 3 for music and 5 for playlists gives
            // 8, so a change in either list changes the value.
            get { return ((DataItemListInternal)_musics).SyncVersion + ((DataItemListInternal)_playlists).SyncVersion; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.All; }
        }

        /// <summary>
        /// Picks the extension list from the OS version and caches it. For 3.1 or newer the
        /// seven-entry video_ext is used; older versions such as 2.3 get video_ext_2_0, which has
        /// no *.wav.
        /// </summary>
        public string[] SupportFileExtensions
        {
            get
            {
                if (_supportFileExtensions != null)
                {
                    return _supportFileExtensions;
                }
                try
                {
                    System.Version ver = _Device.DeviceInfo.OSVersionCode;
                    // A major version of 0 returns video_ext without caching, so the version is
                    // read again on the next call.
                    if (0 == ver.Major)
                    {
                        return video_ext;
                    }
                    else if (ver.CompareTo(new System.Version(3, 1)) >= 0)
                    {
                        this._supportFileExtensions = video_ext;

                    }
                    else
                    {
                        this._supportFileExtensions = video_ext_2_0;
                    }

                    return this._supportFileExtensions;
                }
                catch
                {
                    // Any failure reading the version also returns video_ext without caching it.
                    return video_ext;
                }

            }
        }

        public IEncodeParams EncodeParams
        {
            get
            {
                // Builds a new parameter object on each read instead of storing one.
                return ZALRELIN.Conversion.EPEncodeParams.BuildAudioEncodeParams(App.Embedded.PlatformKind.Android);
            }
        }

        #endregion

        #region IMediaCapacitability 成员

        public MediaCapacitability Capacitabilities
        {
            // Enable and Location are the only flags reported.
            get { return MediaCapacitability.Enable | MediaCapacitability.Location; }
        }

        #endregion

        #region IMusicDeviceManager 成员

        public IAudioList Musics
        {
            get { return this._musics; }
        }

        public IAudioCategoryList Artists
        {
            get { return this._artists; }
        }

        public IAudioCategoryList Albums
        {
            get { return this._albums; }
        }

        public IAudioCategoryList Genres
        {
            get { return this._genres; }
        }

        #endregion

        #region IPlaylistManager 成员

        public IPlaylists Playlists
        {
            get { return this._playlists; }
        }

        #endregion
    }
}
