using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace App.Media
{
    /// <summary>
    /// The media library of an iPod whose library is a set of SQLite databases beside the
    /// engine's iTunesCDB. CheckAccess copies the library's files from the mounted drive into the
    /// cache and opens them; every change runs between Start and Stop, and the outermost Stop
    /// writes the changed files back to the drive.
    /// </summary>
    internal partial class MediaLibrary
    {
        #region Device layout

        /// <summary>The library's folder on the drive: its databases and playlist files.</summary>
        private static readonly string LibraryFolder = Path.Combine("iPod_Control", "iTunes", "iTunes Library.itlp");
        private const string LibraryDatabase = "Library.itdb";
        private const string LocationsDatabase = "Locations.itdb";
        private const string DynamicDatabase = "Dynamic.itdb";
        /// <summary>The engine's library file (IPodSyncSession's layout).</summary>
        private static readonly string ManifestFile = Path.Combine("iPod_Control", "iTunes", "iTunesCDB");
        private static readonly string ArtworkFolder = Path.Combine("iPod_Control", "Artwork");

        #endregion

        #region Fields

        private readonly IosDeviceBackup cryptoKeys;
        private readonly IFileAccess fileSystem;
        private readonly ArtistSyncWorker context;
        /// <summary>The engine's library object; null while the engine can't open the iTunesCDB.</summary>
        private IDeviceStorage database;
        /// <summary>The engine's artwork database; null until LoadManifest loads it.</summary>
        private INativeDevice progressReporter;
        /// <summary>True once the artwork database is loaded.</summary>
        private bool isCancelled;
        /// <summary>Set by direct changes: the databases are written back and the manifest re-exported.</summary>
        private bool isClosed;
        private bool allowIncremental;
        private int pendingBatchCount;
        private byte[] buffer;

        /// <summary>The drive's root.</summary>
        private readonly string destinationFolder;
        /// <summary>The library's folder, relative to the drive's root.</summary>
        private readonly string entriesFolder;
        /// <summary>The cached copy of the library's folder.</summary>
        private readonly string baseFolder;
        /// <summary>The cached copy of the artwork folder.</summary>
        private readonly string backupDirectory;
        /// <summary>The artwork folder on the drive.</summary>
        private readonly string targetDirectory;
        /// <summary>The cached copy of the engine's library file, and its place on the drive.</summary>
        private readonly string manifestPath;
        private readonly string manifestName;

        /// <summary>The artwork files' names, as the artwork engine is given them.</summary>
        private readonly List<string> cachedPaths = new List<string>();
        /// <summary>Track ids in use, so new ids don't repeat them.</summary>
        private readonly List<long> trackIds = new List<long>();
        /// <summary>Track file names in use on the drive.</summary>
        private readonly List<string> knownLocations = new List<string>();
        /// <summary>Playlist ids in use.</summary>
        private readonly List<long> playlistIds = new List<long>();
        private Converter<DeviceItem, long> idConverter;

        #endregion

        public MediaLibrary(IosDeviceBackup device, string drive)
        {
            cryptoKeys = device;
            fileSystem = device.FileSession;
            destinationFolder = drive;
            entriesFolder = LibraryFolder;
            string cacheFolder = PathUtils.Combine(CachePaths.cacheDirectory, device.CacheKey, StringTable.ReadString(2423));
            baseFolder = Path.Combine(cacheFolder, Path.GetFileName(LibraryFolder));
            backupDirectory = Path.Combine(cacheFolder, Path.GetFileName(ArtworkFolder));
            targetDirectory = Path.Combine(drive, ArtworkFolder);
            manifestPath = Path.Combine(cacheFolder, Path.GetFileName(ManifestFile));
            manifestName = Path.Combine(drive, ManifestFile);
            context = new ArtistSyncWorker(fileSystem, baseFolder, drive, LibraryFolder + Path.DirectorySeparatorChar, DetectFormatCode(device));
        }

        #region IStatusControl

        /// <summary>
        /// Copies the library's files from the drive into the cache and opens them. While a batch
        /// waits for its Stop the opened library is kept and nothing is copied.
        /// </summary>
        public bool CheckAccess(ISyncCallback report)
        {
            try
            {
                if (!MediaLibraryUtils.TryRemoveRandom(report, 30, 50))
                {
                    report.Result = SyncResult.Failure;
                    report.NotifyComplete();
                    return false;
                }
                if (!IsActive)
                {
                    context.CloseDatabases();
                    Download(Path.Combine(destinationFolder, entriesFolder), baseFolder);
                    Download(targetDirectory, backupDirectory);
                    cachedPaths.Clear();
                    foreach (string file in Directory.GetFiles(backupDirectory))
                        cachedPaths.Add(Path.GetFileName(file));
                    if (File.Exists(manifestName))
                        File.Copy(manifestName, manifestPath, true);
                    context.OpenDatabases();
                    trackIds.Clear();
                    knownLocations.Clear();
                    playlistIds.Clear();
                    OpenManifest();
                    isCancelled = false;
                }
            }
            catch (Exception ex)
            {
                Loger.Write(ex);
                report.Result = SyncResult.Failure;
                report.ErrorCode = 1;
                report.ErrorText = ex.Message;
                report.NotifyComplete();
                return false;
            }
            report.Result = SyncResult.Success;
            report.NotifyComplete();
            return true;
        }

        /// <summary>
        /// Opens one level of a batch; the outermost Stop writes the batch back.
        /// </summary>
        public void Start()
        {
            pendingBatchCount++;
        }

        /// <summary>True while changes of the current batch wait for the outermost Stop.</summary>
        public bool IsActive
        {
            get
            {
                return context.Playlists.Count > 0 || context.Artists.Count > 0 || context.ItemIds.Count > 0 || context.Changes.Count > 0;
            }
        }

        public MobileSyncMethods SyncMethods
        {
            get { return MobileSyncMethods.Explicit | MobileSyncMethods.Implicit; }
        }

        public MobileSyncSupports SupportedSyncModes
        {
            get { return MobileSyncSupports.Upload | MobileSyncSupports.Download; }
        }

        #endregion

        #region Files

        /// <summary>Copies a folder's files from the drive into the cache.</summary>
        private static void Download(string deviceFolder, string localFolder)
        {
            Directory.CreateDirectory(localFolder);
            if (!Directory.Exists(deviceFolder))
                return;
            foreach (string file in Directory.GetFiles(deviceFolder))
                File.Copy(file, Path.Combine(localFolder, Path.GetFileName(file)), true);
        }

        /// <summary>
        /// Opens the engine's library from its cached copy; without the engine the library is
        /// edited through its databases alone.
        /// </summary>
        private void OpenManifest()
        {
            database = null;
            if (!File.Exists(manifestPath))
                return;
            try
            {
                byte[] data = File.ReadAllBytes(manifestPath);
                IDeviceStorage library = DeviceSyncHelper.CreateLibraryObject();
                if (library.WriteData(data, data.Length, CipherKeyType.Standard, DetectFormatCode(cryptoKeys)) == 0)
                    database = library;
            }
            catch (Exception ex)
            {
                Loger.Write(ex);
            }
        }

        /// <summary>
        /// Loads the cached artwork database into the artwork engine; isCancelled tells whether it
        /// is loaded.
        /// </summary>
        private void LoadManifest(ref INativeDevice artwork)
        {
            string artworkDatabase = Path.Combine(backupDirectory, StringTable.ReadString(12349));
            if (!File.Exists(artworkDatabase))
                return;
            try
            {
                byte[] data = File.ReadAllBytes(artworkDatabase);
                artwork = (INativeDevice)ServiceProvider.CreateInstance(typeof(INativeDevice));
                if (artwork.ReadBuffer(data, data.Length) == 0)
                {
                    progressReporter = artwork;
                    isCancelled = true;
                }
            }
            catch (Exception ex)
            {
                Loger.Write(ex);
            }
        }

        /// <summary>Writes the cached databases back to the drive.</summary>
        private void RestoreFiles()
        {
            foreach (string name in new string[] { LibraryDatabase, LocationsDatabase, DynamicDatabase })
                Upload(Path.Combine(baseFolder, name), Path.Combine(destinationFolder, Path.Combine(entriesFolder, name)));
        }

        /// <summary>
        /// Writes the library's signed file back to the drive. Its signature is the engine's work,
        /// so only a copy that the engine wrote into the cache is written.
        /// </summary>
        private void SaveEncryptedFile(string name)
        {
            Upload(Path.Combine(baseFolder, name), Path.Combine(destinationFolder, Path.Combine(entriesFolder, name)));
        }

        private void Upload(string localFile, string deviceFile)
        {
            if (!File.Exists(localFile))
                return;
            using (Stream source = new FileStream(localFile, FileMode.Open, FileAccess.Read))
            {
                if (!DeviceFileManager.CopyStreamToDevice(fileSystem, deviceFile, source))
                    throw new IOException(deviceFile);
            }
        }

        private static long GetPlaylistId(DeviceItem playlist)
        {
            return playlist.Id;
        }

        #endregion

        /// <summary>
        /// Orders library records by their sort names, as the device lists them.
        /// </summary>
        private class ArtistOrderComparer : IComparer<Candidate>
        {
            public int Compare(Candidate x, Candidate y)
            {
                return string.Compare(x.SortName, y.SortName, StringComparison.CurrentCultureIgnoreCase);
            }
        }
    }
}
