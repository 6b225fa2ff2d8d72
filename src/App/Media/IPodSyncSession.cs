/*
 * Keeps a working copy of a device's music library database in a local cache folder, edits that
 * copy in memory and writes it back to the device in batches. The constructor and CheckAccess copy
 * the device's library, store and artwork files into the cache. They parse these into m_pITunesDB,
 * m_pMediaDB and a native artwork object, and fill the m_pMediaProperty and m_pPlaylists caches.
 * Each public edit runs between Start and Stop, changes only the in-memory objects and queues its
 * callback; ImportTrack also queues the file copy. When the outermost Stop runs with anything
 * queued, it copies the queued files, saves the library to the cache, copies the cached files back
 * to the device and completes the queued callbacks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace App.Media
{
    /// <summary>
    /// One session per IosDeviceBackup. No locking is used: the Start/Stop depth and the pending
    /// queues are plain fields, so concurrent calls would share them without coordination.
    /// </summary>
    internal class IPodSyncSession : IMediaSource, IStatusControl, IDisposable
    {
        const string c_sIPOD_CONTROL_MUSIC_DIR = "/iPod_Control/Music/";
        const string c_sITUNES_DB_PATH = "iPod_Control\\iTunes\\iTunesDB";
        const string c_sITUNES_CDB_PATH = "iPod_Control\\iTunes\\iTunesCDB";
        const string c_siTunesSD = "iPod_Control\\iTunes\\iTunesSD";
        const string c_sNORMAL_ITUNES_DB = "iTunesDB";
        const string c_siPOD_CONTROL_ARTWORK_DIR = "iPod_Control\\Artwork\\";
        const string c_sARTWORK_DB = "iPod_Control\\Artwork\\ArtworkDB";
        /// <summary>
        /// Minimum number of milliseconds, measured with Environment.TickCount, between a finished
        /// CheckAccess and the next non-forced one that is allowed to reload the device files.
        /// </summary>
        const int _cMinRecoveryInterval = 500;
        #region member var
        /// <summary>
        /// Device file access taken from the backup. Device-side opens, listings and existence
        /// tests go through it, while DownloadStart copies between paths with System.IO directly.
        /// </summary>
        private IFileAccess m_pFileSession;
        /// <summary>
        /// Parsed library, null until OpenITunesDB succeeds. The edit methods skip the database
        /// change when it is null but still queue their callback.
        /// </summary>
        private IDeviceStorage m_pITunesDB;
        /// <summary>
        /// Store object produced by OpenArtworkDB; it is filled only on m_bHasFormatIOS2 devices.
        /// </summary>
        private IFileStore m_pMediaDB;
        private string m_sPlatforms;
        private string m_sCacheKey;
        /// <summary>
        /// Format argument that OpenITunesDB passes to WriteData: 1 when the first candidate
        /// library file exists on the mount point, otherwise 0.
        /// </summary>
        private int m_nITunesDBType;
        /// <summary>
        /// Environment.TickCount stamped when CheckAccess finishes or is skipped by the throttle.
        /// </summary>
        private int m_nLastReleaseTime;
        /// <summary>
        /// Cached working copy of the device library file. OpenITunesDB parses it, SaveLibrary
        /// overwrites it, and UploadDataFiles copies it back to m_sNormalITunesDBPath.
        /// </summary>
        private string m_sITunesDBHashPath;
        /// <summary>
        /// Cache copy of the store file at m_sArtworkRootStorePath, used only on m_bHasFormatIOS2
        /// devices.
        /// </summary>
        private string m_sITunesDBBackupPath;
        /// <summary>
        /// Lies under the mount point, so it is the device-side artwork database; m_sIdFile holds
        /// its cached copy.
        /// </summary>
        private string m_sArtworkDbBackupPath;
        private string m_sArtworkDbRelatedDir;
        /// <summary>
        /// Cache mirror of m_sArtworkDbRelatedDir. The constructor empties it, and artwork adds and
        /// removals work on it.
        /// </summary>
        private string m_sArtworkDbRelatedDirBackup;
        private string m_sArtworkImageFileDirBackup;
        private string m_sIdFile;
        /// <summary>
        /// Despite being used like a folder name, this is a single cache file that receives raw
        /// dumps of the library block.
        /// </summary>
        private string m_sArtworkImageFileDir;
        private string m_sNormalITunesDBPath;
        private string m_sArtworkRootStorePath;
        private string m_sRootStorePath;
        private INativeDevice m_pApplePhone;
        /// <summary>
        /// Names filled by BackupDataFiles from the device artwork folder, or folder names from
        /// GetArtworkPList. Entries may be null or empty, and every artwork call below requires
        /// more than one entry.
        /// </summary>
        private string[] m_pExistedPhotoDirectory;
        private bool m_bPhotoInfoLoaded;
        private string m_sHashFile;
        private int m_nMediaDbCount;
        private long m_nCurrentTotalMediaSize;
        /// <summary>
        /// Nesting depth of Start calls. Stop does its work only when the depth drops back to 0.
        /// </summary>
        private int m_nReferCount;
        /// <summary>
        /// Managed copy of the library's tracks, in database order after LoadMediaProperties, with
        /// imported tracks appended at the end.
        /// </summary>
        private List<TrackEntry> m_pMediaProperty;
        private List<DeviceItem> m_pPlaylists;
        /// <summary>
        /// Grows with each ExportTrackList call; no member shown here clears it.
        /// </summary>
        private ZALRELIN.Serialization.NSArray m_pPListArray;
        private bool m_bHasFormatIOS2;
        private int m_nConnectionMode;
        private int m_nSyncVersion;
        /// <summary>
        /// Index the next imported TrackEntry receives: the item total after LoadMediaProperties,
        /// then incremented once per ImportTrack.
        /// </summary>
        private int m_nCurrentMediaTrackId;
        /// <summary>
        /// False while LoadDeviceContent runs and set true at its end even after an error.
        /// CheckAccess and SendArtwork refuse to work while it is false.
        /// </summary>
        private bool m_bLoadedLib;
        private IosDeviceBackup m_pDeviceBackup;
        /// <summary>
        /// Reusable read buffer for the cached library file; it is reallocated only when the file
        /// length changes between opens.
        /// </summary>
        private byte[] m_pBytesOfITunesDb;
        /// <summary>
        /// Gates the artwork copies in UploadDataFiles and SendArtwork. CheckAccess sets it from
        /// the native read result, and UpdateTrack and Stop change it temporarily.
        /// </summary>
        private bool m_ArtworkImageSupported = true;
        /// <summary>
        /// Callbacks of edits waiting for the next outermost Stop, which completes them with the
        /// commit result.
        /// </summary>
        private List<PendingSyncResult> m_pPendingResults = new List<PendingSyncResult>();
        /// <summary>
        /// Imports waiting for the next outermost Stop, which copies their data to the device; a
        /// non-empty list alone makes IsActive true.
        /// </summary>
        private List<PendingFileSync> m_pPendingFiles = new List<PendingFileSync>();
        #endregion

        public IPodSyncSession(IosDeviceBackup pDeviceBackup)
        {
            Loger.WriteLine(StringTable.ReadString(15644), LogLevel.All);
            m_pPListArray = new ZALRELIN.Serialization.NSArray();
            m_pFileSession = pDeviceBackup.FileSession;
            this.m_pDeviceBackup = pDeviceBackup;
            m_sRootStorePath = pDeviceBackup.MountPoint;
            m_nSyncVersion = pDeviceBackup.SyncVersion;
            m_sCacheKey = pDeviceBackup.CacheKey;
            m_sPlatforms = pDeviceBackup.ProductType;
            m_bHasFormatIOS2 = false;
            m_nConnectionMode = pDeviceBackup.ConnectionMode;
            m_pExistedPhotoDirectory = null;
            // Per-device cache folder under CachePaths.cacheDirectory, keyed by the backup's
            // CacheKey. All cached copies and dumps live here.
            string sDataFolderName = ZALRELIN.Common.PathUtils.Combine(CachePaths.cacheDirectory, pDeviceBackup.CacheKey, StringTable.ReadString(2423));
            if (!System.IO.Directory.Exists(sDataFolderName))
            {
                System.IO.DirectoryInfo dirInfo = System.IO.Directory.CreateDirectory(sDataFolderName);
            }
            m_nITunesDBType = 0;
            // Uses the first library file name when it exists on the mount point. Otherwise it
            // falls back to the second name without checking that the fallback exists.
            m_sNormalITunesDBPath = System.IO.Path.Combine(pDeviceBackup.MountPoint, StringTable.ReadString(15695));
            if (!System.IO.File.Exists(m_sNormalITunesDBPath))
            {
                m_sNormalITunesDBPath = System.IO.Path.Combine(pDeviceBackup.MountPoint, StringTable.ReadString(15754));
                m_nITunesDBType = 0;
            }
            else
            {
                m_nITunesDBType = 1;
            }
            m_sArtworkRootStorePath = System.IO.Path.Combine(pDeviceBackup.MountPoint, StringTable.ReadString(15811));
            m_sITunesDBBackupPath = System.IO.Path.Combine(sDataFolderName, StringTable.ReadString(15868));
            // Removes the cached library copy from an earlier session so that LoadDeviceContent
            // starts from the device's current file. A failed delete is ignored and the old copy
            // stays.
            try
            {
                if (System.IO.File.Exists(m_sITunesDBBackupPath))
                {
                    System.IO.File.Delete(m_sITunesDBBackupPath);
                }
            }
            catch (System.Exception)
            {

            }
            m_sArtworkDbBackupPath = System.IO.Path.Combine(pDeviceBackup.MountPoint, StringTable.ReadString(15893));
            m_sArtworkDbRelatedDir = System.IO.Path.Combine(pDeviceBackup.MountPoint, StringTable.ReadString(15954));
            m_sArtworkDbRelatedDirBackup = System.IO.Path.Combine(sDataFolderName, StringTable.ReadString(15954));
            // Recreates the artwork mirror folder empty. Any failure is swallowed and the
            // constructor continues without the folder.
            try
            {
                if (System.IO.Directory.Exists(m_sArtworkDbRelatedDirBackup))
                {
                    System.IO.Directory.Delete(m_sArtworkDbRelatedDirBackup, true);
                }
                System.IO.DirectoryInfo dirInfo = System.IO.Directory.CreateDirectory(m_sArtworkDbRelatedDirBackup);
            }
            catch (System.Exception)
            {

            }
            m_sArtworkImageFileDir = System.IO.Path.Combine(sDataFolderName, StringTable.ReadString(15997));
            m_sArtworkImageFileDirBackup = System.IO.Path.Combine(sDataFolderName, StringTable.ReadString(16040));
            m_sIdFile = System.IO.Path.Combine(sDataFolderName, StringTable.ReadString(16085));
            // These two deletions are not wrapped in a try, so an IO error here ends the
            // constructor with an exception.
            if (System.IO.File.Exists(m_sIdFile))
            {
                System.IO.File.Delete(m_sIdFile);
            }

            m_sITunesDBHashPath = System.IO.Path.Combine(sDataFolderName, StringTable.ReadString(16112));
            if (System.IO.File.Exists(m_sITunesDBHashPath))
            {
                System.IO.File.Delete(m_sITunesDBHashPath);
            }

            // Sets m_bHasFormatIOS2 when the lower-cased product type contains the same marker
            // that DetectDeviceKinds tests first, so these devices also get the reduced kind set
            // there.
            string sPlatformLow = m_sPlatforms.ToLower();
            if (sPlatformLow.Contains(StringTable.ReadString(1101)))
            {
                m_bHasFormatIOS2 = true;
            }

            Loger.WriteLine(StringTable.ReadString(16137), LogLevel.All);
            // Copies the device files into the cache but leaves artwork out; CheckAccess later
            // passes true to include it.
            bool bcontentLoaded = LoadDeviceContent(false);

            Loger.WriteLine(StringTable.ReadString(16214), LogLevel.All);

            // Both lists must exist before LoadMediaProperties and LoadPlaylists run, because
            // those methods call Clear on them.
            m_pMediaProperty = new List<TrackEntry>();
            m_pMediaProperty.Clear();

            m_pPlaylists = new List<DeviceItem>();
            m_pPlaylists.Clear();

            m_sHashFile = string.Empty;
            m_pITunesDB = null;
            // Parses the library only when the file session returns true for the cached copy.
            // Otherwise m_pITunesDB stays null and both caches stay empty until a later
            // CheckAccess.
            if (m_pFileSession.DeleteDirectory(m_sITunesDBHashPath))
            {
                Loger.WriteLine(string.Format(StringTable.ReadString(16299), m_sITunesDBHashPath), LogLevel.All);
                bool success = OpenITunesDB(out m_pITunesDB);
                if (success)
                {
                    Loger.WriteLine(StringTable.ReadString(16394), LogLevel.All);
                    LoadMediaProperties();
                    Loger.WriteLine(StringTable.ReadString(16473), LogLevel.All);
                    LoadPlaylists();
                    Loger.WriteLine(StringTable.ReadString(16592), LogLevel.All);
                }
                else
                {
                    Loger.WriteLine(StringTable.ReadString(16685), LogLevel.All);
                }
            }
            else
            {
                Loger.WriteLine(string.Format(StringTable.ReadString(16742), m_sNormalITunesDBPath), LogLevel.All);
            }

            // The store is opened only for m_bHasFormatIOS2 devices; for all others m_pMediaDB
            // stays null.
            if (m_bHasFormatIOS2)
            {
                m_pMediaDB = null;
                if (m_pFileSession.DeleteDirectory(m_sArtworkRootStorePath))
                {
                    Loger.WriteLine(string.Format(StringTable.ReadString(16841), m_sArtworkRootStorePath), LogLevel.All);
                    bool bOpen = this.OpenArtworkDB(out m_pMediaDB);
                    if (bOpen)
                    {
                        Loger.WriteLine(StringTable.ReadString(16932), LogLevel.All);
                    }
                    else
                    {
                        Loger.WriteLine(StringTable.ReadString(16985), LogLevel.All);
                    }
                }
                else
                {
                    Loger.WriteLine(string.Format(StringTable.ReadString(17042), m_sArtworkRootStorePath), LogLevel.All);
                }
            }
            Loger.WriteLine(StringTable.ReadString(17157), LogLevel.All);
        }

        /// <summary>
        /// Copies the cached database files back to their device paths. Every copy is attempted, and
        /// the result is true only when all of them succeeded.
        /// </summary>
        private bool UploadDataFiles()
        {
            bool success = false;
            try
            {
                // Writes the saved library back over the device file first; the later copies add
                // their results into success with &=.
                success = DownloadStart(m_sITunesDBHashPath, m_sNormalITunesDBPath);
                if (m_bHasFormatIOS2)
                {
                    // m_sITunesDBBackupPath is the cached store copy, and here it goes back to the
                    // device store path.
                    success &= DownloadStart(m_sITunesDBBackupPath, m_sArtworkRootStorePath);
                }
                // Artwork is copied only when it is supported and the device is not
                // m_bHasFormatIOS2. UpdateTrack clears the support flag around its nested Stop, so
                // that commit skips this block.
                if (m_ArtworkImageSupported && !m_bHasFormatIOS2)
                {
                    if (m_pFileSession.PathExists(m_sArtworkDbRelatedDirBackup))
                    {
                        if (!m_pFileSession.PathExists(m_sArtworkDbRelatedDir))
                        {
                            m_pFileSession.FileExists(m_sArtworkDbRelatedDir);
                        }
                        // Copies every file in the cache mirror to the same name in the device
                        // folder. A failed copy clears success, but the loop still tries the
                        // remaining files.
                        string[] pBackupFiles = m_pFileSession.ListFiles(m_sArtworkDbRelatedDirBackup);
                        foreach (string sBackupFile in pBackupFiles)
                        {
                            FileInfo fileInfo = new FileInfo(sBackupFile);
                            string sDestFile = System.IO.Path.Combine(m_sArtworkDbRelatedDir, fileInfo.Name);
                            success &= DownloadStart(sBackupFile, sDestFile);
                        }
                    }
                    // Finally copies the cached artwork database back to its device path.
                    success &= DownloadStart(m_sIdFile, m_sArtworkDbBackupPath);
                }
            }
            catch (System.Exception)
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Refreshes m_pExistedPhotoDirectory from the native artwork object and returns false only
        /// when that object is missing. The result of GetArtworkFolders is not checked.
        /// </summary>
        private bool GetArtworkPList()
        {
            if (m_pApplePhone == null)
            {
                return false;
            }
            string[] pFolders;
            bool bRead = MetadataService.GetArtworkFolders(m_pApplePhone, out pFolders);
            int i = 0;
            // With fewer than two known entries, the list is replaced by the folders the service
            // reports.
            if (m_pExistedPhotoDirectory == null || m_pExistedPhotoDirectory.Length < 2)
            {
                m_pExistedPhotoDirectory = new string[pFolders.Length];
                foreach (string sFolder in pFolders)
                {
                    m_pExistedPhotoDirectory[i] = sFolder;
                    i++;
                }
                return true;
            }
            // Otherwise keeps the array length and blanks each entry that no reported folder
            // prefixes, so the positions of the other entries do not move. Example: known
            // {"F01","F02"} with reported {"F01"} becomes {"F01",""}.
            i = 0;
            foreach (string sExisted in m_pExistedPhotoDirectory)
            {
                bool bFound = IsPathInList(sExisted, pFolders);
                if (!bFound)
                {
                    m_pExistedPhotoDirectory[i] = string.Empty;
                }
                i++;
            }
            return true;
        }

        /// <summary>
        /// Prefix match of sPath against the list, using string.StartsWith with its default
        /// culture-sensitive comparison. Empty or null sPath, an empty list or only empty prefixes
        /// give false.
        /// </summary>
        private bool IsPathInList(string sPath, string[] pPrefixes)
        {
            if (string.IsNullOrEmpty(sPath))
            {
                return false;
            }
            if (pPrefixes.Length <= 0)
            {
                return false;
            }
            bool bFound = false;
            foreach (string sPrefix in pPrefixes)
            {
                // Empty prefixes are skipped, because every string starts with the empty string
                // and would otherwise always match.
                if (string.IsNullOrEmpty(sPrefix))
                {
                    continue;
                }
                if (sPath.StartsWith(sPrefix))
                {
                    bFound = true;
                    break;
                }
            }
            return bFound;
        }

        /// <summary>
        /// Copies the device artwork database into m_sIdFile. When that succeeds, mirrors the
        /// qualifying files of the device artwork folder into the cache folder and records their
        /// names.
        /// </summary>
        private bool BackupDataFiles()
        {
            bool success = true;
            bool bDbCopied = true;
            // DownloadStart returns true when the source file is absent, so a missing device
            // database still lets the folder step run.
            bDbCopied = DownloadStart(m_sArtworkDbBackupPath, m_sIdFile);
            if (bDbCopied)
            {
                if (m_pFileSession.PathExists(m_sArtworkDbRelatedDir))
                {
                    if (!m_pFileSession.PathExists(m_sArtworkDbRelatedDirBackup))
                    {
                        System.IO.DirectoryInfo pDirInfo = System.IO.Directory.CreateDirectory(m_sArtworkDbRelatedDirBackup);
                    }
                    string[] pDbHashFiles = m_pFileSession.ListFiles(m_sArtworkDbRelatedDir);
                    // Only listings with more than one file are mirrored. The name array gets one
                    // slot fewer than the listing.
                    if (pDbHashFiles.Length > 1)
                    {
                        m_pExistedPhotoDirectory = new string[pDbHashFiles.Length - 1];
                        int i = 0;
                        foreach (string sHashFile in pDbHashFiles)
                        {
                            // A file counts when its path lacks the marker string and its name is
                            // exactly 13 characters. Example: 4 files, one with the marker and one
                            // with a 12-character name, give an array of 3 with the last slot left
                            // null.
                            if (!sHashFile.Contains(StringTable.ReadString(12349)))
                            {
                                FileInfo fileInfo = new FileInfo(sHashFile);
                                if (fileInfo.Name.Length != 13)
                                {
                                    continue;
                                }
                                m_pExistedPhotoDirectory[i] = fileInfo.Name;
                                i++;
                                string sDestFile = System.IO.Path.Combine(m_sArtworkDbRelatedDirBackup, fileInfo.Name);
                                // The first failed copy stops the loop, and the result becomes
                                // false.
                                success = this.DownloadStart(sHashFile, sDestFile);
                                if (!success)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return success && bDbCopied;
        }

        /// <summary>
        /// Copies the device library, and when asked also the artwork, into the cache, and reports
        /// whether every attempted copy worked. Skipped steps keep their flag true; an exception is
        /// logged and gives false.
        /// </summary>
        private bool LoadDeviceContent(bool bLoadArtwork = false)
        {
            bool bDbCopied = true;
            bool bArtworkCopied = true;
            bool bStoreCopied = true;
            bool rel = false;
            m_bLoadedLib = false;
            try
            {
                // Each device file is copied only when the file session returns true for its path.
                // Otherwise the old cached copy, if any, stays as it is.
                if (m_pFileSession.DeleteDirectory(m_sNormalITunesDBPath))
                {
                    bDbCopied = DownloadStart(m_sNormalITunesDBPath, m_sITunesDBHashPath);
                }
                if (m_pFileSession.DeleteDirectory(m_sArtworkDbBackupPath))
                {
                    if (bLoadArtwork)
                    {
                        bArtworkCopied = BackupDataFiles();
                    }
                }
                if (m_bHasFormatIOS2 && m_pFileSession.DeleteDirectory(m_sArtworkRootStorePath))
                {
                    bStoreCopied = DownloadStart(m_sArtworkRootStorePath, m_sITunesDBBackupPath);
                }
                if (bDbCopied && bArtworkCopied && bStoreCopied)
                {
                    rel = true;
                }
            }
            catch (System.Exception ex)
            {
                Loger.WriteLine(StringTable.ReadString(12368) + ex.Message, LogLevel.Error);
            }
            // Set even after an exception, so CheckAccess can run again later.
            m_bLoadedLib = true;
            return rel;
        }

        /// <summary>
        /// Copies a local file with overwrite. It returns true when the source does not exist
        /// (nothing is copied) and false only when the copy throws, which is logged.
        /// </summary>
        private bool DownloadStart(string sSourceFile, string sDestFile)
        {
            bool success = true;
            try
            {
                if (System.IO.File.Exists(sSourceFile))
                {
                    System.IO.File.Copy(sSourceFile, sDestFile, true);
                }
            }
            catch (System.Exception ex)
            {
                Loger.WriteLine(StringTable.ReadString(12437) + ex.Message, LogLevel.Error);
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Replaces the name of the first library item with sTitle, saves the library to the cache
        /// and commits it to the device at once, outside Start/Stop. None of the results are
        /// checked or reported; if the library cannot be opened, nothing happens.
        /// </summary>
        public void WriteDatabaseFile(string sTitle)
        {
            bool success = true;
            if (m_pITunesDB == null)
            {
                success = OpenITunesDB(out m_pITunesDB);
            }
            if (success)
            {
                long nFirstId = 0L;
                bool bFound = DeviceSyncHelper.GetFirstId(m_pITunesDB, out nFirstId);
                bool bRenamed = DeviceSyncHelper.RenameItem(m_pITunesDB, nFirstId, sTitle);
                bool bSaved = SaveLibrary(m_pITunesDB);
                bool bCommitted = CommitDataFiles();
            }
        }

        /// <summary>
        /// Returns the first item's title. When the cached file cannot be parsed, it builds a
        /// library through TryOpenLibrary, passing the still-empty sTitle and DeviceRootFolder, and
        /// saves that to the cache only, without a device commit. It returns false only when both
        /// attempts fail.
        /// </summary>
        public bool ReadDatabaseFile(out string sTitle)
        {
            sTitle = string.Empty;
            bool success = true;
            if (m_pITunesDB == null)
            {
                success = OpenITunesDB(out m_pITunesDB);
            }
            if (!success)
            {
                success = DeviceSyncHelper.TryOpenLibrary(1, m_sPlatforms, sTitle, DeviceRootFolder, out m_pITunesDB);
                if (!success)
                {
                    return false;
                }
                bool bSaved = SaveLibrary(m_pITunesDB);
            }
            sTitle = DeviceSyncHelper.GetFirstTitle(m_pITunesDB);
            Loger.WriteLine(StringTable.ReadString(12498) + sTitle, LogLevel.Error);
            return true;
        }

        /// <summary>
        /// Replaces m_pPlaylists with a fresh list read from the library. It does nothing while no
        /// library is loaded, so callers keep the old list then.
        /// </summary>
        private void LoadPlaylists()
        {
            if (m_pITunesDB == null)
            {
                Loger.WriteLine(StringTable.ReadString(12555), LogLevel.All);
                return;
            }
            m_pPlaylists.Clear();
            m_pPlaylists = DeviceSyncHelper.ReadItemSummaries(m_pITunesDB);
            Loger.WriteLine(string.Format(StringTable.ReadString(12634), m_pPlaylists.Count), LogLevel.All);
        }

        /// <summary>
        /// Linear lookup by PersistentId, which serves as the track id throughout this class. It
        /// returns null when no entry matches.
        /// </summary>
        private TrackEntry GetTrackEntryById(long nTrackId)
        {
            for (int i = 0; i < m_pMediaProperty.Count; i++)
            {
                if (nTrackId == m_pMediaProperty[i].PersistentId)
                {
                    return m_pMediaProperty[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the ids of a playlist's children whose cached Format fits one of the kind's type
        /// codes; ids with no cached entry are skipped. It returns null only when the library
        /// cannot be opened, and an empty array when nothing matches.
        /// </summary>
        public long[] GetTrackIdsByKind(long nPlaylistId, AccessFlags nKind)
        {
            long[] pIds;
            int nCount = 0;
            List<long> pTrackIds = new List<long>();
            bool bLoadSuccess = true;
            if (m_pITunesDB == null)
            {
                bLoadSuccess = OpenITunesDB(out m_pITunesDB);
            }
            if (bLoadSuccess)
            {
                // The error code is ignored, and nCount alone drives the loop.
                int nError = DeviceSyncHelper.GetChildIds(nPlaylistId, m_pITunesDB, out pIds, out nCount);
                int[] pDbTypes = GetDbMediaTypes(nKind);
                for (int i = 0; i < nCount; i++)
                {
                    TrackEntry pEntry = new TrackEntry();
                    pEntry = GetTrackEntryById(pIds[i]);
                    if (pEntry == null)
                    {
                        continue;
                    }
                    foreach (int nDbType in pDbTypes)
                    {
                        // Checks that the Format bits are a subset of the code, which is looser
                        // than the exact equality used by FilterTracksByKind. Example: Format 2
                        // against codes {1,2}: 2&1=0 fails, 2&2=2 matches. A Format of 0 passes
                        // any code.
                        if ((int)pEntry.Format == ((int)pEntry.Format & nDbType))
                        {
                            pTrackIds.Add(pEntry.PersistentId);
                            break;
                        }
                    }
                }
            }
            else
            {
                return null;
            }
            return pTrackIds.ToArray();
        }

        /// <summary>
        /// Rebuilds m_pMediaProperty from the parsed library, one TrackEntry per database item in
        /// index order. Afterwards m_nCurrentMediaTrackId equals the item count, so the next import
        /// continues the numbering.
        /// </summary>
        private void LoadMediaProperties()
        {
            if (m_pITunesDB == null)
            {
                Loger.WriteLine(StringTable.ReadString(12725), LogLevel.All);
                return;
            }
            m_nCurrentMediaTrackId = 0;
            m_pMediaProperty.Clear();
            m_nMediaDbCount = DeviceSyncHelper.GetItemTotal(m_pITunesDB);
            for (int i = 0; i < m_nMediaDbCount; i++)
            {
                TrackEntry pItemInfo = new TrackEntry();
                MediaItemInfo pInfo;
                // The read result is not checked; the fields of pInfo are used as they come back.
                int nRe = DeviceSyncHelper.ReadDeviceItem(i, m_pITunesDB, out pInfo);
                pItemInfo.PersistentId = pInfo.DBTrack.pid;
                pItemInfo.FileSize2 = (long)pInfo.DBTrack.filesize;
                pItemInfo.Bitrate = (int)pInfo.DBTrack.bitrate;
                pItemInfo.BPM = pInfo.DBTrack.BPM;
                pItemInfo.Volume = pInfo.DBTrack.Volume;
                // A stored time of 0 is left unconverted, so the date keeps its default instead of
                // the epoch start. Release and purchase dates use FromAppleEpochLocal, while the
                // other dates use the NoOffset variant.
                if (pInfo.DBTrack.LastPlayedTime != 0)
                {
                    pItemInfo.LastPlayDate = TimeConverter.FromAppleEpochLocalNoOffset(pInfo.DBTrack.LastPlayedTime);
                }
                if (pInfo.DBTrack.LastSkipped != 0)
                {
                    pItemInfo.LastSkipDate = TimeConverter.FromAppleEpochLocalNoOffset(pInfo.DBTrack.LastSkipped);
                }
                if (pInfo.DBTrack.addtime != 0)
                {
                    pItemInfo.DateAdded = TimeConverter.FromAppleEpochLocalNoOffset((long)pInfo.DBTrack.addtime);
                }
                if (pInfo.DBTrack.modifytime != 0)
                {
                    pItemInfo.DateModified = TimeConverter.FromAppleEpochLocalNoOffset((long)pInfo.DBTrack.modifytime);
                }
                if (pInfo.DBTrack.ReleaseData != 0)
                {
                    pItemInfo.ReleasedDate = TimeConverter.FromAppleEpochLocal((long)pInfo.DBTrack.ReleaseData);
                }
                pItemInfo.Format = DeviceSyncHelper.ToMediaCategory((int)pInfo.DBTrack.MediaType);
                // The video/audio kind comes only from the movie flag being exactly 1, separate
                // from the category stored in Format.
                pItemInfo.MediaType = (pInfo.DBTrack.MovieFileFlag == 1 ? FileMediaKind.Video : FileMediaKind.Audio);
                pItemInfo.MediaKind = (int)pInfo.DBTrack.MediaType;
                pItemInfo.SampleRate = (int)pInfo.DBTrack.sampleRate;
                pItemInfo.Year = (int)pInfo.DBTrack.year;
                pItemInfo.Season = (int)pInfo.DBTrack.SeasonNumber;
                pItemInfo.PlayCountUser = (int)pInfo.DBTrack.playCount;
                pItemInfo.TrackCount = (int)pInfo.DBTrack.TotalTracks;
                pItemInfo.TrackNumber = (int)pInfo.DBTrack.TrackNumber;
                pItemInfo.Gain = pInfo.DBTrack.length;
                pItemInfo.DiscNumber = (int)pInfo.DBTrack.DiscNumber;
                pItemInfo.DiscCount = (int)pInfo.DBTrack.TotalDisc;
                pItemInfo.Rating = (int)pInfo.DBTrack.StartRating;
                if (pInfo.DBTrack.Purchased != 0)
                {
                    pItemInfo.PurchasedDate = TimeConverter.FromAppleEpochLocal(pInfo.DBTrack.Purchased);
                }
                pItemInfo.EpisodeNumber = (int)pInfo.DBTrack.EpisodeNumber;
                pItemInfo.SkipCountUser = (int)pInfo.DBTrack.Skipcount;
                pItemInfo.AlbumRating = (int)pInfo.DBTrack.AlbumStars;
                pItemInfo.SkipWhenShuffling = pInfo.DBTrack.Skip_when_shuffling;
                pItemInfo.RememberPlaybackPosition = pInfo.DBTrack.Remember_playback_position;
                pItemInfo.Name = pInfo.sName;
                // Replaces one separator string with the one that CreateDevicePath places between
                // folder and file name, so cached paths and new paths share one form.
                pItemInfo.FilePath = pInfo.sPath.Replace(StringTable.ReadString(12126), StringTable.ReadString(2256));
                pItemInfo.Album = pInfo.sAlbum;
                pItemInfo.Artist = pInfo.sArtist;
                pItemInfo.Genre = pInfo.sGenre;
                pItemInfo.Description = pInfo.sDescription;
                pItemInfo.Composer = pInfo.sComposer;
                pItemInfo.Artist = pInfo.sArtist;
                pItemInfo.AlbumArtist = pInfo.sAlbumArtist;
                pItemInfo.Grouping2 = pInfo.sComment;
                pItemInfo.Properties.Add(ZALRELIN.Device.IOS.MediaPropertyKind.SortName, pInfo.sSortName);
                pItemInfo.Properties.Add(ZALRELIN.Device.IOS.MediaPropertyKind.MovieExtraInfo, pInfo.sMediaKind);
                pItemInfo.Properties.Add(ZALRELIN.Device.IOS.MediaPropertyKind.Category, pInfo.sGrouping);
                pItemInfo.Properties.Add(ZALRELIN.Device.IOS.MediaPropertyKind.SortAlbumArtist, pInfo.sSortAlbumArtist);
                pItemInfo.Properties.Add(ZALRELIN.Device.IOS.MediaPropertyKind.ContentRating, pInfo.GroupingTag);
                // The running size total is not reset in this method, so it keeps adding across
                // calls.
                m_nCurrentTotalMediaSize += pItemInfo.FileSize2;
                pItemInfo.Index = i;
                m_nCurrentMediaTrackId = i + 1;
                m_pMediaProperty.Add(pItemInfo);
            }
            Loger.WriteLine(StringTable.ReadString(12814) + m_pMediaProperty.Count.ToString(), LogLevel.All);
        }

        /// <summary>
        /// Re-parses the cached library into m_pITunesDB and dumps its block into the
        /// m_sArtworkImageFileDir file. Reopening replaces the in-memory library with the file's
        /// contents, and any failure leaves m_pITunesDB null.
        /// </summary>
        private void SaveITunesDbBackupFile()
        {
            try
            {
                if (m_pFileSession.DeleteDirectory(m_sITunesDBHashPath))
                {
                    bool bOpenSuccessfully = this.OpenITunesDB(out m_pITunesDB);
                    if (bOpenSuccessfully)
                    {
                        using (FileStream fsBackup = new FileStream(m_sArtworkImageFileDir, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                        {
                            DeviceSyncHelper.CopyBlockToStream(m_pITunesDB, fsBackup);
                        }
                    }
                    else
                    {
                        m_pITunesDB = null;
                    }
                }
                else
                {
                    m_pITunesDB = null;
                }
            }
            catch (System.Exception ex)
            {
                Loger.WriteLine(StringTable.ReadString(12903) + ex.Message, LogLevel.Error);
            }
        }

        /// <summary>
        /// Reads the whole dump file as UTF-8 text. A missing file or any read error leaves
        /// sContentText empty.
        /// </summary>
        private void ReadHashFile(out string sContentText)
        {
            sContentText = string.Empty;
            try
            {
                byte[] buffer;
                long nFileLen = 0;
                if (System.IO.File.Exists(m_sArtworkImageFileDir))
                {
                    System.IO.FileInfo finfo = new System.IO.FileInfo(m_sArtworkImageFileDir);
                    nFileLen = finfo.Length;
                    buffer = new byte[nFileLen];
                    System.IO.FileStream fsRead = new System.IO.FileStream(m_sArtworkImageFileDir, System.IO.FileMode.Open);
                    fsRead.Read(buffer, 0, (int)nFileLen);
                    fsRead.Close();
                    sContentText = System.Text.Encoding.UTF8.GetString(buffer);
                }
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// The dump has to be written before it is read, which is why the two calls come in this
        /// order.
        /// </summary>
        private void OpenHashFile(out string sContentText)
        {
            sContentText = string.Empty;
            SaveITunesDbBackupFile();
            ReadHashFile(out sContentText);
        }

        /// <summary>
        /// For m_bHasFormatIOS2 devices, resolves a store and loads the cached store file into it,
        /// where a non-zero Write result means failure. Other devices get true with a null store,
        /// so CheckAccess treats them as opened.
        /// </summary>
        private bool OpenArtworkDB(out IFileStore pMediaDB)
        {
            bool rel = true;
            pMediaDB = null;
            try
            {
                if (m_bHasFormatIOS2)
                {
                    pMediaDB = StoreHelper.ResolveStore();
                    using (Stream stream = m_pFileSession.OpenStream(m_sITunesDBBackupPath, FileOpenMode.RdOnly))
                    {
                        Loger.WriteLine(StringTable.ReadString(12978), LogLevel.Error);
                        long nFileLen = stream.Length;
                        byte[] buffer = new byte[nFileLen];
                        stream.Read(buffer, 0, buffer.Length);
                        Loger.WriteLine(StringTable.ReadString(13035) + nFileLen.ToString(), LogLevel.Error);
                        int nerror = pMediaDB.Write(buffer, nFileLen);
                        Loger.WriteLine(StringTable.ReadString(13122), LogLevel.Debug);
                        if (0 != nerror)
                        {
                            rel = false;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Loger.WriteLine(StringTable.ReadString(13155) + ex.Message, LogLevel.Error);
                rel = false;
            }
            return rel;
        }

        /// <summary>
        /// Parses the cached library file into a new library object, passing m_nITunesDBType as the
        /// format, and treats a WriteData result of 0 as success. The out value is already the new
        /// object when a later step fails.
        /// </summary>
        private bool OpenITunesDB(out IDeviceStorage pITunesDB)
        {
            pITunesDB = null;
            try
            {
                // Refuses to parse when the file session returns false for the cached path;
                // nothing is created then.
                if (!m_pFileSession.DeleteDirectory(m_sITunesDBHashPath))
                {
                    Loger.WriteLine(StringTable.ReadString(13196), LogLevel.Error);
                    return false;
                }
                pITunesDB = DeviceSyncHelper.CreateLibraryObject();
                using (Stream stream = m_pFileSession.OpenStream(m_sITunesDBHashPath, FileOpenMode.RdOnly))
                {
                    Loger.WriteLine(StringTable.ReadString(13291), LogLevel.Error);
                    long nFileLen = stream.Length;
                    // Reuses the previous buffer when the file length is unchanged. The single
                    // Read fills it from the start of the stream.
                    if (m_pBytesOfITunesDb == null || m_pBytesOfITunesDb.Length != nFileLen)
                    {
                        m_pBytesOfITunesDb = new byte[nFileLen];
                    }
                    stream.Read(m_pBytesOfITunesDb, 0, m_pBytesOfITunesDb.Length);
                    Loger.WriteLine(StringTable.ReadString(13366), LogLevel.Error);
                    return pITunesDB.WriteData(m_pBytesOfITunesDb, m_pBytesOfITunesDb.Length, CipherKeyType.Standard, m_nITunesDBType) == 0;
                }
            }
            catch (System.Exception ex)
            {
                Loger.WriteLine(StringTable.ReadString(13419) + ex.Message, LogLevel.Error);
                return false;
            }
        }

        /// <summary>
        /// Queues a callback for the next outermost Stop, which completes it with the commit
        /// result. It always returns true, so edit methods can return it directly.
        /// </summary>
        private bool AddPendingResult(ISyncCallback report)
        {
            m_pPendingResults.Add(new PendingSyncResult(report));
            return true;
        }

        /// <summary>
        /// Queues an import for the outermost Stop, which copies the source stream to sDevicePath
        /// and disposes pArtwork. It always returns true.
        /// </summary>
        private bool AddPendingFile(long nTrackId, string sName, string sDevicePath, IStreamSource pStreamSource, System.Drawing.Bitmap pArtwork, ISyncCallback report)
        {
            m_pPendingFiles.Add(new PendingFileSync(nTrackId, sName, sDevicePath, pStreamSource, pArtwork, report));
            return true;
        }

        /// <summary>
        /// Sums the library's per-category counts over every code the kind maps to. It passes
        /// m_pITunesDB as it stands, and an empty kind gives 0.
        /// </summary>
        public int CountTracksByKind(AccessFlags nKind)
        {
            int nCount = 0;
            foreach (int nDbType in GetDbMediaTypes(nKind))
            {
                nCount += DeviceSyncHelper.GetCategoryCount(m_pITunesDB, nDbType);
            }
            return nCount;
        }

        /// <summary>
        /// Same sum as CountTracksByKind, but returns false with 0 when no library is loaded.
        /// </summary>
        public bool TryGetTrackCount(out int nCount, AccessFlags nKind)
        {
            nCount = 0;
            if (m_pITunesDB == null)
            {
                return false;
            }
            foreach (int nDbType in GetDbMediaTypes(nKind))
            {
                nCount = nCount + DeviceSyncHelper.GetCategoryCount(m_pITunesDB, nDbType);
            }
            return true;
        }

        /// <summary>
        /// Sums FileSize2 from the cache for entries whose Format equals one of the kind's codes
        /// exactly. The library must be loaded, although only the cache is read. Example: codes
        /// {6,4} with cached sizes 10 (Format 6), 20 (Format 4) and 30 (Format 2) give 30.
        /// </summary>
        public bool TryGetTotalSizeByKind(out long nTotalSize, AccessFlags nKind)
        {
            nTotalSize = 0L;
            if (m_pITunesDB == null)
            {
                return false;
            }
            int nCount = m_pMediaProperty.Count;
            int[] pDbTypes = GetDbMediaTypes(nKind);
            for (int i = 0; i < nCount; i++)
            {
                foreach (int nDbType in pDbTypes)
                {
                    if ((int)m_pMediaProperty[i].Format == nDbType)
                    {
                        nTotalSize = nTotalSize + m_pMediaProperty[i].FileSize2;
                        break;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Completes the callback immediately instead of queuing it, since only the cache is read.
        /// </summary>
        public bool TryGetSizeAndReport(out long nTotalSize, AccessFlags nKind, ISyncCallback report)
        {
            bool success = TryGetTotalSizeByKind(out nTotalSize, nKind);
            if (!success)
            {
                report.ErrorText = StringTable.ReadString(13438);
                report.Result = SyncResult.Failure;
            }
            else
            {
                report.Result = SyncResult.Success;
            }
            report.NotifyComplete();
            return success;
        }

        /// <summary>
        /// Appends one dictionary per matching track to m_pPListArray, holding a fixed key/value
        /// pair and the track's PersistentId. The casts rely on NSArray and NSDictionary deriving
        /// from ArrayList and Dictionary.
        /// </summary>
        public bool ExportTrackList(AccessFlags nKind)
        {
            MediaMetaInfo[] pTracks = GetTracksByKind(nKind);
            if (pTracks == null)
            {
                return false;
            }
            foreach (MediaMetaInfo pTrack in pTracks)
            {
                ZALRELIN.Serialization.NSDictionary pDict = new ZALRELIN.Serialization.NSDictionary();
                pDict.Add(StringTable.ReadString(13465), StringTable.ReadString(13484));
                ((Dictionary<string, object>)pDict).Add(StringTable.ReadString(13509), pTrack.PersistentId);
                ((System.Collections.ArrayList)m_pPListArray).Add(pDict);
            }
            return true;
        }

        /// <summary>
        /// Runs the export inside Start/Stop and queues the callback, so the closing Stop saves and
        /// commits the library and completes the callback with that result.
        /// </summary>
        public bool ResetTracks(AccessFlags nKind, ISyncCallback report)
        {
            try
            {
                Start();
                bool bExported = ExportTrackList(nKind);
                bool bQueued = AddPendingResult(report);
                return true;
            }
            catch (System.Exception ex)
            {
                Loger.WriteLine(StringTable.ReadString(13516) + ex.Message, LogLevel.Error);
                return false;
            }
            finally
            {
                Stop();
            }
        }

        /// <summary>
        /// Selects cached entries whose Format equals one of the kind's codes, in cache order; an
        /// entry is added at most once. The result is an empty array, not null, when nothing
        /// matches.
        /// </summary>
        private MediaMetaInfo[] FilterTracksByKind(AccessFlags nKind)
        {
            List<MediaMetaInfo> mediaList = new List<MediaMetaInfo>();
            int nCount = m_pMediaProperty.Count;
            int[] pDbTypes = GetDbMediaTypes(nKind);
            for (int i = 0; i < nCount; i++)
            {
                foreach (int nDbType in pDbTypes)
                {
                    if ((int)m_pMediaProperty[i].Format == nDbType)
                    {
                        mediaList.Add(m_pMediaProperty[i]);
                        break;
                    }
                }
            }
            return mediaList.ToArray();
        }

        public MediaMetaInfo[] GetTracksByKind(AccessFlags nKind)
        {
            Loger.WriteLine(StringTable.ReadString(13567), LogLevel.Error);
            return FilterTracksByKind(nKind);
        }

        /// <summary>
        /// Same linear search as GetTrackEntryById, typed as MediaMetaInfo; the first match wins.
        /// </summary>
        public MediaMetaInfo FindTrackEntry(long nTrackId)
        {
            foreach (MediaMetaInfo pEntry in m_pMediaProperty)
            {
                if (pEntry.PersistentId == nTrackId)
                {
                    return pEntry;
                }
            }
            return null;
        }

        /// <summary>
        /// Writes the basic fields into the library and mirrors only the new Name into the cache.
        /// The artwork flag is cleared for the whole call. Because finally runs Stop before
        /// restoring the flag, the commit inside that Stop skips the artwork copies in
        /// UploadDataFiles.
        /// </summary>
        public bool UpdateTrack(MediaMetaInfo pTrack, ISyncCallback report)
        {
            try
            {
                Start();
                if (m_pITunesDB != null)
                {
                    m_ArtworkImageSupported = false;
                    bool bWritten = DeviceSyncHelper.WriteItemBasics(m_pITunesDB, pTrack);
                    if (bWritten)
                    {
                        int nIndex = m_pMediaProperty.FindIndex(t => t.PersistentId == pTrack.PersistentId);
                        if (nIndex >= 0)
                        {
                            m_pMediaProperty[nIndex].Name = pTrack.Name;
                        }
                    }
                }
                return AddPendingResult(report);
            }
            catch (System.Exception ex)
            {
                Loger.WriteLine(StringTable.ReadString(13602) + ex.Message, LogLevel.Error);
                return false;
            }
            finally
            {
                Stop();
                m_ArtworkImageSupported = true;
            }
        }

        /// <summary>
        /// Deletes a track in a fixed order: clear it in the library, update the store on
        /// m_bHasFormatIOS2 devices, drop its artwork, delete the device file, remove it from the
        /// cache and unlink it from every playlist. An unknown id changes nothing but is still
        /// queued and reported with the commit result.
        /// </summary>
        public bool RemoveTrack(long nTrackId, ISyncCallback report)
        {
            Loger.WriteLine(StringTable.ReadString(13661), LogLevel.Error);
            try
            {
                Start();
                // The entry is looked up before anything is removed, because its FilePath and
                // PersistentId are needed for the file and artwork deletions.
                MediaMetaInfo pTrack = FindTrackEntry(nTrackId);
                if (m_pITunesDB != null)
                {
                    if (pTrack != null)
                    {
                        DeviceSyncHelper.ClearItemType(m_pITunesDB, nTrackId);
                        if (m_bHasFormatIOS2)
                        {
                            StoreHelper.FileExists(m_pMediaDB, pTrack);
                        }
                        // Artwork is removed only when the device artwork database path passes the
                        // file session test and more than one artwork name is known, matching the
                        // add condition in ImportTrack.
                        if (m_pFileSession.DeleteDirectory(m_sArtworkDbBackupPath) && m_pExistedPhotoDirectory != null && m_pExistedPhotoDirectory.Length > 1)
                        {
                            MetadataService.RemoveArtwork(m_pExistedPhotoDirectory, m_pApplePhone, pTrack.PersistentId, 0, m_sArtworkDbRelatedDirBackup);
                        }
                        DeleteDeviceFile(pTrack.FilePath);
                        int nIndex = m_pMediaProperty.FindIndex(t => t.PersistentId == nTrackId);
                        if (nIndex >= 0)
                        {
                            m_pMediaProperty.RemoveAt(nIndex);
                        }
                        int nPlaylistCount;
                        // Walks every playlist index the library reports and removes the track
                        // from each playlist id it can read. A non-zero result for an index skips
                        // only that playlist.
                        if (m_pITunesDB.GetCount(out nPlaylistCount) == 0)
                        {
                            for (int i = 0; i < nPlaylistCount; i++)
                            {
                                long nPlaylistId;
                                if (m_pITunesDB.GetItemAt(i, out nPlaylistId) == 0)
                                {
                                    DeviceSyncHelper.RemoveFromPlaylist(m_pITunesDB, nPlaylistId, nTrackId);
                                }
                            }
                        }
                        DeviceSyncHelper.MatchesFirstItem(m_pITunesDB, nTrackId);
                    }
                }
                return AddPendingResult(report);
            }
            catch (System.Exception ex)
            {
                Loger.WriteLine(StringTable.ReadString(13696) + ex.Message, LogLevel.Error);
                return false;
            }
            finally
            {
                Stop();
            }
        }

        /// <summary>
        /// Copies a track's device file into caller storage in 1 MiB (1048576-byte) chunks, passing
        /// report to StreamCopier. On that path this method does not call NotifyComplete itself.
        /// The two failure texts separate a track that exists but whose file fails the path test
        /// from an unknown id.
        /// </summary>
        public bool ExportTrack(long nTrackId, IStreamStorage pStorage, ISyncCallback report)
        {
            MediaMetaInfo pTrack = FindTrackEntry(nTrackId);
            if (pTrack != null)
            {
                if (m_pFileSession.DeleteDirectory(pTrack.FilePath))
                {
                    using (Stream inStream = m_pFileSession.OpenStream(pTrack.FilePath, FileOpenMode.RdOnly))
                    {
                        using (Stream outStream = pStorage.Create(FileOptions.SequentialScan))
                        {
                            StreamCopier copier = new StreamCopier(inStream, outStream, report, (SyncCompletedHandler)null, 1048576);
                            copier.Copy();
                            return true;
                        }
                    }
                }
                report.ErrorText = StringTable.ReadString(13759);
                report.Result = SyncResult.Failure;
            }
            else
            {
                report.ErrorText = StringTable.ReadString(13806);
                report.Result = SyncResult.Failure;
            }
            report.NotifyComplete();
            return false;
        }

        /// <summary>
        /// A random long with no check against existing ids.
        /// </summary>
        public bool GetNewTrackId(out long nTrackId)
        {
            nTrackId = TimeConverter.RandomLong();
            return true;
        }

        private bool DeleteDeviceFile(string sPath)
        {
            return m_pFileSession.DeleteFile(sPath);
        }

        /// <summary>
        /// Builds a device path in a randomly tagged folder, with a random file name and the
        /// extension of sFileName. Example: "song.m4a" gives folder + separator + random letters +
        /// ".m4a". The tag argument differs between m_bHasFormatIOS2 devices and others.
        /// </summary>
        private string CreateDevicePath(string sFileName)
        {
            string sFolder = string.Empty;
            if (m_bHasFormatIOS2)
            {
                sFolder = StringTable.ReadString(13853) + TimeConverter.RandomTag(3);
            }
            else
            {
                sFolder = StringTable.ReadString(13853) + TimeConverter.RandomTag(49);
            }
            if (!m_pFileSession.PathExists(sFolder))
            {
                m_pFileSession.FileExists(sFolder);
            }
            string sName = TimeConverter.RandomLetters();
            string sPath = sFolder + StringTable.ReadString(2256) + sName + System.IO.Path.GetExtension(sFileName);
            // Draws new random letters for as long as the file session returns true for the
            // candidate path, then rebuilds the same path from the final name.
            while (m_pFileSession.DeleteDirectory(sPath))
            {
                sName = TimeConverter.RandomLetters();
                sPath = sFolder + StringTable.ReadString(2256) + sName + System.IO.Path.GetExtension(sFileName);
            }
            return sFolder + StringTable.ReadString(2256) + sName + System.IO.Path.GetExtension(sFileName);
        }

        /// <summary>
        /// Opens tags through TagLib over the given stream, using sPath only for naming and type
        /// detection. It returns null and logs when TagLib cannot parse the stream. The stream
        /// position may move, so callers restore it.
        /// </summary>
        private static TagLib.File AbstractMetafile_Create(string sPath, Stream inStream)
        {
            StreamFileAbstraction pFile = new StreamFileAbstraction(sPath, inStream);
            try
            {
                return TagLib.File.Create(pFile);
            }
            catch (System.Exception ex)
            {
                Loger.WriteLine(StringTable.ReadString(13894) + ex.Message, LogLevel.Error);
                return null;
            }
        }

        /// <summary>
        /// Returns the first embedded picture as a new Bitmap. If there is none and the file is
        /// video, it grabs a 480x240 frame through the media-info COM object at position value 3.
        /// It returns null when neither works; the caller owns the result.
        /// </summary>
        private System.Drawing.Bitmap ThumbnailToPic(TagLib.File af, string sPath, Stream inStream, FileMediaKind nMediaType)
        {
            System.Drawing.Bitmap bit = null;
            if (null != af)
            {
                if (af.Tag.Pictures.Length > 0)
                {
                    // Copying into a new Bitmap detaches the image from the MemoryStream, which
                    // GDI+ would otherwise need to stay open for the image's lifetime.
                    TagLib.IPicture tagedPic = af.Tag.Pictures[0] as TagLib.IPicture;
                    byte[] picByte = tagedPic.Data.Data;
                    if (null != picByte && 0 < picByte.Length)
                    {
                        using (System.IO.MemoryStream ms = new System.IO.MemoryStream(picByte))
                        {
                            using (System.Drawing.Image fromimg = System.Drawing.Image.FromStream(ms))
                            {
                                bit = new System.Drawing.Bitmap(fromimg);
                            }
                        }
                    }
                }
                else
                {
                    bit = null;
                }
            }
            Syromex.Multimedia.IMarshalBitmapData pBitmapData = null;
            Syromex.Multimedia.MediaInfo.IRemoteMediaInfo miFileInfo = null;
            // The stream is rewound for the COM reader and its previous position restored in
            // finally, so the caller's later length and copy work see the stream as before.
            long oldpos = inStream.Position;
            try
            {
                inStream.Position = 0;
                miFileInfo = Syromex.Multimedia.MediaInfo.RemoteMediaInfoHelper.CreateInstance();
                // A picture tag whose data is null or empty also leaves bit null, so it reaches
                // the video frame fallback.
                if (null == bit)
                {
                    if (nMediaType == FileMediaKind.Video)
                    {
                        double posistion = (double)3;
                        pBitmapData = miFileInfo.GetThumbnail(sPath,
                                                                new Syromex.COM.ComStreamSource(inStream, sPath, false),
                                                                480,
                                                                240,
                                                                Syromex.Multimedia.DEC_MODEL.DM_GPU,
                                                                ref posistion);
                        using (System.Drawing.Image fromimg = Syromex.Multimedia.MarshalBitmapData.ToBitmap(pBitmapData))
                        {
                            bit = new System.Drawing.Bitmap(fromimg);
                        }
                        Syromex.COM.COMHelper.DisposeComObject(pBitmapData);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Loger.WriteLine(string.Format(StringTable.ReadString(13933), ex.StackTrace), LogLevel.Error);
            }
            finally
            {
                inStream.Position = oldpos;
                Syromex.COM.COMHelper.DisposeComObject(miFileInfo);
            }
            return bit;
        }

        /// <summary>
        /// Builds a TrackEntry from a media source by parsing it twice, with TagLib and with the
        /// media-info COM object, and succeeds when either parse worked. The entry's Format is the
        /// caller's nKind, its size the stream length, and bitmap is an optional thumbnail owned by
        /// the caller.
        /// </summary>
        public bool CreateTrackEntry(long nTrackId, string sMediaPathOnDevice, IStreamSource pStreamSource, AccessFlags nKind, out TrackEntry pResult, out System.Drawing.Bitmap bitmap)
        {
            if (null == pStreamSource)
            {
                pResult = null;
                bitmap = null;
                return false;
            }
            using (Stream stmImageFliedata = pStreamSource.OpenRead(FileOptions.RandomAccess))
            {
                bitmap = null;
                long oldpos = stmImageFliedata.Position;
                TagLib.File af = AbstractMetafile_Create(sMediaPathOnDevice, stmImageFliedata);
                // Restores the position after TagLib so the COM probe reads the same bytes from
                // the same start.
                stmImageFliedata.Position = oldpos;
                Syromex.Multimedia.IMediaFileInfo file = null;
                Syromex.Multimedia.MediaInfo.IRemoteMediaInfo temp = null;
                try
                {
                    temp = Syromex.Multimedia.MediaInfo.RemoteMediaInfoHelper.CreateInstance();
                    Syromex.Multimedia.IMediaFileInfo tempfile = temp.GetMediaInfo(sMediaPathOnDevice,
                        new Syromex.COM.ComStreamSource(stmImageFliedata, sMediaPathOnDevice, false),
                        Syromex.Multimedia.FILE_TYPE.FILE_TYPE_UNKNOW,
                        Syromex.Multimedia.DEC_MODEL.DM_GPU);
                    if (null != tempfile)
                    {
                        // The COM result is wrapped in a managed MediaFileInfo, and the COM object
                        // is released right away, so only the wrapper is used below.
                        file = new Syromex.Multimedia.MediaFileInfo(tempfile);
                        Syromex.COM.COMHelper.DisposeComObject(tempfile);
                    }
                }
                catch (System.Exception ex)
                {
                    Loger.WriteLine(string.Format(StringTable.ReadString(13933), ex.StackTrace), LogLevel.Error);
                }
                finally
                {
                    stmImageFliedata.Position = oldpos;
                    Syromex.COM.COMHelper.DisposeComObject(temp);
                }
                // Entry building continues when at least one of the two parses produced data; if
                // both failed, the out values are null and the result is false.
                if (null != af || null != file)
                {
                    pResult = new TrackEntry();
                    pResult.PersistentId = nTrackId;
                    SetArtworkByLibraryId(pResult, sMediaPathOnDevice, af, file);
                    pResult.Format = nKind;
                    pResult.FileSize2 = stmImageFliedata.Length;
                    try
                    {
                        bitmap = ThumbnailToPic(af, sMediaPathOnDevice, stmImageFliedata, pResult.MediaType);
                    }
                    catch (System.Exception ex)
                    {
                        Loger.WriteLine(string.Format(StringTable.ReadString(13988), ex.StackTrace), LogLevel.Error);
                    }
                    if (null != af)
                    {
                        af.Dispose();
                    }
                    return true;
                }
                pResult = null;
                bitmap = null;
                return false;
            }
        }

        /// <summary>
        /// Fills Item from TagLib first, then lets the media-info result override the media type,
        /// duration, bitrate and sample rate, and adds the FourCC and frame size. Name falls back
        /// to the file name without extension, e.g. "Track01" for "C:\x\Track01.mp3".
        /// </summary>
        private void SetArtworkByLibraryId(TrackEntry Item, string sFileName, TagLib.File af, Syromex.Multimedia.IMediaFileInfo file)
        {
            if (af != null)
            {
                Item.Bitrate = af.Properties.AudioBitrate;
                Item.SampleRate = af.Properties.AudioSampleRate;
                Item.Album = af.Tag.Album;
                Item.AlbumArtist = af.Tag.FirstAlbumArtist;
                Item.Artist = af.Tag.FirstPerformer;
                Item.Grouping2 = af.Tag.Comment;
                Item.Composer = af.Tag.FirstComposer;
                Item.DateAdded = DateTime.Now;
                Item.Description = af.Properties.Description;
                Item.Gain = af.Properties.Duration.TotalMilliseconds;
                Item.Name = af.Tag.Title;
                if (Item.Name == null)
                {
                    Item.Name = string.Empty;
                }
                Item.DiscCount2 = (int)af.Tag.DiscCount;
                Item.DiscNumber2 = (int)af.Tag.Disc;
                Item.Genre = af.Tag.FirstGenre;
                Item.GroupingTag = af.Tag.Grouping;
                Item.AlbumSort = af.Tag.AlbumSort;
                Item.AlbumArtistSort = af.Tag.FirstAlbumArtistSort;
                Item.ComposerSort = af.Tag.FirstComposerSort;
                Item.TitleSort = af.Tag.TitleSort;
                Item.TrackCount = (int)af.Tag.TrackCount;
                Item.TrackNumber = (int)af.Tag.Track;
                Item.Year = (int)af.Tag.Year;
                // Media type flags accumulate, so a file TagLib reports as both audio and video
                // gets both bits.
                Item.MediaType = FileMediaKind.None;
                if ((af.Properties.MediaTypes & TagLib.MediaTypes.Video) == TagLib.MediaTypes.Video)
                {
                    Item.MediaType |= FileMediaKind.Video;
                }
                if ((af.Properties.MediaTypes & TagLib.MediaTypes.Audio) == TagLib.MediaTypes.Audio)
                {
                    Item.MediaType |= FileMediaKind.Audio;
                }
                if ((af.Properties.MediaTypes & TagLib.MediaTypes.Photo) == TagLib.MediaTypes.Photo)
                {
                    Item.MediaType |= FileMediaKind.Photo;
                }
                if ((af.Properties.MediaTypes & TagLib.MediaTypes.Text) == TagLib.MediaTypes.Text)
                {
                    Item.MediaType |= FileMediaKind.Text;
                }
                // Show name and release and purchase dates come from the Apple tag, or from the
                // Id3v2 tag when there is no Apple tag.
                MetaTag appleTag = af.GetTag(TagLib.TagTypes.Apple);
                if (appleTag == null)
                {
                    appleTag = af.GetTag(TagLib.TagTypes.Id3v2);
                }
                if (appleTag != null)
                {
                    Item.ShowName = appleTag.FeedUrl;
                    Item.ReleasedDate = appleTag.ReleaseDate;
                    Item.PurchasedDate = appleTag.PurchaseDate;
                }
            }

            if (file != null)
            {
                // When the media-info result exists, it replaces the TagLib media type entirely:
                // Audio, or Video if a video stream is present.
                Item.MediaType = FileMediaKind.Audio;
                if (file.Length > 0)
                {
                    // Length is multiplied by 1000 to give Gain the same unit as TotalMilliseconds
                    // above; e.g. a Length of 2.5 gives 2500. A Length of 0 keeps the TagLib
                    // value.
                    Item.Gain = file.Length * 1000d;
                }
                Syromex.Multimedia.IMediaAudioInfo audio = file.DefaultAudioStream;
                if (null != audio)
                {
                    Item.Bitrate = ((Syromex.Multimedia.IMediaStreamInfo)audio).Bitrate;
                    Item.SampleRate = audio.SampleRate;
                    Item.FourCC = (int)((Syromex.Multimedia.IMediaStreamInfo)audio).FourCC;
                }

                Syromex.Multimedia.IMediaVideoInfo video = file.DefaultVideoStream;
                if (null != video)
                {
                    Item.ArtworkSize2 = new System.Drawing.Size(video.Width, video.Height);
                    Item.MediaType = FileMediaKind.Video;
                }
            }

            if (string.IsNullOrEmpty(Item.Name))
            {
                Item.Name = System.IO.Path.GetFileNameWithoutExtension(sFileName);
            }
        }

        /// <summary>
        /// Prepares an import: parses the source, checks free space, allocates a device path, adds
        /// the entry to the cache and the library, adds artwork and queues the actual data copy for
        /// the closing Stop. Early failures complete the callback at once; Stop still runs from
        /// finally.
        /// </summary>
        public bool ImportTrack(long nTrackId, string sFileName, string sMediaPathOnDevice, IStreamSource pStreamSource, AccessFlags nKind, ISyncCallback report)
        {
            bool rel;
            try
            {
                Start();
                Loger.WriteLine(StringTable.ReadString(14039), LogLevel.Error);
                if (pStreamSource == null)
                {
                    report.Result = SyncResult.Failure;
                    report.NotifyComplete();
                    return false;
                }
                System.Drawing.Bitmap pBitmap;
                TrackEntry pEntry;
                if (!CreateTrackEntry(nTrackId, sMediaPathOnDevice, pStreamSource, nKind, out pEntry, out pBitmap))
                {
                    report.Result = SyncResult.Failure;
                    report.NotifyComplete();
                    return false;
                }
                // Requires more than FileSize2 plus 1 MiB free on the mount point's drive.
                // Example: 10,485,760 free and a file of 9,437,184 bytes gives 10,485,760 -
                // 1,048,576 = 9,437,184, which is not more than the size, so the import fails.
                System.IO.DriveInfo pDrive = new System.IO.DriveInfo(m_sRootStorePath);
                if (pDrive.AvailableFreeSpace - 1048576L <= pEntry.FileSize2)
                {
                    report.Result = SyncResult.Failure;
                    report.NotifyComplete();
                    return false;
                }
                // The device path comes from a random name plus the extension of
                // sMediaPathOnDevice. The entry is added to the cache before any library write, so
                // later lookups by id find it even if a library step fails.
                pEntry.FilePath = CreateDevicePath(sMediaPathOnDevice);
                pEntry.Index = m_nCurrentMediaTrackId;
                m_pMediaProperty.Add(pEntry);
                m_nCurrentMediaTrackId++;
                // Extra tag and playlist data is written only for entries whose Format is exactly
                // Create or Execute.
                if (pEntry.Format == AccessFlags.Create || pEntry.Format == AccessFlags.Execute)
                {
                    bool bTagged = DeviceSyncHelper.WriteTrackTags(m_pITunesDB, m_pPlaylists, pEntry, m_nSyncVersion);
                }
                int nArtworkIndex = 0;
                int nPixelCount = 0;
                // Artwork is added only when the cached artwork database passes the file session
                // test, a thumbnail exists and more than one artwork name is known. Otherwise
                // index and pixel count stay 0.
                if (m_pFileSession.DeleteDirectory(m_sIdFile) && pBitmap != null && m_pExistedPhotoDirectory != null && m_pExistedPhotoDirectory.Length > 1)
                {
                    // Pixel count is width times height minus one; e.g. a 300x300 thumbnail gives
                    // 89,999.
                    nPixelCount = pBitmap.Height * pBitmap.Width - 1;
                    nArtworkIndex = MetadataService.GetNextArtworkIndex(m_pApplePhone);
                    MetadataService.AddArtwork(m_pExistedPhotoDirectory, m_pApplePhone, pBitmap, pEntry.PersistentId, nArtworkIndex, m_sArtworkDbRelatedDirBackup);
                }
                pEntry.ArtworkIndex = nArtworkIndex;
                pEntry.ArtworkPixelCount = nPixelCount;
                if (m_pITunesDB != null)
                {
                    bool bWritten = DeviceSyncHelper.WriteTrackRecord(m_pITunesDB, pEntry, nKind, pEntry.ArtworkIndex, pEntry.ArtworkPixelCount, m_nSyncVersion);
                    bool bMatched = DeviceSyncHelper.MatchesFirstItemInList(m_pITunesDB, pEntry.PersistentId);
                    if (m_bHasFormatIOS2)
                    {
                        bool bStored = StoreHelper.DirectoryExists(m_pMediaDB, pEntry);
                    }
                }
                // The track id, as text, serves as the display name. The bitmap's ownership moves
                // to the queue, and Stop disposes it after the copy.
                rel = AddPendingFile(pEntry.PersistentId, pEntry.PersistentId.ToString(), pEntry.FilePath, pStreamSource, pBitmap, report);
            }
            catch (System.Exception ex)
            {
                Loger.WriteLine(string.Format(StringTable.ReadString(14074), ex.StackTrace), LogLevel.Error);
                rel = false;
            }
            finally
            {
                Stop();
            }
            return rel;
        }

        /// <summary>
        /// Track ids are used unchanged as mapped ids.
        /// </summary>
        public bool MapTrackId(long nTrackId, out long nMappedId)
        {
            nMappedId = nTrackId;
            return true;
        }

        /// <summary>
        /// Keeps playlists whose track info has zero Width and zero Depth and Bits other than 34
        /// and 11. The read result is not checked before info is used.
        /// </summary>
        private IPlaylistInfo[] FilterPlaylists()
        {
            List<DeviceItem> mediaList = new List<DeviceItem>();
            foreach (DeviceItem pItem in m_pPlaylists)
            {
                TrackInfo info;
                int nError = DeviceSyncHelper.ReadTrackInfo(pItem.Id, m_pITunesDB, out info);
                if (info.Width == 0 && info.Depth == 0)
                {
                    if (info.Bits != 34 && info.Bits != 11)
                    {
                        mediaList.Add(pItem);
                    }
                }
            }
            return mediaList.ToArray();
        }

        public IPlaylistInfo[] GetPlaylists()
        {
            Loger.WriteLine(StringTable.ReadString(14155), LogLevel.Error);
            return FilterPlaylists();
        }

        /// <summary>
        /// Searches all cached playlists, including those FilterPlaylists leaves out. The cache
        /// reflects the last LoadPlaylists, so playlists created since the last Stop are not found.
        /// </summary>
        public IPlaylistInfo FindPlaylist(long nPlaylistId)
        {
            for (int i = 0; i < m_pPlaylists.Count; i++)
            {
                if (nPlaylistId == m_pPlaylists[i].Id)
                {
                    return m_pPlaylists[i];
                }
            }
            return null;
        }

        public long[] GetPlaylistTracks(long nPlaylistId, AccessFlags nKind)
        {
            Loger.WriteLine(StringTable.ReadString(14196), LogLevel.Error);
            return GetTrackIdsByKind(nPlaylistId, nKind);
        }

        /// <summary>
        /// Creates a playlist with a random id and the current time as both dates and writes it
        /// into the library. The new object is returned even when no library is loaded;
        /// m_pPlaylists picks it up only at the next Stop.
        /// </summary>
        public bool CreatePlaylist(string sName, out IPlaylistInfo pNewPlaylist, ISyncCallback report)
        {
            try
            {
                Start();
                long nPlaylistId = TimeConverter.RandomLong();
                pNewPlaylist = new PlaylistItem(nPlaylistId, sName, string.Empty, DateTime.Now, DateTime.Now, false, false, false, null, null, ItemAction.Action0);
                IPlaylistInfo pAddedPlaylist = pNewPlaylist;
                if (m_pITunesDB != null)
                {
                    DeviceSyncHelper.UpdateNodeRecord(m_pITunesDB, pAddedPlaylist);
                }
                return AddPendingResult(report);
            }
            catch (System.Exception ex)
            {
                Loger.WriteLine(StringTable.ReadString(14247) + ex.Message, LogLevel.Error);
                pNewPlaylist = null;
                return false;
            }
            finally
            {
                Stop();
            }
        }

        /// <summary>
        /// Removes the id from the in-memory library only; the device sees the change after the
        /// closing Stop commits.
        /// </summary>
        public bool DeletePlaylist(long nPlaylistId, ISyncCallback report)
        {
            try
            {
                Start();
                if (m_pITunesDB != null)
                {
                    DeviceSyncHelper.RemoveItem(m_pITunesDB, nPlaylistId);
                }
                return AddPendingResult(report);
            }
            catch (System.Exception ex)
            {
                Loger.WriteLine(StringTable.ReadString(14310) + ex.Message, LogLevel.Error);
                return false;
            }
            finally
            {
                Stop();
            }
        }

        /// <summary>
        /// Same pattern: the rename result is ignored, and the callback gets the commit outcome
        /// from Stop.
        /// </summary>
        public bool RenamePlaylist(long nPlaylistId, string sName, ISyncCallback report)
        {
            try
            {
                Start();
                if (m_pITunesDB != null)
                {
                    bool bRenamed = DeviceSyncHelper.RenameItem(m_pITunesDB, nPlaylistId, sName);
                }
                return AddPendingResult(report);
            }
            catch (System.Exception ex)
            {
                Loger.WriteLine(StringTable.ReadString(14379) + ex.Message, LogLevel.Error);
                return false;
            }
            finally
            {
                Stop();
            }
        }

        /// <summary>
        /// Adds the track to the playlist only when HasItemInfo returns false for the playlist id.
        /// </summary>
        public bool SetPlaylistTimestamp(long nPlaylistId, long nTrackId, ISyncCallback report)
        {
            try
            {
                Start();
                if (m_pITunesDB != null)
                {
                    if (!DeviceSyncHelper.HasItemInfo(m_pITunesDB, nPlaylistId))
                    {
                        DeviceSyncHelper.AddToPlaylist(m_pITunesDB, nPlaylistId, nTrackId);
                    }
                }
                return AddPendingResult(report);
            }
            catch (System.Exception ex)
            {
                Loger.WriteLine(StringTable.ReadString(14444) + ex.Message, LogLevel.Error);
                return false;
            }
            finally
            {
                Stop();
            }
        }

        /// <summary>
        /// Passes both ids to RemoveFromPlaylist on the loaded library. As with the other playlist
        /// edits, the change reaches the device only when the outermost Stop saves and commits.
        /// </summary>
        public bool AddTrackToPlaylist(long nPlaylistId, long nTrackId, ISyncCallback report)
        {
            try
            {
                Start();
                if (m_pITunesDB != null)
                {
                    bool bRemoved = DeviceSyncHelper.RemoveFromPlaylist(m_pITunesDB, nPlaylistId, nTrackId);
                }
                return AddPendingResult(report);
            }
            catch (System.Exception ex)
            {
                Loger.WriteLine(StringTable.ReadString(14521) + ex.Message, LogLevel.Error);
                return false;
            }
            finally
            {
                Stop();
            }
        }

        /// <summary>
        /// Maps each set flag to one or two database type codes, in a fixed order. Example:
        /// Read|Execute gives {1, 6, 4}. An empty flag set gives an empty array, which makes every
        /// filter above match nothing.
        /// </summary>
        private int[] GetDbMediaTypes(AccessFlags nKind)
        {
            List<int> iMediaType = new List<int>();
            if ((nKind & AccessFlags.Read) == AccessFlags.Read)
            {
                iMediaType.Add(1);
            }
            if ((nKind & AccessFlags.Write) == AccessFlags.Write)
            {
                iMediaType.Add(2);
            }
            if ((nKind & AccessFlags.Execute) == AccessFlags.Execute)
            {
                iMediaType.Add(6);
                iMediaType.Add(4);
            }
            if ((nKind & AccessFlags.Create) == AccessFlags.Create)
            {
                iMediaType.Add(16);
                iMediaType.Add(2097154);
            }
            if ((nKind & AccessFlags.Delete) == AccessFlags.Delete)
            {
                iMediaType.Add(8);
            }
            if ((nKind & AccessFlags.Modify) == AccessFlags.Modify)
            {
                iMediaType.Add(32);
                iMediaType.Add(35);
            }
            if ((nKind & AccessFlags.Share) == AccessFlags.Share)
            {
                iMediaType.Add(64);
                iMediaType.Add(66);
            }
            return iMediaType.ToArray();
        }

        /// <summary>
        /// Picks the supported kinds from substrings of the lower-cased product type. The groups
        /// are tested in order and the first match wins; a product matching none gets Read only.
        /// </summary>
        public AccessFlags DetectDeviceKinds()
        {
            string sPlatformLow = m_sPlatforms.ToLower();
            if (sPlatformLow.Contains(StringTable.ReadString(1101))
                || sPlatformLow.Contains(StringTable.ReadString(14608))
                || sPlatformLow.Contains(StringTable.ReadString(14619)))
            {
                return AccessFlags.Read | AccessFlags.Execute | AccessFlags.Delete;
            }
            if (sPlatformLow.Contains(StringTable.ReadString(935))
                || sPlatformLow.Contains(StringTable.ReadString(946))
                || sPlatformLow.Contains(StringTable.ReadString(1064)))
            {
                return AccessFlags.Read
                    | AccessFlags.Write
                    | AccessFlags.Execute
                    | AccessFlags.Delete
                    | AccessFlags.Create
                    | AccessFlags.Modify
                    | AccessFlags.Share;
            }
            if (sPlatformLow.Contains(StringTable.ReadString(3063)) || sPlatformLow.Contains(StringTable.ReadString(1116)))
            {
                return AccessFlags.Read
                    | AccessFlags.Write
                    | AccessFlags.Execute
                    | AccessFlags.Delete
                    | AccessFlags.Modify
                    | AccessFlags.Share;
            }
            return AccessFlags.Read;
        }

        /// <summary>
        /// Runs the full refresh without bypassing the time throttle.
        /// </summary>
        public bool CheckAccess(ISyncCallback report)
        {
            return CheckAccess(false, report);
        }

        /// <summary>
        /// Reloads the device files into the cache and re-parses the library, the store and the
        /// artwork database, then completes report with the outcome. Calls that arrive too soon,
        /// during pending work or while a load runs are answered Failure but return true.
        /// </summary>
        public bool CheckAccess(bool bForceAbort, ISyncCallback report)
        {
            ProgressScaler pScaler;
            try
            {
                Loger.WriteLine(StringTable.ReadString(14630), LogLevel.Error);
                // The scaler wraps report and is used only for the open failures below.
                pScaler = new ProgressScaler(report, 5);
                if (!MediaLibraryUtils.TryRemoveRandom(report, 30, 50))
                {
                    report.Result = SyncResult.Failure;
                    report.NotifyComplete();
                    return false;
                }
                // By operator precedence, bForceAbort bypasses only the time check; pending work
                // or an unfinished load still skips the refresh. Example: last stamp 1,000 and
                // TickCount 1,300 give 300 < 500, so the call is skipped unless forced.
                if (!bForceAbort && Environment.TickCount - m_nLastReleaseTime < _cMinRecoveryInterval || IsActive || !m_bLoadedLib)
                {
                    report.Result = SyncResult.Failure;
                    report.NotifyComplete();
                    m_nLastReleaseTime = Environment.TickCount;
                    return true;
                }
                if (!MediaLibraryUtils.TryRemoveRandom(report, 60, 80))
                {
                    report.Result = SyncResult.Failure;
                    report.NotifyComplete();
                    return false;
                }
                bool bOpened = false;
                // Copies all device files, artwork included, into the cache before anything is
                // parsed; its result is not checked.
                bool bLoaded = LoadDeviceContent(true);
                if (m_pFileSession.DeleteDirectory(m_sITunesDBHashPath))
                {
                    if (m_pITunesDB != null)
                    {
                        // The previous library object is released before it is replaced, so the
                        // COM object is not held until finalization.
                        Marshal.ReleaseComObject(m_pITunesDB);
                        m_pITunesDB = null;
                    }
                    bOpened = OpenITunesDB(out m_pITunesDB);
                    if (bOpened)
                    {
                        LoadMediaProperties();
                        LoadPlaylists();
                        // With an empty library, the mirrored artwork files named in
                        // m_pExistedPhotoDirectory are deleted from the cache folder.
                        if (m_pMediaProperty.Count <= 0 && m_pExistedPhotoDirectory != null && m_pExistedPhotoDirectory.Length > 1)
                        {
                            foreach (string sFolder in m_pExistedPhotoDirectory)
                            {
                                string sPath = System.IO.Path.Combine(m_sArtworkDbRelatedDirBackup, sFolder);
                                m_pFileSession.DeleteFile(sPath);
                            }
                        }
                    }
                }
                if (!bOpened)
                {
                    Loger.WriteLine(StringTable.ReadString(14657), LogLevel.Error);
                    pScaler.Result = SyncResult.Failure;
                    pScaler.ErrorCode = 1;
                    pScaler.ErrorText = StringTable.ReadString(14724);
                    pScaler.FinishOnce();
                    return false;
                }
                // Re-parses the store when the file session returns true for its cached copy. A
                // failed parse ends the call with Failure, though the library above stays loaded.
                if (m_pFileSession.DeleteDirectory(m_sITunesDBBackupPath))
                {
                    bool bStoreOpened = OpenArtworkDB(out m_pMediaDB);
                    if (!bStoreOpened)
                    {
                        Loger.WriteLine(StringTable.ReadString(14779), LogLevel.Error);
                        pScaler.Result = SyncResult.Failure;
                        pScaler.ErrorCode = 1;
                        pScaler.ErrorText = StringTable.ReadString(14844);
                        pScaler.FinishOnce();
                        return false;
                    }
                }
                // The artwork database step runs only for sync versions outside 128 to 133
                // inclusive. Example: 130 skips it, while 127 and 134 run it.
                if (m_nSyncVersion < 128 || m_nSyncVersion > 133)
                {
                    // A missing or empty device artwork database is replaced by a fresh one from a
                    // new native object. It is saved to the device path and then copied to
                    // m_sIdFile through the file session.
                    if (!m_pFileSession.DeleteDirectory(m_sArtworkDbBackupPath) || IsFileSizeZero(m_sArtworkDbBackupPath))
                    {
                        if (m_pApplePhone != null)
                        {
                            Marshal.ReleaseComObject(m_pApplePhone);
                        }
                        m_pApplePhone = ServiceProvider.CreateInstance(typeof(INativeDevice)) as INativeDevice;
                        Loger.WriteLine(StringTable.ReadString(14917), LogLevel.Error);
                        bool bApplePhoneOpened = MetadataService.CreateArtworkDb(m_pApplePhone, m_nSyncVersion);
                        if (bApplePhoneOpened)
                        {
                            if (!System.IO.Directory.Exists(m_sArtworkDbRelatedDir))
                            {
                                System.IO.DirectoryInfo dirInfo = System.IO.Directory.CreateDirectory(m_sArtworkDbRelatedDir);
                            }
                            using (Stream inst = m_pFileSession.OpenStream(m_sArtworkDbBackupPath, FileOpenMode.WrOnly))
                            {
                                MetadataService.SaveArtworkDb(m_pApplePhone, inst);
                            }
                            using (Stream fsBackup = m_pFileSession.OpenStream(m_sArtworkDbBackupPath, FileOpenMode.RdOnly))
                            {
                                bool saved = DeviceFileManager.CopyStreamToDevice(m_pFileSession, m_sIdFile, fsBackup);
                            }
                        }
                        else if (null != m_pApplePhone)
                        {
                            Marshal.ReleaseComObject(m_pApplePhone);
                        }
                    }
                    if (m_pFileSession.DeleteDirectory(m_sIdFile))
                    {
                        Loger.WriteLine(StringTable.ReadString(14984), LogLevel.Error);
                        using (Stream fsBackup = m_pFileSession.OpenStream(m_sIdFile, FileOpenMode.RdOnly))
                        {
                            // Files of 4 bytes or fewer are not parsed. Otherwise a fresh native
                            // object reads the whole buffer, and a result of 0 enables artwork and
                            // exports its thumbnails to the cache.
                            if (fsBackup.Length > 4)
                            {
                                byte[] pBytesOfArtworkDB = new byte[fsBackup.Length];
                                fsBackup.Read(pBytesOfArtworkDB, 0, (int)fsBackup.Length);
                                if (null != m_pApplePhone)
                                {
                                    Marshal.ReleaseComObject(m_pApplePhone);
                                }
                                m_pApplePhone = ServiceProvider.CreateInstance(typeof(INativeDevice)) as INativeDevice;
                                int nRe = m_pApplePhone.ReadBuffer(pBytesOfArtworkDB, pBytesOfArtworkDB.Length);
                                if (0 == nRe)
                                {
                                    m_ArtworkImageSupported = true;
                                    MetadataService.ExportArtworkThumbs(pBytesOfArtworkDB, m_sArtworkImageFileDirBackup);
                                }
                                else
                                {
                                    m_ArtworkImageSupported = false;
                                }
                                // Folder names are loaded once per session; later calls keep the
                                // list that RemoveTrack and ImportTrack use.
                                if (!m_bPhotoInfoLoaded)
                                {
                                    m_bPhotoInfoLoaded = GetArtworkPList();
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Loger.WriteLine(StringTable.ReadString(15049) + ex.Message, LogLevel.Error);
                report.Result = SyncResult.Failure;
                report.ErrorCode = 1;
                report.ErrorText = StringTable.ReadString(15120);
                report.NotifyComplete();
                return false;
            }
            // The throttle stamp is set only on success here, or at the skip above; failures leave
            // it unchanged.
            m_nLastReleaseTime = Environment.TickCount;
            if (null != report)
            {
                report.Result = SyncResult.Success;
                report.NotifyComplete();
            }
            return true;
        }

        /// <summary>
        /// Returns true for an empty path, a zero-length file or any error. A missing file counts
        /// as zero, because FileInfo.Length throws FileNotFoundException.
        /// </summary>
        private bool IsFileSizeZero(string sFilePath)
        {
            if (string.IsNullOrEmpty(sFilePath))
            {
                return true;
            }
            bool rel = false;
            try
            {
                rel = new System.IO.FileInfo(sFilePath).Length == 0;
            }
            catch (System.Exception)
            {
                rel = true;
            }
            return rel;
        }

        /// <summary>
        /// Increments the nesting depth. The outermost Start is only logged; all the work happens
        /// in the matching outermost Stop.
        /// </summary>
        public void Start()
        {
            m_nReferCount++;
            if (m_nReferCount == 1)
            {
                Loger.WriteLine(StringTable.ReadString(15167), LogLevel.Debug);
            }
        }

        /// <summary>
        /// Relinks a playlist's children in the library and refills it by kind. Execute playlists
        /// get every Execute track, Create playlists every Create track, and others their current
        /// tracks re-read through GetPlaylistTracks.
        /// </summary>
        private void RefreshPlaylist(DeviceItem pPlaylist)
        {
            long nPlaylistId = pPlaylist.Id;
            bool bRefreshed = false;
            if (DeviceSyncHelper.TryGetTrackInfo(m_pITunesDB, nPlaylistId))
            {
                long nTrackId;
                int nCount;
                if (m_pITunesDB.GetVersion(nPlaylistId, out nCount) == 0)
                {
                    // Walks the children from last to first and calls LinkObject for each; a child
                    // index that cannot be read is skipped.
                    for (int Index = nCount - 1; Index >= 0; Index--)
                    {
                        if (m_pITunesDB.GetChild(nPlaylistId, Index, out nTrackId) == 0)
                        {
                            int nError = m_pITunesDB.LinkObject(nPlaylistId, nTrackId);
                        }
                    }
                }
                bRefreshed = true;
            }
            else
            {
                // When TryGetTrackInfo fails, the playlist record is rewritten with its action and
                // the date converted to Apple epoch seconds. Only a 0 result allows the refill
                // below.
                bRefreshed = m_pITunesDB.UpdateDetails(nPlaylistId, 0, 0, 24, pPlaylist.Playlist != ItemAction.Execute ? 0 : 1, 0, 0L, 0, (int)pPlaylist.Playlist, 0, (int)TimeConverter.ToAppleEpochLocal(pPlaylist.DateAdded), pPlaylist.Path) == 0;
            }
            if (bRefreshed)
            {
                switch (pPlaylist.Playlist)
                {
                    case ItemAction.Execute:
                        foreach (MediaMetaInfo pTrack in GetTracksByKind(AccessFlags.Execute))
                        {
                            bool bAdded = DeviceSyncHelper.AddToPlaylist(m_pITunesDB, nPlaylistId, pTrack.PersistentId);
                        }
                        break;
                    case ItemAction.Create:
                        foreach (MediaMetaInfo pTrack in GetTracksByKind(AccessFlags.Create))
                        {
                            bool bAdded = DeviceSyncHelper.AddToPlaylist(m_pITunesDB, nPlaylistId, pTrack.PersistentId);
                        }
                        break;
                    default:
                        foreach (long nTrackId in GetPlaylistTracks(nPlaylistId, AccessFlags.All))
                        {
                            bool bAdded = DeviceSyncHelper.AddToPlaylist(m_pITunesDB, nPlaylistId, nTrackId);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Decrements the nesting depth, never below 0. Only the outermost Stop with queued work
        /// copies files, saves and commits the library and completes the callbacks; finally always
        /// empties both queues and disposes their bitmaps.
        /// </summary>
        public void Stop()
        {
            if (m_nReferCount > 0)
            {
                m_nReferCount--;
                if (m_nReferCount == 0)
                {
                    if (IsActive)
                    {
                        try
                        {
                            foreach (PendingFileSync pFile in m_pPendingFiles)
                            {
                                // Each queued file is marked Success first, so only a cancelled
                                // callback or a failed copy changes its result before the commit
                                // below.
                                pFile.SyncCallback.Result = SyncResult.Success;
                                if (pFile.SyncCallback.IsCancelled)
                                {
                                    pFile.SyncCallback.Result = SyncResult.Cancelled;
                                    pFile.SyncCallback.ErrorText = string.Empty;
                                    // A cancelled import is taken out of both the library and the
                                    // cache, so the commit below does not keep a record without a
                                    // file.
                                    DeviceSyncHelper.ClearItemType(m_pITunesDB, pFile.TrackId);
                                    int nIndex = m_pMediaProperty.FindIndex(t => t.PersistentId == pFile.TrackId);
                                    if (nIndex >= 0)
                                    {
                                        m_pMediaProperty.RemoveAt(nIndex);
                                    }
                                }
                                else
                                {
                                    // A copy whose streams fail to open or close fails alone, as
                                    // a failed write inside StreamCopier does, so the library is
                                    // still saved and every queued callback completed below.
                                    try
                                    {
                                        using (Stream inStream = pFile.SourceStream.OpenRead(FileOptions.SequentialScan))
                                        {
                                            using (Stream outStream = m_pFileSession.OpenStream(pFile.SourcePath, FileOpenMode.WrOnly))
                                            {
                                                StreamCopier copier = new StreamCopier(inStream, outStream, pFile.SyncCallback, (SyncCompletedHandler)null, 1048576, false);
                                                copier.Copy();
                                            }
                                        }
                                    }
                                    catch (System.Exception ex)
                                    {
                                        Loger.WriteLine(StringTable.ReadString(15281) + ex.Message, LogLevel.Error);
                                        pFile.SyncCallback.Result = SyncResult.Failure;
                                        pFile.SyncCallback.ErrorText = ex.Message;
                                    }
                                }
                            }
                            // The store is written back to its cache file before the commit, so
                            // UploadDataFiles copies the updated store to the device.
                            if (m_bHasFormatIOS2)
                            {
                                m_ArtworkImageSupported = false;
                                if (m_pMediaDB != null)
                                {
                                    using (Stream stream = m_pFileSession.OpenStream(m_sITunesDBBackupPath, FileOpenMode.WrOnly))
                                    {
                                        bool bWritten = StoreHelper.WriteFileToStream(m_pMediaDB, stream);
                                    }
                                }
                            }
                            if (m_pITunesDB != null)
                            {
                                LoadPlaylists();
                                // Iterates a snapshot because RefreshPlaylist edits the library.
                                // Only repeating playlists and those with the Create or Execute
                                // action are refreshed.
                                foreach (DeviceItem pPlaylist in m_pPlaylists.ToArray())
                                {
                                    if (!pPlaylist.IsRepeating)
                                    {
                                        if (pPlaylist.Playlist != ItemAction.Create)
                                        {
                                            if (pPlaylist.Playlist != ItemAction.Execute)
                                            {
                                                continue;
                                            }
                                        }
                                    }
                                    RefreshPlaylist(pPlaylist);
                                }
                                // The library block is dumped to the cache file only when debug
                                // logging is on.
                                if ((Loger.Level & LogLevel.Debug) == LogLevel.Debug)
                                {
                                    using (FileStream fsDump = new FileStream(m_sArtworkImageFileDir, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                                    {
                                        DeviceSyncHelper.CopyBlockToStream(m_pITunesDB, fsDump);
                                    }
                                }
                                if (m_pFileSession.DeleteDirectory(m_sArtworkDbBackupPath))
                                {
                                    using (Stream stream = m_pFileSession.OpenStream(m_sIdFile, FileOpenMode.WrOnly))
                                    {
                                        bool bSaved = MetadataService.SaveArtworkDb(m_pApplePhone, stream);
                                    }
                                }
                                // Saves first and then commits, because CommitDataFiles copies the
                                // cached file that SaveLibrary writes.
                                bool bLibrarySaved = SaveLibrary(m_pITunesDB);
                                bool bCommitted = CommitDataFiles();
                                foreach (PendingSyncResult pResult in m_pPendingResults)
                                {
                                    pResult.SyncCallback.Result = !bCommitted ? SyncResult.Failure : SyncResult.Success;
                                    pResult.SyncCallback.NotifyComplete();
                                }
                                // Imports keep their own result (Success, Cancelled or Failure)
                                // unless the commit failed, which turns every one of them into
                                // Failure.
                                foreach (PendingSyncResult pFile in m_pPendingFiles)
                                {
                                    pFile.SyncCallback.Result = !bCommitted ? SyncResult.Failure : pFile.SyncCallback.Result;
                                    pFile.SyncCallback.NotifyComplete();
                                }
                                Loger.WriteLine(StringTable.ReadString(15220), LogLevel.Error);
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Loger.WriteLine(StringTable.ReadString(15281) + ex.Message, LogLevel.Error);
                        }
                        finally
                        {
                            m_pPendingResults.Clear();
                            foreach (PendingFileSync pFile in m_pPendingFiles)
                            {
                                if (pFile.Artwork != null)
                                {
                                    pFile.Artwork.Dispose();
                                }
                            }
                            m_pPendingFiles.Clear();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// No operation.
        /// </summary>
        public void Pause()
        {
        }

        /// <summary>
        /// No operation.
        /// </summary>
        public void Resume()
        {
        }

        /// <summary>
        /// Exports the library into the cached file and, for connection mode 1, rewrites the file
        /// header with DeviceRootFolder. It returns true unless an exception occurs; the export
        /// result is not checked.
        /// </summary>
        private bool SaveLibrary(IDeviceStorage pLibrary)
        {
            try
            {
                using (Stream stream = m_pFileSession.OpenStream(m_sITunesDBHashPath, FileOpenMode.WrOnly))
                {
                    string sRootFolder;
                    // Connection mode 1 uses the lower-cased host id as root folder; other modes
                    // use the cache key.
                    if (m_nConnectionMode == 1)
                    {
                        sRootFolder = DeviceRootFolder;
                    }
                    else
                    {
                        sRootFolder = m_sCacheKey;
                    }
                    bool bExported = DeviceSyncHelper.ExportLibraryBlock(pLibrary, m_sPlatforms, sRootFolder, stream);
                }
                // The header is rewritten after the using block has closed the write stream, since
                // the rewrite works on the file by path.
                if (m_nConnectionMode == 1)
                {
                    DeviceSyncHelper.RewriteFileHeader(m_sITunesDBHashPath, DeviceRootFolder);
                }
                return true;
            }
            catch (System.Exception ex)
            {
                Loger.WriteLine(StringTable.ReadString(15346) + ex.Message, LogLevel.Error);
                return false;
            }
        }

        /// <summary>
        /// Turns any exception from UploadDataFiles into a logged false.
        /// </summary>
        private bool CommitDataFiles()
        {
            bool rel = true;
            try
            {
                rel = UploadDataFiles();
            }
            catch (System.Exception ex)
            {
                Loger.WriteLine(StringTable.ReadString(15423) + ex.Message, LogLevel.Error);
                rel = false;
            }
            return rel;
        }

        /// <summary>
        /// True while any edit or import is waiting for the outermost Stop; CheckAccess refuses to
        /// reload then.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return m_pPendingResults.Count > 0 || m_pPendingFiles.Count > 0;
            }
        }

        /// <summary>
        /// Delegates to the virtual hook, which releases nothing in this class.
        /// </summary>
        public void Dispose()
        {
            ReleaseResources(true);
        }

        protected virtual void ReleaseResources(bool bDisposing)
        {
        }

        /// <summary>
        /// A random long, with no check against existing ids and the kind ignored.
        /// </summary>
        public bool TryCreateTrackId(out long nTrackId, AccessFlags nKind)
        {
            nTrackId = TimeConverter.RandomLong();
            return true;
        }

        /// <summary>
        /// Returns the id unchanged for every kind.
        /// </summary>
        public bool TryMapTrackId(long nTrackId, AccessFlags nKind, out long nMappedId)
        {
            nMappedId = nTrackId;
            return true;
        }

        /// <summary>
        /// A random long with no uniqueness check.
        /// </summary>
        public bool TryCreatePlaylistId(out long nPlaylistId)
        {
            nPlaylistId = TimeConverter.RandomLong();
            return true;
        }

        /// <summary>
        /// Same as the name-only overload: the nPlaylistId argument is replaced by a fresh random
        /// id before use.
        /// </summary>
        public bool CreatePlaylist(long nPlaylistId, string sName, out IPlaylistInfo pNewPlaylist, ISyncCallback report)
        {
            try
            {
                Start();
                nPlaylistId = TimeConverter.RandomLong();
                pNewPlaylist = new PlaylistItem(nPlaylistId, sName, string.Empty, DateTime.Now, DateTime.Now, false, false, false, null, null, ItemAction.Action0);
                IPlaylistInfo pAddedPlaylist = pNewPlaylist;
                if (m_pITunesDB != null)
                {
                    bool bWritten = DeviceSyncHelper.UpdateNodeRecord(m_pITunesDB, pAddedPlaylist);
                }
                return AddPendingResult(report);
            }
            catch (System.Exception ex)
            {
                Loger.WriteLine(StringTable.ReadString(14247) + ex.Message, LogLevel.Error);
                pNewPlaylist = null;
                return false;
            }
            finally
            {
                Stop();
            }
        }

        /// <summary>
        /// Returns the playlist id itself as the mapped value.
        /// </summary>
        public bool TryGetPlaylistTimestamp(long nPlaylistId, out long nMappedId)
        {
            nMappedId = nPlaylistId;
            return true;
        }

        /// <summary>
        /// Streams the stored artwork that best fits nWidth x nHeight for a track into caller
        /// storage. It needs the device artwork database, a loaded native artwork object, artwork
        /// support and a finished load, and fails with a report otherwise.
        /// </summary>
        public bool SendArtwork(long nTrackId, IStreamStorage pStorage, int nWidth, int nHeight, ISyncCallback report)
        {
            if (!m_pFileSession.DeleteDirectory(m_sArtworkDbBackupPath))
            {
                report.Result = SyncResult.Failure;
                report.ErrorText = StringTable.ReadString(15528);
                Loger.WriteLine(report.ErrorText, LogLevel.Error);
                report.NotifyComplete();
                return false;
            }
            if (m_pApplePhone == null || !m_ArtworkImageSupported || !m_bLoadedLib)
            {
                report.Result = SyncResult.Failure;
                report.ErrorText = StringTable.ReadString(15528);
                Loger.WriteLine(report.ErrorText, LogLevel.Error);
                report.NotifyComplete();
                return false;
            }
            int nCount = 0;
            ArtworkInfo[] pArtworks = MetadataService.GetArtworkInfos(320, m_pApplePhone, nTrackId, 0, m_sArtworkDbRelatedDirBackup, out nCount);
            if (pArtworks == null || pArtworks.Length == 0)
            {
                report.Result = SyncResult.Failure;
                report.ErrorText = StringTable.ReadString(15591);
                report.NotifyComplete();
                return false;
            }
            bool success = false;
            // Height is passed before width in FindBestArtwork's argument order.
            ArtworkInfo pBest = MetadataService.FindBestArtwork(nHeight, nWidth, pArtworks);
            if (pBest == null)
            {
                report.Result = SyncResult.Failure;
                report.ErrorText = StringTable.ReadString(15591);
                report.NotifyComplete();
                return false;
            }
            if (m_pFileSession.DeleteDirectory(pBest.ArtworkFilePath))
            {
                // Up to three attempts 200 ms apart. Each one reopens both streams, so a retry
                // starts from the beginning of the source and from a newly created output.
                for (int nTry = 0; nTry < 3; nTry++)
                {
                    using (Stream inStream = m_pFileSession.OpenStream(pBest.ArtworkFilePath, FileOpenMode.RdOnly))
                    {
                        using (Stream outStream = pStorage.Create(FileOptions.SequentialScan))
                        {
                            success = MetadataService.SendArtwork(pBest, inStream, outStream, report);
                        }
                    }
                    if (success)
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(200);
                }
                // Success is reported only when one of the attempts copied the artwork.
                report.Result = success ? SyncResult.Success : SyncResult.Failure;
                report.NotifyComplete();
                return success;
            }
            report.Result = SyncResult.Failure;
            report.NotifyComplete();
            return success;
        }

        public string DeviceRootFolder
        {
            get
            {
                // Lower-cased host id of the backup, used as the root folder name when the
                // connection mode is 1.
                return m_pDeviceBackup.hostId.ToLower();
            }
        }

        /// <summary>
        /// Music and playlists are written as the caller asks, item by item or all at once.
        /// </summary>
        public MobileSyncMethods SyncMethods
        {
            get
            {
                return MobileSyncMethods.Explicit | MobileSyncMethods.Implicit;
            }
        }

        /// <summary>
        /// Supports transfers in both directions.
        /// </summary>
        public MobileSyncSupports SupportedSyncModes
        {
            get
            {
                return MobileSyncSupports.Upload | MobileSyncSupports.Download;
            }
        }

        /// <summary>
        /// Holds the callback of a queued operation until Stop completes it.
        /// </summary>
        public class PendingSyncResult
        {
            private ISyncCallback m_pSyncCallback;

            public PendingSyncResult(ISyncCallback report)
            {
                this.m_pSyncCallback = report;
            }

            public ISyncCallback SyncCallback
            {
                get { return m_pSyncCallback; }
            }
        }

        /// <summary>
        /// Pairs an int id with a sort name; both can be changed after construction.
        /// </summary>
        public class SortNamedItem : Candidate
        {
            private int m_nId;
            private string m_sSortName;

            public SortNamedItem()
            {
            }

            public SortNamedItem(int nId, string sSortName)
            {
                m_nId = nId;
                m_sSortName = sSortName;
            }

            public int Id
            {
                get { return m_nId; }
                set { m_nId = value; }
            }

            public string SortName
            {
                get { return m_sSortName; }
                set { m_sSortName = value; }
            }
        }

        /// <summary>
        /// Cached track record. Index is the position in database order (or the import counter),
        /// and ArtworkIndex and ArtworkPixelCount are set by ImportTrack.
        /// </summary>
        public class TrackEntry : MediaMetaInfo
        {
            public int ArtworkIndex;
            public int ArtworkPixelCount;
            public int FourCC;
            public int DiscCount2;
            public int DiscNumber2;
            public string GroupingTag;
            public string AlbumSort;
            public string Grouping;
            public string AlbumArtistSort;
            public string ComposerSort;
            public string TitleSort;
            public long LastModified;
            public int Index;

            /// <summary>
            /// Copies only the listed base fields; the extra fields of this class keep their
            /// defaults.
            /// </summary>
            public TrackEntry(MediaMetaInfo pInfo)
            {
                PersistentId = pInfo.PersistentId;
                Album = pInfo.Album;
                AlbumArtist = pInfo.AlbumArtist;
                Artist = pInfo.Artist;
                Bitrate = pInfo.Bitrate;
                Grouping2 = pInfo.Grouping2;
                Composer = pInfo.Composer;
                DateAdded = pInfo.DateAdded;
                Description = pInfo.Description;
                Gain = pInfo.Gain;
                FileSize2 = pInfo.FileSize2;
                Genre = pInfo.Genre;
                MediaType = pInfo.MediaType;
                FilePath = pInfo.FilePath;
                PlayCountUser = pInfo.PlayCountUser;
                ArtworkSize2 = pInfo.ArtworkSize2;
                SampleRate = pInfo.SampleRate;
                Name = pInfo.Name;
                TrackNumber = pInfo.TrackNumber;
                Year = pInfo.Year;
                Format = pInfo.Format;
                ReleasedDate = pInfo.ReleasedDate;
                DiscNumber = pInfo.DiscNumber;
            }

            public TrackEntry()
            {
            }
        }

        /// <summary>
        /// Queued import. SourcePath returns the device path the data is written to, and
        /// SourceStream is the source Stop reads from; Progress and IsUploaded are not set by this
        /// class.
        /// </summary>
        public class PendingFileSync : PendingSyncResult
        {
            private long m_nTrackId;
            private string m_sName;
            private IStreamSource m_pSourceStream;
            public ProgressScaler Progress;
            private string m_sDevicePath;
            private System.Drawing.Bitmap m_pArtwork;
            private bool m_bUploaded;

            public PendingFileSync(long nTrackId, string sName, string sDevicePath, IStreamSource pSourceStream, System.Drawing.Bitmap pArtwork, ISyncCallback report)
                : base(report)
            {
                this.m_nTrackId = nTrackId;
                this.m_sName = sName;
                this.m_pSourceStream = pSourceStream;
                this.m_sDevicePath = sDevicePath;
                this.m_pArtwork = pArtwork;
            }

            public long TrackId
            {
                get { return m_nTrackId; }
            }

            public string DisplayName
            {
                get { return m_sName; }
            }

            public string SourcePath
            {
                get { return m_sDevicePath; }
            }

            public IStreamSource SourceStream
            {
                get { return m_pSourceStream; }
            }

            public System.Drawing.Bitmap Artwork
            {
                get { return m_pArtwork; }
            }

            public bool IsUploaded
            {
                get { return m_bUploaded; }
                set { m_bUploaded = value; }
            }
        }

        /// <summary>
        /// Forwards every ISyncCallback member to the wrapped callback and additionally raises
        /// Completed after completion.
        /// </summary>
        public class SyncResultWrapper : ISyncCallback, IProgressReporter
        {
            private ISyncCallback m_pInner;

            public SyncResultWrapper(ISyncCallback report)
            {
                m_pInner = report;
            }

            public void NotifyComplete()
            {
                // The inner callback is completed before Completed fires, so handlers see the
                // final result.
                m_pInner.NotifyComplete();
                OnCompleted(EventArgs.Empty);
            }

            public bool IsCancelled
            {
                get { return m_pInner.IsCancelled; }
            }

            public object SyncRoot2
            {
                get { return m_pInner.SyncRoot2; }
            }

            public string ErrorText
            {
                get { return m_pInner.ErrorText; }
                set { m_pInner.ErrorText = value; }
            }

            public int ErrorCode
            {
                get { return m_pInner.ErrorCode; }
                set { m_pInner.ErrorCode = value; }
            }

            public SyncResult Result
            {
                get { return m_pInner.Result; }
                set { m_pInner.Result = value; }
            }

            public void ReportProgress(int nPercent)
            {
                m_pInner.ReportProgress(nPercent);
            }

            public int LastPercent
            {
                get { return m_pInner.LastPercent; }
            }

            protected virtual void OnCompleted(EventArgs e)
            {
                // The handler is copied to a local before the null test, so an unsubscribe between
                // the test and the call cannot make the call fail.
                EventHandler handler = Completed;
                if (handler != null)
                {
                    handler(this, e);
                }
            }

            public event EventHandler Completed;
        }
    }
}
