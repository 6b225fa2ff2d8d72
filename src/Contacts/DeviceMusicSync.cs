/*
 * Builds the phone's music list by walking the device file system on a background task. Load sets
 * syncState to Loading and starts an AsyncTask running LoadWork. LoadWork, under a lock on this
 * object, resets the shared DeviceAudioList, opens a file manager handle, scans the music folder
 * recursively, records Success or Failed in syncState and then bumps syncVersion. ScanFolder keeps
 * readable, non-empty files whose extension is in supportedExtensions. The remaining members
 * return fixed values, the shared list or the current state.
 */
using System;
using ZALRELIN.Device;
using System.Diagnostics;
using DORLAVIO.Localization;
using ZALRELIN.Common;
using System.IO;

namespace Contacts
{
    class DeviceMusicSync : IMusicManager
    {
        private DeviceFileManager fileManager;

        private SyncState syncState;

        /// <summary>
        /// Incremented at the end of every LoadWork, success or failure, so callers can tell that
        /// another load has finished.
        /// </summary>
        private int syncVersion = 0;


        /// <summary>
        /// A single list instance for the object's lifetime; LoadWork refills it in place, so the
        /// reference handed out by Musics reflects each reload.
        /// </summary>
        private DeviceAudioList musics = new DeviceAudioList();


        public DeviceMusicSync(IFileManager fileManager)
        {
            this.fileManager = fileManager as DeviceFileManager;
        }

        /// <summary>
        /// Checked against file names by IsSupportedFile. SupportFileExtensions returns this same
        /// array, so changing its elements changes what later scans accept.
        /// </summary>
        private static String[] supportedExtensions = { ".mp3", ".wma", ".wav", ".m3u", ".aac", ".3gpp", ".3gp", ".3g2", ".amr", ".awb", ".m4a", ".mpga", ".3ga", ".mxmf", ".smf", ".xmf", ".ota", ".ogg", ".evb", ".rtttl", ".rtx", ".mp4", ".m4r", ".m4v" };
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // Uses a page size of 50 and no per-page handler.
            return Load(50, null, callback, userState);
        }

        public IAsyncTask Load(int pageSize, SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState)
        {
            // Set before the task starts so SyncState reads Loading while the scan runs; LoadWork
            // replaces it with Success or Failed.
            syncState = SyncState.Loading;
            AsyncTask t = new AsyncTask(LoadWork, null,
                completed, userState);
            t.Start();
            return t;
        }

        private bool LoadWork(AsyncTask task, object userState)
        {
            // The lock stops overlapping loads from resetting and filling the shared list at the
            // same time.
            lock (this)
            {
                // Scanning starts with the files of this folder, then walks its subfolders.
                const String musicFolder = "\\My Music";

                // ListClear runs on the shared list before each scan, inside the lock.
                musics.ListClear();
                IntPtr ptr;
                ptr = fileManager.OpenHandle();

                try
                {
                    // A zero handle marks the load Failed without scanning.
                    if (ptr != IntPtr.Zero)
                    {
                        ScanFolder(musicFolder, ptr);
                        syncState = SyncState.Success;
                    }
                    else
                    {
                        syncState = SyncState.Failed;
                    }
                }
                catch (Exception e)
                {
                    // Any exception from the scan ends the load as Failed, and items added before
                    // it remain in the list.
                    syncState = SyncState.Failed;
                    Trace.WriteLine(e.Message);
                    Trace.WriteLine(e.StackTrace);
                }
                finally
                {
                    // Runs on every path, including a zero handle or a thrown scan, so the handle
                    // is returned to the file manager once per load.
                    fileManager.CloseHandle(ptr);
                }
                syncVersion++;
            }
            // The task result is true only when the scan ran to the end.
            return syncState == SyncState.Success;
        }

        internal void ScanFolder(String folderPath, IntPtr handle)
        {
            IDeviceFileInfo[] files = fileManager.EnumerateFiles(folderPath, handle);

            foreach (IDeviceFileInfo file in files)
            {
                if (!file.IsFolder)
                {
                    // A file needs the Read attribute bit, a length above zero and a supported
                    // extension. Folders are handled by the directory pass below.
                    if ((file.FileAttributes & FileAttribute.Read) == FileAttribute.Read)
                    {
                        if (file.Length > 0)
                        {
                            if (IsSupportedFile(file.Name))
                            {
                                Trace.WriteLine("     Path:"
                                    + file.Path);

                                IAudio h = musics.AddAudioFromFile(file, fileManager);
                                h.AcceptChanges();
                            }
                        }
                    }
                }
            }

            IDeviceFileInfo[] folders = fileManager.EnumerateDirectories(folderPath, handle);

            foreach (IDeviceFileInfo folder in folders)
            {
                // Depth-first recursion with the same handle: a subfolder's whole subtree is
                // listed before its next sibling.
                ScanFolder(folder.Path, handle);
            }
        }

        internal static bool IsSupportedFile(String fileName)
        {
            return PathUtils.IsSupportFile(supportedExtensions,
                 fileName);
        }

        public IAudioList Musics
        {
            get
            {
                return musics;
            }
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            return null;
        }

        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return null;
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get 
            {
                return MobileSyncMethods.None;
            }
        }

        public SyncState SyncState
        {
            get
            {
                return syncState;
            }
        }

        public int SyncVersion
        {
            get
            {
                return syncVersion;
            }
        }

        public MobileSyncSupports SyncSupports
        {
            get
            {
                // Reports that only list sync is supported, and the flags returned by
                // Capacitabilities mark media reached by location and by stream.
                return MobileSyncSupports.ListSync;
            }
        }

        public string[] SupportFileExtensions
        {
            get
            {
                return supportedExtensions;
            }
        }

        public ZALRELIN.Device.IEncodeParams EncodeParams
        {
            get 
            {
                return null;
            }
        }

        public MediaCapacitability Capacitabilities
        {
            get 
            {
                return MediaCapacitability.Location | MediaCapacitability.Stream;
            }
        }

        public IAsyncTask PrepareSave(SyncCompletedHandler callback, object userState)
        {
            return null;
        }

        public IPlaylists Playlists
        {
            get 
            {
                return null;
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
    }
}
