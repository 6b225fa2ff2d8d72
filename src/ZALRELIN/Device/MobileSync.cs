using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A list or manager whose data is read from and written to a device.
    /// </summary>
    public interface IMobileSync
    {
        SyncState SyncState { get; }

        MobileSyncSupports SyncSupports { get; }

        MobileSyncMethods SupportSyncMethods { get; }
    }

    /// <summary>
    /// Data that is loaded from the device. SyncVersion grows each time the data changes.
    /// </summary>
    public interface IMobileReadSync : IMobileSync
    {
        IAsyncTask Load(SyncCompletedHandler completed, object userState);

        int SyncVersion { get; }
    }

    /// <summary>
    /// Data whose changes are written back to the device.
    /// </summary>
    public interface IMobileWriteSync : IMobileSync
    {
        IAsyncTask Save(SyncCompletedHandler completed = null, object userState = null);
    }

    /// <summary>
    /// A list that is loaded and saved as a whole; the second Save reports each item as it is written.
    /// </summary>
    public interface IMobileListSync : IMobileSync, IMobileReadSync, IMobileWriteSync
    {
        IAsyncTask Save(SyncCompletedHandler completed, SyncItemCompletedHandler itemCompleted, object userState);
    }

    /// <summary>
    /// An item that is written to the device on its own.
    /// </summary>
    public interface IMobileItemSync
    {
        IAsyncTask Save(SyncItemCompletedHandler completed = null, object userState = null);
    }

    /// <summary>
    /// An object that takes over the values of another of its kind.
    /// </summary>
    public interface IMobileAssignable
    {
        void Assign(object source);
    }

    /// <summary>
    /// Writes are held from BeginTransaction on and sent in batches of BatchCount by Commit, or dropped by Rollback.
    /// </summary>
    public interface IMobileTransaction
    {
        int BatchCount { get; }

        bool BeginTransaction();

        void Rollback();

        IAsyncTask Commit(SyncCompletedHandler completed = null, object userState = null);
    }

    /// <summary>
    /// Where a list stands against the device. Callers name the same state in several ways; each
    /// other name is the value it stands for.
    /// </summary>
    public enum SyncState
    {
        /// <summary>Nothing read yet.</summary>
        None = 0,
        none = None, Idle = None, Unknown = None, Init = None, Uninit = None, Unload = None, Unloaded = None,
        NotLoad = None, NotLoaded = None, Never = None, NoSync = None, NotSync = None, unsync = None,
        Clean = None, Normal = None, Empty = None, NOP = None, NoData = None, NotExist = None, Unsupport = None,

        /// <summary>The data changed, here or on the device, and needs a sync.</summary>
        WaitForSync = 1,
        Pending = WaitForSync, SyncNeed = WaitForSync, OutOfSynchro = WaitForSync, FirstTimeCheckingSync = WaitForSync,
        Modified = WaitForSync, Changing = WaitForSync, UpdateSync = WaitForSync, NotCompleted = WaitForSync,
        TemporaryData = WaitForSync,

        /// <summary>Reading from the device.</summary>
        Loading = 2,
        LOADING = Loading, Load = Loading, Read = Loading, Downloading = Loading, Receiveing = Loading,
        Doing = Loading, Running = Loading, InProgress = Loading, Inprogress = Loading, Busy = Loading,

        /// <summary>Writing to the device.</summary>
        Saving = 3,
        Saveing = Saving, Write = Saving, Syncing = Saving, Synchronizing = Saving, sync = Saving, Sync = Saving,

        /// <summary>The data matches the device.</summary>
        Loaded = 4,
        LOADED = Loaded, FullLoaded = Loaded, UpToDate = Loaded, Received = Loaded, ReadComplete = Loaded,
        Opened = Loaded, Ready = Loaded, OK = Loaded, Synced = Loaded, Synchronized = Loaded, SyncSuccess = Loaded,
        Equal = Loaded, Completed = Loaded, completed = Loaded, Complete = Loaded, CompletedSuccessfully = Loaded,
        Done = Loaded, Finished = Loaded, Succeed = Loaded, Success = Loaded, Successed = Loaded,
        SuccessfulCompleted = Loaded,

        /// <summary>The last read or write failed.</summary>
        Error = 5,
        ERROR = Error, Failed = Error, failed = Error, Fail = Error, Failure = Error, Failured = Error,
        Faulted = Error, ErrorOccurred = Error, SyncError = Error, SyncFailed = Error, LoadError = Error,
        ReadWriteError = Error,

        /// <summary>The last read or write was cancelled.</summary>
        Cancelled = 6,
        Aborted = Cancelled,
    }

    /// <summary>
    /// What a list lets its callers do. Other names stand for the flags they mean.
    /// </summary>
    [Flags]
    public enum MobileSyncSupports
    {
        None = 0,
        NoSupports = None,

        /// <summary>The data can be read from the device.</summary>
        Read = 0x1,
        ReadSync = Read, Load = Read, LoadSupport = Read, Download = Read, Reload = Read,

        /// <summary>Changes can be written to the device.</summary>
        Write = 0x2,
        WriteSync = Write, Save = Write, SaveSupport = Write, Upload = Write, ListFileSave = Write,

        ReadWrite = Read | Write,
        ReadAndWrite = ReadWrite, Sync = ReadWrite, Synchronize = ReadWrite, SyncAll = ReadWrite,
        SYNC_ALL_ITEMS = ReadWrite, ListSync = ReadWrite, Support = ReadWrite,

        Add = 0x4,
        Change = 0x8,
        Remove = 0x10,
        InsertDelete = Add | Remove,
        Clear = 0x20,
        RemoveOnlyAdded = 0x40,
        RemindPCRemovedOnly = 0x80,

        /// <summary>Single items can be written on their own.</summary>
        SyncObject = 0x100,
        SYNC_ONE_ITEM = SyncObject,

        /// <summary>The list must be prepared (cleared or checked) before a save.</summary>
        PrepareSave = 0x200,
        CheckSave = PrepareSave,

        AutoLoad = 0x400,
        LoadIntId = 0x800,
        SyncVersion = 0x1000,
        Contents = 0x2000,
        DataStatistics = 0x4000,
        SyncInfo = 0x8000,
        Daemon = 0x10000,
        Settings = 0x20000,
        CriticalData = 0x40000,
        Music = 0x80000,
        Photo = 0x100000,
        ApplicationSyncSupported = 0x200000,
        Success = 0x400000,
        Failed = 0x800000,

        All = 0xFFFFFF & ~(Success | Failed),
    }

    /// <summary>
    /// How a list reads and writes. Other names stand for the flags they mean.
    /// </summary>
    [Flags]
    public enum MobileSyncMethods
    {
        None = 0,

        /// <summary>Read from the device.</summary>
        Load = 0x1,
        Read = Load, Pull = Load, ReadQuery = Load, ReadOnly = Load, ReadListSync = Load, PageSync = Load,

        /// <summary>The whole list is written at once.</summary>
        ListSave = 0x2,
        Save = ListSave, Write = ListSave, Push = ListSave, SaveAll = ListSave, WriteListSync = ListSave,
        SaveSync = ListSave, WriteToDevice = ListSave,

        /// <summary>Each item is written on its own.</summary>
        ItemSave = 0x4,
        ItemSync = ItemSave, Separate = ItemSave,

        /// <summary>Writes are grouped in an <see cref="IMobileTransaction"/>.</summary>
        Transaction = 0x8,
        Batch = Transaction,

        /// <summary>The write-mode bits: masked with this, a list's methods say whether it is saved whole or item by item.</summary>
        ItemAsBatch = ListSave | ItemSave,

        Sync = Load | ListSave,
        AllSync = Sync, PullPush = Sync, ReadAndWrite = Sync, RWSync = Sync, ListSync = Sync, TwoWay = Sync,

        Async = 0x20,
        Direct = 0x40,
        DirectAsync = Direct | Async,
        Reload = 0x80,
        Poll = 0x100,
        Backup = 0x200,
        Restore = 0x400,
        Compare = 0x800,
        Explicit = 0x1000,
        Implicit = 0x2000,
        FastAnchor = 0x4000,
        File = 0x8000,
        Serial = 0x10000,
        Incremental = 0x20000,
        Merge = 0x40000,
        Mirror = 0x80000,
        Replace = 0x100000,
        Proxy = 0x200000,
        OneWayFeeding = 0x400000,
        ManualSync = 0x800000,
        PCToDev = 0x1000000,
        WriteToDatabase = 0x2000000,
        WriteToNewLocation = 0x4000000,

        All = 0x7FFFFFF,
        ALL = All, Full = All,
    }

    /// <summary>
    /// How a device file is opened.
    /// </summary>
    [Flags]
    public enum FileStreamAccess
    {
        Read = 0x1,
        Write = 0x2,
        ReadWrite = Read | Write,
        Open = 0x4,
        OpenExisting = 0x8,
        Create = 0x10,
    }

    /// <summary>
    /// The kind of a contact account.
    /// </summary>
    public enum AccountKind
    {
        Normal,
        Special,
        Synced,
        Local,
        Phone,
    }
}
