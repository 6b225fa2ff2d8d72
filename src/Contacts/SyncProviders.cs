/*
 * Exposes a connected mobile device's file system as two read-only sync sources. One reports space
 * figures and root folders for the device's storage areas. The other walks the device's folder
 * tree and groups supported video files into folders. Each provider's Load marks the state as
 * Syncing and hands a private worker method to an AsyncTask. The worker opens a device handle,
 * makes the native or file-manager calls, sets the final SyncState and always closes the handle in
 * a finally block. StorageSpaceInfo is the mutable record the storage provider fills in and
 * exposes through read-only properties.
 */
namespace Contacts
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;
    using ZALRELIN.Device;

    /// <summary>
    /// Fills in the memory and card records from native storage queries and a one-level directory
    /// listing. SyncVersion counts loads that finished without an exception.
    /// </summary>
    class StorageSyncProvider : IStorageSpaceInfos, IMobileReadSync
    {
        private MobileDevice manager;
        private StorageSpaceInfo memory;
        private StorageSpaceInfo card;
        /// <summary>
        /// LoadSpaceInfo never updates this record, so it keeps zero figures and no root path.
        /// </summary>
        private StorageSpaceInfo externalCard;
        /// <summary>
        /// Holds the default SyncState value until Load is first called.
        /// </summary>
        private SyncState state;
        private int version;

        public StorageSyncProvider(MobileDevice manager)
        {
            this.manager = manager;
            this.version = 0;
            // The string given here becomes the record's Label. LoadSpaceInfo passes it to
            // GetStorageSpace, and LoadRootPaths compares directory short names against it.
            this.memory = new StorageSpaceInfo(StoreMedium.Memory, StringTable.GetString(4638), StorageMountState.Mounted);
            this.card = new StorageSpaceInfo(StoreMedium.SDCard, StringTable.GetString(4645), StorageMountState.Mounted);
            this.externalCard = new StorageSpaceInfo(StoreMedium.SDCard, String.Empty, StorageMountState.Mounted);
        }

        /// <summary>
        /// Returns the started task at once, and SyncState reads Syncing until LoadSpaceInfo sets
        /// Success or Failed. The callback and userState are handed to the AsyncTask unchanged.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            this.state = SyncState.Syncing;
            AsyncTask task = new AsyncTask(this.LoadSpaceInfo, null, callback, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// The cast and OpenHandle run before the try, so an exception from either leaves the
        /// method without setting Failed or reaching CloseHandle.
        /// </summary>
        private bool LoadSpaceInfo(AsyncTask asyncTask, object param)
        {
            DeviceFileManager device = (DeviceFileManager)this.manager.FileManager;
            IntPtr ptr = device.OpenHandle();
            try
            {
                NativeFileApi.GetConnectionId(ptr);
                // The same three out variables are reused for both queries. A query with a
                // negative return leaves its record exactly as it was.
                long total = 0, used = 0, available = 0;
                if (NativeFileApi.GetStorageSpace(ptr, this.memory.Label, out available, out total, out used) >= 0)
                {
                    // GetStorageSpace returns available before total, while Update takes total
                    // first, so the arguments are reordered here. Update clamps total and
                    // available to zero or more: a reported total of -1 is stored as 0.
                    this.memory.Update(
                        total,
                        available,
                        used,
                        StorageMountState.Mounted);
                }

                if (NativeFileApi.GetStorageSpace(ptr, this.card.Label, out available, out total, out used) >= 0)
                {
                    this.card.Update(
                        total,
                        available,
                        used,
                        StorageMountState.Mounted);
                }

                // Any exception thrown while scanning the root listing reaches the catch below and
                // marks the load as Failed.
                this.LoadRootPaths(ptr, StringTable.GetString(4224));
                // The version goes up only when every step above completed without an exception.
                this.version++;
                this.state = SyncState.Success;
            }
            catch
            {
                this.state = SyncState.Failed;
            }
            finally
            {
                device.CloseHandle(ptr);
            }
            return this.state == SyncState.Success;
        }

        /// <summary>
        /// Lists one directory level of path with no recursion. For each entry whose short name
        /// matches the memory or card label, it records that entry as the record's root path.
        /// </summary>
        private void LoadRootPaths(IntPtr connPtr, string path)
        {
            int ret = 0;
            IntPtr houseArrestRef = IntPtr.Zero;

            ret = 128;
            ret = NativeFileApi.OpenFind(connPtr, ret, ref houseArrestRef, path);
            if (ret >= 0)
            {
                // One unmanaged buffer is reused for every entry. The finally block frees it and
                // closes the find handle, even if an iteration throws.
                IntPtr ptr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(RemoteFileInfo)));
                try
                {
                    // The loop stops at the first negative return from GetNextDirFind.
                    while ((ret = NativeFileApi.GetNextDirFind(houseArrestRef, ptr)) >= 0)
                    {
                        NativeFindInfo entry = (NativeFindInfo)Marshal.PtrToStructure(ptr, typeof(NativeFindInfo));

                        // When path equals the root string, the entry name is appended directly.
                        // Otherwise the separator string is placed between path and name.
                        String filePath = path + (path == StringTable.GetString(4224) ? String.Empty : StringTable.GetString(4106)) + entry.FileName;
                        int mask = 2;

                        DeviceInfo2 item = new DeviceInfo2();
                        item.Size = Marshal.SizeOf(typeof(DeviceInfo2));
                        // Each entry gets its own DeviceInfo2 buffer, with its Size field set
                        // before GetFileInfoEx receives it.
                        IntPtr cbPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(DeviceInfo2)));
                        Marshal.StructureToPtr(item, cbPtr, false);
                        ret = NativeFileApi.GetFileInfoEx(connPtr, mask, null, filePath, cbPtr, null);

                        // Labels are compared case-insensitively under the current culture. Memory
                        // is checked first, so an entry matching both labels sets only memory. A
                        // later matching entry overwrites an earlier root path.
                        if (String.Equals(entry.ShortName, this.memory.Label, StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Unlike filePath, this joins path and FileName with no separator
                            // between them and ends the result with a separator.
                            this.memory.RootPath = path + entry.FileName + StringTable.GetString(4106);
                        }
                        else if (String.Equals(entry.ShortName, this.card.Label, StringComparison.CurrentCultureIgnoreCase))
                        {
                            this.card.RootPath = path + entry.FileName + StringTable.GetString(4106);
                        }

                        // The file info is read back and released only when GetFileInfoEx returned
                        // zero.
                        if (ret == 0)
                        {
                            item = (DeviceInfo2)Marshal.PtrToStructure(cbPtr, typeof(DeviceInfo2));
                            ret = NativeFileApi.TerminateInfo(cbPtr);
                        }

                        // Each entry's find info is released before the next GetNextDirFind call
                        // reuses the buffer.
                        ret = NativeFileApi.FreeFindInfo(ptr);
                    }
                }
                finally
                {
                    Marshal.FreeCoTaskMem(ptr);
                    ret = NativeFileApi.CloseFind(houseArrestRef);
                }
            }
        }

        public SyncState SyncState
        {
            get
            {
                return this.state;
            }
        }

        /// <summary>
        /// Goes up by one for each successful LoadSpaceInfo, so a caller can compare it with a
        /// saved value to spot fresh figures.
        /// </summary>
        public int SyncVersion
        {
            get
            {
                return this.version;
            }
        }

        public MobileSyncSupports SyncSupports
        {
            get
            {
                return MobileSyncSupports.Read;
            }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Load; }
        }

        public IStorageSpaceInfo Memory
        {
            get
            {
                return this.memory;
            }
        }

        public IStorageSpaceInfo Card
        {
            get
            {
                return this.card;
            }
        }

        public IStorageSpaceInfo ExternalCard
        {
            get
            {
                return this.externalCard;
            }
        }

        /// <summary>
        /// Both accessors do nothing, so handlers are never stored and never raised.
        /// </summary>
        public event EventHandler MountedChanged
        {
            add
            {
            }
            remove
            {
            }
        }
    }

    /// <summary>
    /// Holds one storage area's figures, its label and its root path. Only the internal Update
    /// methods and the internal RootPath setter change them.
    /// </summary>
    class StorageSpaceInfo : IStorageSpaceInfo
    {
        private long total;
        private long available;
        private long used;
        private string dbPath;
        private string rootPath;
        private StoreMedium storeMedium;
        private StorageMountState mountState;

        /// <summary>
        /// Leaves every figure at zero and the label, root path and enums at their defaults.
        /// </summary>
        public StorageSpaceInfo()
        {
        }

        internal StorageSpaceInfo(
            StoreMedium storeMedium,
            string dbPath,
            StorageMountState mountState)
        {
            this.storeMedium = storeMedium;
            this.dbPath = dbPath;
            this.mountState = mountState;
        }

        internal void Update(
            long total,
            long available,
            long used,
            StorageMountState mountState)
        {
            // Negative totals and available counts are stored as 0, but used is kept exactly as
            // given.
            this.total = Math.Max(0, total);
            this.available = Math.Max(0, available);
            this.used = used;
            this.mountState = mountState;
        }

        /// <summary>
        /// Writes the same field as the internal RootPath setter.
        /// </summary>
        internal void Update(string rootPath)
        {
            this.rootPath = rootPath;
        }

        public long Total
        {
            get
            {
                return this.total;
            }
        }

        public long Available
        {
            get
            {
                return this.available;
            }
        }

        public long Used
        {
            get
            {
                return this.used;
            }
        }

        public StoreMedium StoreMedium
        {
            get
            {
                return this.storeMedium;
            }
        }

        public string Label
        {
            get
            {
                return this.dbPath;
            }
        }

        public string RootPath
        {
            get
            {
                return this.rootPath;
            }
            internal set
            {
                this.rootPath = value;
            }
        }

        public StorageMountState MountState
        {
            get
            {
                return this.mountState;
            }
        }

        /// <summary>
        /// Throws NotSupportedException on every read.
        /// </summary>
        public bool CanWrite
        {
            get
            {
                throw new NotSupportedException();
            }
        }
    }

    /// <summary>
    /// Rebuilds a VideoFolderList by a depth-first scan of the whole device tree and supports
    /// reading only.
    /// </summary>
    class VideoSyncProvider : IVideoManager, IMobilePageReadSync, IMobileListSync, IMobileSync, IMobileReadSync, IMobileWriteSync, IMediaCapacitability
    {
        private SyncState state;
        private int version;
        private VideoFolderList folders;
        private DeviceFileManager manager;

        public VideoSyncProvider(DeviceFileManager manager)
        {
            this.manager = manager;
            this.folders = new VideoFolderList(this);
            this.state = SyncState.None;
        }

        /// <summary>
        /// Holds lowercase extensions without a leading dot. IsSupportedFile compares against them,
        /// and SupportFileExtensions returns this same array instance.
        /// </summary>
        private static string[] SUPPORT_FORMATS = new string[]
        {
                StringTable.GetString(4735),
                StringTable.GetString(4742),
                StringTable.GetString(4749),
                StringTable.GetString(4756),
                StringTable.GetString(4756),
                StringTable.GetString(4765),
                StringTable.GetString(4772),
                StringTable.GetString(4779),
                StringTable.GetString(4786),
                StringTable.GetString(4793),
                StringTable.GetString(4800),
                StringTable.GetString(4807),
                StringTable.GetString(4814),
                StringTable.GetString(4821)
        };

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // Uses a page size of 50 and no page callback.
            return this.Load(50, null, callback, userState);
        }

        /// <summary>
        /// pageSize and pageCompleted are not used: the whole tree is loaded in one task, and only
        /// completed and userState reach it.
        /// </summary>
        public IAsyncTask Load(
            int pageSize,
            SyncPageReadHandler pageCompleted,
            SyncCompletedHandler completed,
            object userState)
        {
            this.state = SyncState.Syncing;
            AsyncTask task = new AsyncTask(this.LoadFolders, null, completed, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// The lock on this keeps two loads from clearing and filling the folder list at the same
        /// time. Clearing first makes each load start from an empty list.
        /// </summary>
        private bool LoadFolders(AsyncTask asyncTask, object param)
        {
            lock (this)
            {
                string root = StringTable.GetString(4224);

                this.folders.ListClear();
                IntPtr ptr = this.manager.OpenHandle();
                try
                {
                    if (ptr != IntPtr.Zero)
                    {
                        this.ScanFolder(root, ptr);
                        this.state = SyncState.Success;
                    }
                    else
                    {
                        // A zero handle marks the load as Failed without scanning.
                        this.state = SyncState.Failed;
                    }
                }
                catch (Exception e)
                {
                    this.state = SyncState.Failed;
                    System.Diagnostics.Trace.WriteLine(e.Message);
                    System.Diagnostics.Trace.WriteLine(e.StackTrace);
                }
                finally
                {
                    this.manager.CloseHandle(ptr);
                }
                // Unlike the storage provider, the version goes up after every attempt, whether it
                // succeeded or failed.
                this.version++;
            }
            return this.state == SyncState.Success;
        }

        /// <summary>
        /// For each subdirectory, it picks a category, gets the folder, adds readable supported
        /// files and commits or discards the folder. It then recurses into that subdirectory, so
        /// depth is bounded only by the device's tree.
        /// </summary>
        internal void ScanFolder(string path, IntPtr connPtr)
        {
            IDeviceFileInfo[] children = this.manager.EnumerateDirectories(path, connPtr);

            foreach (IDeviceFileInfo child in children)
            {
                string folderPath = child.Path;
                IVideoFolder folder;
                MediaFolderCategory category = this.GetFolderCategory(folderPath);
                // All camera-category directories share a single folder, which is created by the
                // first one found.
                if (category == MediaFolderCategory.Camera)
                {
                    folder = this.folders.FindFolderByCategory();
                    if (folder == null)
                    {
                        string dirName = folderPath;
                        string[] components = dirName.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                        // The path is split on backslashes and cut to its first three parts. For
                        // example, a path with the parts A, B, C, D becomes the root string
                        // followed by A, B and C joined with the separator string.
                        if (components.Length > 3)
                        {
                            dirName = StringTable.GetString(4224) + String.Join(StringTable.GetString(4106), components, 0, 3);
                        }
                        folder = this.folders.AddFolder(Path.GetFileName(dirName), dirName, category);
                    }
                }
                else
                {
                    // Every directory outside the camera category gets its own folder from
                    // GetOrAddFolder.
                    folder = this.folders.GetOrAddFolder(child, category);
                }

                IDeviceFileInfo[] tempChildren = this.manager.EnumerateFiles(folderPath, connPtr);
                foreach (IDeviceFileInfo tempChild in tempChildren)
                {
                    // A file is added only if it is not a folder, has the Read attribute, is
                    // longer than zero bytes and has a supported extension. Each added video is
                    // committed at once.
                    if (!tempChild.IsFolder &&
                        (tempChild.FileAttributes & FileAttribute.Read) == FileAttribute.Read)
                    {
                        if (tempChild.Length > 0)
                        {
                            if (IsSupportedFile(tempChild.Name))
                            {
                                Trace.WriteLine(StringTable.GetString(4652) + tempChild.Path);
                                IVideo newVideo = ((VideoFolder)folder).Videos.AddFromFile(tempChild, this.manager);
                                newVideo.AcceptChanges();
                            }
                        }
                    }
                }

                // An empty folder is discarded and a non-empty one committed. The shared camera
                // folder's count includes videos from earlier camera directories, so once it has
                // items it stays committed.
                if (((ICollection)folder.Items).Count > 0)
                {
                    folder.AcceptChanges();
                }
                else
                {
                    folder.RejectChanges();
                }
                ScanFolder(child.Path, connPtr);
            }
        }

        /// <summary>
        /// A name such as Clip.ABC gives ".ABC", which is trimmed to "abc" and lowered with the
        /// current culture. The result is true only if some entry equals "abc" exactly. A name with
        /// no extension gives an empty string.
        /// </summary>
        internal static bool IsSupportedFile(String name)
        {
            string fileType = Path.GetExtension(name).TrimStart(new char[] { '.' }).ToLower();
            return Array.Exists(SUPPORT_FORMATS, f => f == fileType);
        }

        /// <summary>
        /// Returns Camera when the path ends with the first marker string or contains either of the
        /// other two. These checks are case-sensitive, and any other path is None.
        /// </summary>
        private MediaFolderCategory GetFolderCategory(string path)
        {
            if (path.EndsWith(StringTable.GetString(4425)))
            {
                return MediaFolderCategory.Camera;
            }

            String dcimString = StringTable.GetString(4681);
            if (path.Contains(dcimString))
            {
                return MediaFolderCategory.Camera;
            }
            dcimString = StringTable.GetString(4712);
            if (path.Contains(dcimString))
            {
                return MediaFolderCategory.Camera;
            }

            return MediaFolderCategory.None;
        }

        public DeviceFileManager DeviceManager
        {
            get
            {
                return this.manager;
            }
        }

        public IVideoFolderList Folders
        {
            get
            {
                return this.folders;
            }
        }

        /// <summary>
        /// Recounts on every read by summing each folder's videos, and casts every entry to
        /// VideoFolder.
        /// </summary>
        public int VideoCount
        {
            get
            {
                int count = 0;
                foreach (VideoFolder folder in this.folders)
                {
                    count += folder.Videos.Count;
                }
                return count;
            }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get
            {
                return MobileSyncMethods.None;
            }
        }

        public MobileSyncSupports SyncSupports
        {
            get
            {
                return MobileSyncSupports.Read;
            }
        }

        public String[] SupportFileExtensions
        {
            get
            {
                return SUPPORT_FORMATS;
            }
        }

        /// <summary>
        /// Always null, because this provider supplies no encode parameters.
        /// </summary>
        public IEncodeParams EncodeParams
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

        public SyncState SyncState
        {
            get
            {
                return this.state;
            }
        }

        public int SyncVersion
        {
            get
            {
                return this.version;
            }
        }

        /// <summary>
        /// Always null, because favorite folders are not supported here.
        /// </summary>
        public IFavoriteFolders FavoriteFolders
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Both Save overloads throw NotSupportedException, which matches SyncSupports reporting
        /// Read only.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            throw new NotSupportedException();
        }
    }
}
