// Stand-in for the native iPod media-database engine behind App.Media: the COM library that
// reads, edits and signs the player's iTunesDB/iTunesCDB (IDeviceStorage) and its artwork database
// (INativeDevice, IFileStore), with the managed faces DeviceSyncHelper and MetadataService and the
// COM factory ServiceProvider. The engine is a native host this machine lacks, so it is not rebuilt:
// no engine object can be created (CreateLibraryObject and CreateInstance fail as an unregistered
// COM class does), and every call answers as where the engine is absent: nothing is read, nothing
// is written, nothing is found.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace App.Media
{
    /// <summary>The COM factory of the engine's objects.</summary>
    internal static class ServiceProvider
    {
        /// <summary>REGDB_E_CLASSNOTREG: the engine's classes are not registered on this machine.</summary>
        internal const int ClassNotRegistered = unchecked((int)0x80040154);

        internal static object CreateInstance(Type interfaceType)
        {
            throw new COMException("The media-database engine (" + interfaceType.Name + ") is not registered on this machine.", ClassNotRegistered);
        }

        /// <summary>No engine service is present.</summary>
        internal static object GetService(Type interfaceType)
        {
            return null;
        }
    }

    /// <summary>
    /// A track record as the engine reads it from the iTunesDB.
    /// </summary>
    internal struct MediaItemInfo
    {
        public DatabaseTrack DBTrack;
        public string sName;
        public string sPath;
        public string sAlbum;
        public string sArtist;
        public string sGenre;
        public string sDescription;
        public string sComposer;
        public string sAlbumArtist;
        public string sComment;
        public string sSortName;
        public string sMediaKind;
        public string sGrouping;
        public string sSortAlbumArtist;
        public string GroupingTag;
    }

    /// <summary>The numeric fields of an iTunesDB track record.</summary>
    internal struct DatabaseTrack
    {
        public long pid;
        public uint filesize;
        public uint bitrate;
        public int BPM;
        public int Volume;
        public long LastPlayedTime;
        public long LastSkipped;
        public uint addtime;
        public uint modifytime;
        public uint ReleaseData;
        public uint MediaType;
        public int MovieFileFlag;
        public uint sampleRate;
        public uint year;
        public uint SeasonNumber;
        public uint playCount;
        public uint TotalTracks;
        public uint TrackNumber;
        public uint length;
        public uint DiscNumber;
        public uint TotalDisc;
        public uint StartRating;
        public long Purchased;
        public uint EpisodeNumber;
        public uint Skipcount;
        public uint AlbumStars;
        public int Skip_when_shuffling;
        public int Remember_playback_position;
    }

    /// <summary>
    /// The iTunesDB engine's calls. With no engine there is no library object, so each call finds
    /// nothing and changes nothing.
    /// </summary>
    internal static partial class DeviceSyncHelper
    {
        /// <summary>E_FAIL, the engine's answer to a call that did nothing.</summary>
        private const int Failed = unchecked((int)0x80004005);

        internal static IDeviceStorage CreateLibraryObject()
        {
            return (IDeviceStorage)ServiceProvider.CreateInstance(typeof(IDeviceStorage));
        }

        internal static bool TryOpenLibrary(int format, string productType, string title, string rootFolder, out IDeviceStorage library)
        {
            library = null;
            return false;
        }

        internal static List<DeviceItem> ReadItemSummaries(IDeviceStorage library) { return null; }
        internal static int GetItemTotal(IDeviceStorage library) { return 0; }
        internal static int GetCategoryCount(IDeviceStorage library, int mediaType) { return 0; }

        internal static int ReadDeviceItem(int index, IDeviceStorage library, out MediaItemInfo info)
        {
            info = new MediaItemInfo();
            return Failed;
        }

        internal static int ReadTrackInfo(long id, IDeviceStorage library, out TrackInfo info)
        {
            info = new TrackInfo();
            return Failed;
        }

        internal static int GetChildIds(long id, IDeviceStorage library, out long[] ids, out int count)
        {
            ids = new long[0];
            count = 0;
            return Failed;
        }

        internal static bool GetFirstId(IDeviceStorage library, out long id)
        {
            id = 0;
            return false;
        }

        internal static string GetFirstTitle(IDeviceStorage library) { return string.Empty; }
        internal static bool TryGetTrackInfo(IDeviceStorage library, long id) { return false; }
        internal static bool HasItemInfo(IDeviceStorage library, long id) { return false; }
        internal static bool MatchesFirstItem(IDeviceStorage library, long id) { return false; }
        internal static bool MatchesFirstItemInList(IDeviceStorage library, long id) { return false; }
        internal static bool RenameItem(IDeviceStorage library, long id, string name) { return false; }
        internal static bool RemoveItem(IDeviceStorage library, long id) { return false; }
        internal static bool ClearItemType(IDeviceStorage library, long id) { return false; }
        internal static bool AddToPlaylist(IDeviceStorage library, long playlistId, long trackId) { return false; }
        internal static bool RemoveFromPlaylist(IDeviceStorage library, long playlistId, long trackId) { return false; }
        internal static bool UpdateNodeRecord(IDeviceStorage library, IPlaylistInfo playlist) { return false; }
        internal static bool WriteItemBasics(IDeviceStorage library, MediaMetaInfo track) { return false; }
        internal static bool WriteTrackTags(IDeviceStorage library, List<DeviceItem> playlists, MediaMetaInfo track, int syncVersion) { return false; }
        internal static bool WriteTrackRecord(IDeviceStorage library, MediaMetaInfo track, AccessFlags kind, int artworkIndex, int artworkPixels, int syncVersion) { return false; }
        internal static bool CopyBlockToStream(IDeviceStorage library, Stream output) { return false; }
        internal static bool ExportLibraryBlock(IDeviceStorage library, string productType, string rootFolder, Stream output) { return false; }

        /// <summary>The library file's signature needs the engine: the file is left as it is.</summary>
        internal static bool RewriteFileHeader(string path, string hostId) { return false; }
    }

    /// <summary>
    /// The artwork engine's calls (the ArtworkDB and its image files). With no engine there is no
    /// artwork database, so nothing is found and nothing is written.
    /// </summary>
    internal static class MetadataService
    {
        internal static bool CreateArtworkDb(INativeDevice artwork, int syncVersion) { return false; }
        internal static bool SaveArtworkDb(INativeDevice artwork, Stream output) { return false; }
        internal static bool WriteArtworkDatabase(INativeDevice artwork, Stream output) { return false; }
        internal static bool ExportArtworkThumbs(byte[] artworkDatabase, string folder) { return false; }

        internal static bool GetArtworkFolders(INativeDevice artwork, out string[] folders)
        {
            folders = new string[0];
            return false;
        }

        internal static int GetNextArtworkIndex(INativeDevice artwork) { return 0; }
        internal static bool AddArtwork(string[] folders, INativeDevice artwork, Bitmap image, long trackId, int index, string folder) { return false; }
        internal static bool GenerateArtworkFromImage(string[] folders, INativeDevice artwork, Bitmap image, long trackId, int state, string folder) { return false; }
        internal static bool RemoveArtwork(string[] folders, INativeDevice artwork, long trackId, int state, string folder) { return false; }

        internal static ArtworkInfo[] GetArtworkInfos(int format, INativeDevice artwork, long trackId, int state, string folder, out int count)
        {
            count = 0;
            return null;
        }

        internal static ArtworkInfo[] GetArtworkInfoList(int format, INativeDevice artwork, long trackId, int state, string folder, out int count)
        {
            return GetArtworkInfos(format, artwork, trackId, state, folder, out count);
        }

        /// <summary>
        /// The smallest stored size that covers the wanted one, else the largest; null for none.
        /// </summary>
        internal static ArtworkInfo FindBestArtwork(int height, int width, ArtworkInfo[] artworks)
        {
            ArtworkInfo best = null;
            if (artworks == null)
                return null;
            foreach (ArtworkInfo artwork in artworks)
            {
                bool covers = artwork.Width >= width && artwork.Height >= height;
                bool bestCovers = best != null && best.Width >= width && best.Height >= height;
                long area = (long)artwork.Width * artwork.Height;
                long bestArea = best == null ? 0 : (long)best.Width * best.Height;
                if (best == null || (covers && (!bestCovers || area < bestArea)) || (!covers && !bestCovers && area > bestArea))
                    best = artwork;
            }
            return best;
        }
        internal static ArtworkInfo GetBestMatchedArtwork(int width, int height, ArtworkInfo[] artworks) { return FindBestArtwork(height, width, artworks); }

        /// <summary>Decoding a stored artwork image needs the engine.</summary>
        internal static bool SendArtwork(ArtworkInfo artwork, Stream input, Stream output, ISyncCallback report) { return false; }
        internal static bool GenerateCookieFromArtwork(ArtworkInfo artwork, Stream input, Stream output, ISyncCallback report) { return SendArtwork(artwork, input, output, report); }

        /// <summary>Writes the artwork database's bytes to a local file.</summary>
        internal static void WriteBackupFile(byte[] data, string path)
        {
            File.WriteAllBytes(path, data);
        }
    }
}
