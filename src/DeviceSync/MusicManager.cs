/*
 * Lists the music on a connected BlackBerry device and exposes it as a media database. The
 * constructor creates an AudioList and a PlaylistManager that point back to this manager, and it
 * builds the list of accepted extensions from resource strings. ExecuteLoad, run as the
 * SyncTaskBase load, clears both collections and asks the device's media store for music paths. It
 * keeps only paths whose lowercased extension is in that list. Both Save overloads throw, and the
 * artist, album and genre lists are null.
 */
using System;
using System.Collections.Generic;
using System.IO;

using App.Embedded;
using ZALRELIN.Device;

namespace DeviceSync
{
    internal class MusicManager : SyncTaskBase, IMusicManager, IMobileListSync, IMobileSync, IMobileReadSync, IMobileWriteSync, IPlaylistManager, IMediaCategoryManager, IMediaCapacitability
    {
        #region Variables
        MobileDevice _BBDevice;
        AudioList _Musics;
        PlaylistManager _Playlist;
        /// <summary>
        /// Compared with Path.GetExtension output of a lowercased path, so an entry matches only if
        /// it includes the leading dot and is lowercase.
        /// </summary>
        List<string> _SupportExts;
        #endregion

        public MusicManager(MobileDevice device)
        {
            _BBDevice = device;
            _Musics = new AudioList(this);
            _Playlist = new PlaylistManager(this);

            _SupportExts = new List<string>();
            _SupportExts.AddRange(new string[]{
                ResourceStrings.GetResourceString(14802), ResourceStrings.GetResourceString(14811), ResourceStrings.GetResourceString(14820), ResourceStrings.GetResourceString(14829), ResourceStrings.GetResourceString(14838),
                ResourceStrings.GetResourceString(14847), ResourceStrings.GetResourceString(14858),
                ResourceStrings.GetResourceString(14867), ResourceStrings.GetResourceString(14874), ResourceStrings.GetResourceString(14885), ResourceStrings.GetResourceString(14894), ResourceStrings.GetResourceString(14903),
                ResourceStrings.GetResourceString(14912), ResourceStrings.GetResourceString(14921), ResourceStrings.GetResourceString(14930), ResourceStrings.GetResourceString(14939), ResourceStrings.GetResourceString(14948),
                ResourceStrings.GetResourceString(14957), ResourceStrings.GetResourceString(14966)
            });
        }

        public MobileDevice Backup
        {
            get { return _BBDevice; }
        }

        #region IPlaylistManager 成员
        public IPlaylists Playlists
        {
            get { return _Playlist; }
        }
        #endregion

        #region IMediaDB 成员
        public IAudioList Musics
        {
            get { return _Musics; }
        }

        public IAudioCategoryList Artists { get { return null; } }

        public IAudioCategoryList Albums { get { return null; } }

        public IAudioCategoryList Genres { get { return null; } }
        #endregion

        public string[] SupportFileExtensions
        {
            // Returns a copy, so callers cannot change which extensions a load accepts.
            get { return _SupportExts.ToArray(); }
        }

        #region IMediaCapable 成员
        public IEncodeParams EncodeParams
        {
            // Rebuilt on every read from the device's current screen size, for audio on the
            // BlackBerry platform.
            get { return ZALRELIN.Conversion.EPEncodeParams.Build(_BBDevice.DeviceInfo.ScreenSize, MediaType.Audio, PlatformKind.BlackBerry); }
        }

        public MediaCapacitability Capacitabilities
        {
            get { return MediaCapacitability.All; }
        } 
        #endregion

        protected override bool ExecuteLoad(AsyncTask task, object userState)
        {
            // When the device is not connected, the load returns false and the existing lists stay
            // as they were.
            if (_BBDevice.IsConnected)
            {
                // Both lists are cleared first so that a reload replaces the items instead of
                // appending duplicates.
                _Playlist.Clear();
                _Musics.Clear();
                var items = _BBDevice.MediaStore.GetMusics(true);
                for (int i = 0; i < items.Count; i++)
                {
                    // The path is lowercased before taking the extension, so Song.MP3 is tested as
                    // .mp3.
                    if (_SupportExts.Contains(Path.GetExtension((items[i].ToLower()))))
                    {
                        // The i passed here counts every returned path, including skipped ones.
                        // For example, if the first path is filtered out, the first kept item
                        // receives 1.
                        AudioItem item = new AudioItem(items[i], i);
                        _Musics.Add(item);
                    }
                }

                return true;
            }

            return false;
        }
        /// <summary>
        /// Reports direct and proxy sync, unlike BackupDeviceInfo, which reports only Load.
        /// </summary>
        public MobileSyncMethods SupportSyncMethods { get { return MobileSyncMethods.Direct | MobileSyncMethods.Proxy; } }

        public IAsyncTask Save(SyncCompletedHandler completed, SyncItemCompletedHandler itemCompleted, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }
    }

}
