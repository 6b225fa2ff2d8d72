using System;
using System.Text;
using ZALRELIN;
using ZALRELIN.Device;

namespace MobileSync {
    /// <summary>
    /// Keeps the device's music index together with the audio and playlist lists; only the music
    /// list is read from and written to the index file.
    /// </summary>
    internal class MusicManager : PreparableSyncBase, ZALRELIN.Device.IMusicManager, ZALRELIN.Device.IMobilePrepareSaveSync, ZALRELIN.Device.IMobileListSync, ZALRELIN.Device.IMobileSync, 
        ZALRELIN.Device.IMobileReadSync, ZALRELIN.Device.IMobileWriteSync, ZALRELIN.Device.IPlaylistManager, ZALRELIN.Device.IMediaCategoryManager, ZALRELIN.Device.IMediaCapacitability {
        /// <summary>
        ///   The music index file.
        /// </summary>
        private const string MusicIndexFile = "Music.list";

        /// <summary>
        ///   The mobile device.
        /// </summary>
        private BackupMobileDevice mobile;

        /// <summary>
        ///   The music list.
        /// </summary>
        private AudioList musics;

        /// <summary>
        ///   The playlist list.
        /// </summary>
        private PlaylistCollection playlists;

        public MusicManager(BackupMobileDevice mobile) {
            this.mobile = mobile;

            // The audio list is given this manager so that new items can reach the device's
            // storage paths through Host.
            musics = new AudioList(this);
            playlists = new PlaylistCollection(mobile);
        }

        /// <summary>
        ///   The supported file extensions.
        /// </summary>
        private static string[] supportFileExtensions = { StringTable.GetString(16), StringTable.GetString(1166), 
            StringTable.GetString(1173), 
            StringTable.GetString(1180), StringTable.GetString(1187), 
            StringTable.GetString(1194), 
            StringTable.GetString(1201), 
            StringTable.GetString(1210) };

        /// <summary>
        ///   Loads the index list.
        /// </summary>
        /// <returns> The System.Boolean. </returns>
        protected override bool ExecuteLoad(ZALRELIN.Device.AsyncTask task, object userState) {
            // The list is emptied first so that a reload replaces entries instead of adding
            // duplicates.
            musics.ListClear();

            MusicList indexInfo = mobile.FileManagerInternal.LoadObject<MusicList>(StringTable.GetString(1145));
            // A missing or unreadable index leaves the list empty, and the load is still reported
            // as successful.
            if (indexInfo != null) {
                foreach (Music musicIndexInfo in indexInfo.Musics) {
                    AudioItem music = new AudioItem(this, musicIndexInfo);
                    musics.ListAdd(music);
                    // Each loaded item has its changes accepted, so freshly loaded entries do not
                    // look like pending additions.
                    music.AcceptChanges();
                }
            }
            // This load always reports success, even when no index was found.
            return true;
        }

        /// <summary>
        ///   The write index list.
        /// </summary>
        /// <returns> The System.Boolean. </returns>
        protected override bool ExecuteSync(ZALRELIN.Device.AsyncTask task, object userState) {
            MusicList indexInfo = new MusicList();
            // Changes are accepted before the records are collected, then again after a successful
            // write.
            musics.AcceptChanges();
            indexInfo.Musics = musics.GetRecords<Music>();
            bool success = mobile.FileManagerInternal.SaveObject(StringTable.GetString(1145), indexInfo);
            if (success) {
                // After a failed write the second acceptance is skipped, so the returned false is
                // the only sign of the failure.
                musics.AcceptChanges();
            }
            return success;
        }

        #region Properties


        /// <summary>
        ///   Gets the mobile object.
        /// </summary>
        /// <value> The mobile object. </value>
        public BackupMobileDevice Host {
            get {
                return mobile;
            }
        }

        /// <summary>
        ///   Gets the music list.
        /// </summary>
        /// <value> The music list. </value>
        public ZALRELIN.Device.IAudioList Musics {
            get {
                return musics;
            }
        }

        /// <summary>
        ///   Gets the playlist list.
        /// </summary>
        /// <value> The playlist list. </value>
        public ZALRELIN.Device.IPlaylists Playlists {
            get {
                return playlists;
            }
        }

        /// <summary>
        ///   Gets the artist list.
        /// </summary>
        /// <value> The artist list. </value>
        public ZALRELIN.Device.IAudioCategoryList Artists {
            // Artist, album and genre lists always return null in this manager.
            get {
                return null;
            }
        }

        /// <summary>
        ///   Gets the album list.
        /// </summary>
        /// <value> The album list. </value>
        public ZALRELIN.Device.IAudioCategoryList Albums {
            get {
                return null;
            }
        }

        /// <summary>
        ///   Gets the genre list.
        /// </summary>
        /// <value> The genre list. </value>
        public ZALRELIN.Device.IAudioCategoryList Genres {
            get {
                return null;
            }
        }
        #endregion

        #region IMediaList Members


        /// <summary>
        ///   Gets the support file extensions.
        /// </summary>
        /// <value> The support file extensions. </value>
        public string[] SupportFileExtensions {
            get {
                return supportFileExtensions;
            }
        }
        #endregion

        /// <summary>
        ///   Gets the params for encoding.
        /// </summary>
        /// <value> The params for encoding. </value>
        public ZALRELIN.Device.IEncodeParams EncodeParams {
            get {
                // The encoding parameters are rebuilt from the device's screen size every time
                // this property is read.
                return ZALRELIN.Conversion.EPEncodeParams.Build(mobile.DeviceInfo.ScreenSize, MediaType.Video, App.Embedded.PlatformKind.MainPlatforms);
            }
        }



        /// <summary>
        ///   Gets the capacitabilities.
        /// </summary>
        /// <value> The capacitabilities. </value>
        public MediaCapacitability Capacitabilities {
            get {
                return MediaCapacitability.BusinessCard | MediaCapacitability.Album | MediaCapacitability.Artwork ;
            }
        }
    }
}
