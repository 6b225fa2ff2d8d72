/*
 * Declares the contracts that the device and media code share: interfaces for a connected device,
 * its media library and sync callbacks, enums of numeric codes, and structs and a COM interface
 * set out for native interop. Nothing here has a method body, so the file fixes only names,
 * signatures and numeric values. Several enums give more than one name to the same number, so a
 * value alone cannot tell which name was meant. Field order and marshalling attributes in the
 * structs set their native memory layout, and the method order of the COM interface sets which
 * native slot each call reaches.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using ZALRELIN.Device;
using ZALRELIN.Serialization;

namespace App.Media
{
    /// <summary>
    /// Extends IDisposable, so an instance can be held in a using block. The file session and
    /// backup source it exposes are separate interfaces, and IMediaSource is itself disposable.
    /// </summary>
    internal interface DeviceDescriptor : IDisposable
    {
        void SetParentWindow(IntPtr handle);
        bool EnsureBackupReady();
        bool LogPsn();
        void RefreshDeviceXml();
        void EnterSyncLock();
        NSDictionary BuildInfoDictionary(string domain);
        void ExitSyncLock();

        string CacheKey { get; }
        string DeviceName { get; set; }
        string Vendor { get; }
        string ProductType { get; }
        string DisplayModel { get; }
        int FormatVersion { get; }
        int MinorVersion { get; }
        string Udid { get; }
        Version FirmwareVersion { get; }
        bool IsSupported { get; }
        string Passcode { get; }
        string Password { get; }
        IFileAccess FileSession { get; }
        IMediaSource BackupSource { get; }
        NSDictionary Summary { get; }
        DeviceCapability DataKind { get; }
    }

    internal enum TransferStep
    {
        /// <summary>
        /// Values run from 0 to 7 in declaration order, so inserting a member shifts every later
        /// value.
        /// </summary>
        Step0, Step1, Step2, Step3, Step4, Step5, Step6, Step7
    }

    /// <summary>
    /// The uint base is required because GenericRead is 0x80000000, which is above int.MaxValue.
    /// </summary>
    [Flags]
    internal enum FileAccessRights : uint
    {
        /// <summary>
        /// Some names share a value: FileAddFile and FileWriteData are both 0x2, and three names
        /// are 0x4. Enum.ToString then picks one of the shared names, so the printed name may
        /// differ from the one written in code.
        /// </summary>
        Delete = 0x10000, FileAddFile = 0x00000002, FileAddSubdirectory = 0x00000004, FileAllAccess = 0x001F01FF,
        FileAppendData = 0x00000004, FileCreatePipeInstance = 0x00000004, FileDeleteChild = 0x00000040, FileExecute = 0x00000020,
        FileGenericExecute = 0x001200A0, FileGenericRead = 0x00120089, FileGenericWrite = 0x00120112, FileReadAttributes = 0x00000080,
        FileReadData = 0x00000001, FileReadEa = 0x00000008, FileTraverse = 0x00000020, FileWriteAttributes = 0x00000100,
        FileWriteData = 0x00000002, FileWriteEa = 0x00000010, GenericAll = 0x10000000, GenericExecute = 0x20000000,
        GenericRead = 0x80000000, GenericWrite = 0x40000000, ReadControl = 0x00020000, SpecificRightsAll = 0x0000ffff,
        StandardRightsAll = 0x001F0000, StandardRightsExecute = 0x00020000, StandardRightsRead = 0x00020000, StandardRightsRequired = 0x000F0000,
        StandardRightsWrite = 0x00020000, Synchronize = 0x00100000, WriteDac = 0x00040000, WriteOwner = 0x00080000 
    }

    internal interface IPlaylistInfo
    {
        long Id { get; }
        string Path { get; }
        string Title { get; }
        DateTime DateAdded { get; }
        DateTime DateModified { get; }
        byte[] Artwork { get; }
        byte[] Thumbnail { get; }
        bool IsRepeating { get; }
        bool IsCompressed { get; }
        bool IsLocked { get; }
        int PlayOrder { get; }
        bool Shuffled { get; }
        bool ShuffleItems { get; }
        ItemAction Playlist { get; }
        long PositionEnd { get; }
    }

    internal interface IProgressReporter
    {
        void ReportProgress(int percent);

        int LastPercent { get; }
    }

    /// <summary>
    /// Has no Flags attribute, so a combined value such as Audio | Video (3) prints as the number 3
    /// and not as a list of names.
    /// </summary>
    internal enum FileMediaKind
    {
        /// <summary>
        /// Photo and Text are set explicitly, so 3 has no name.
        /// </summary>
        None, Audio, Video, Photo = 4, Text = 8, RingTone = 16
    }

    /// <summary>
    /// The second group reuses the numbers of the first: RdOnly equals CreateNew (1) and WrOnly
    /// equals OpenExisting (3). A test against one name is therefore also true for its twin.
    /// </summary>
    internal enum FileOpenMode
    {
        None, CreateNew, CreateAlways, OpenExisting, TruncateExisting = 5,
        /// <summary>The device's file open modes: read, read-write, write (truncating), read-append.</summary>
        RdOnly = 1, Rdwr = 2, WrOnly = 3, RdAppend = 6
    }

    internal enum DeviceKind
    {
        None, Kind1, Kind2, Kind3, Kind4, Kind5, Kind6
    }

    internal enum ProcessStage
    {
        Stage0, Stage1, Stage2
    }

    /// <summary>
    /// Each member is a single bit, so values combine. For example, File2 | Lock is 0x101, and
    /// HasFlag(Lock) is true for it.
    /// </summary>
    [Flags]
    internal enum EntryKind : int
    {
        File2 = 0x01, Directory2 = 0x02, Flag4 = 0x04, Flag8 = 0x08,
        Flag16 = 0x10, Flag32 = 0x20, Flag64 = 0x40, Flag128 = 0x80, Lock = 0x100
    }

    /// <summary>
    /// Low bits up to 0x4000 and high bits from 0x80000 up sit in the same enum. WriteThrough at
    /// 0x80000000 needs the uint base.
    /// </summary>
    [Flags]
    internal enum NativeFileFlags : uint
    {
        Archive = 0x00000020, Compressed = 0x00000800, Device = 0x00000040, Directory = 0x00000010,
        Encrypted = 0x00004000, Hidden = 0x00000002, Normal = 0x00000080, NotContentIndexed = 0x00002000,
        Offline = 0x00001000, ReadOnly = 0x00000001, ReparsePoint = 0x00000400, SparseFile = 0x00000200,
        System = 0x00000004, Temporary = 0x00000100, BackupSemantics = 0x02000000, DeleteOnClose = 0x04000000,
        FirstPipeInstance = 0x00080000, NoBuffering = 0x20000000, OpenNoRecall = 0x00100000, OpenReparsePoint = 0x00200000,
        Overlapped = 0x40000000, PosixSemantics = 0x01000000, RandomAccess = 0x10000000, SequentialScan = 0x08000000,
        WriteThrough = 0x80000000
    }

    internal interface INameResolver
    {
        int Resolve(string name);
    }

    internal interface IMediaSource : IStatusControl, IDisposable
    {
        /// <summary>
        /// These methods return success as a bool, and the out value is meaningful only when the
        /// result is true.
        /// </summary>
        bool TryGetTrackCount(out int count, AccessFlags kind);
        bool TryGetSizeAndReport(out long size, AccessFlags kind, ISyncCallback callback);
        bool ResetTracks(AccessFlags kind, ISyncCallback callback);
        MediaMetaInfo[] GetTracksByKind(AccessFlags kind);
        MediaMetaInfo FindTrackEntry(long id);
        bool UpdateTrack(MediaMetaInfo track, ISyncCallback callback);
        bool RemoveTrack(long id, ISyncCallback callback);
        bool SendArtwork(long id, IStreamStorage storage, int width, int height, ISyncCallback callback);
        bool ExportTrack(long id, IStreamStorage storage, ISyncCallback callback);
        /// <summary>
        /// The signatures let a caller get a new id from TryCreateTrackId and pass it as the
        /// trackId argument of ImportTrack.
        /// </summary>
        bool TryCreateTrackId(out long trackId, AccessFlags kind);
        bool ImportTrack(long trackId, string name, string path, IStreamSource source, AccessFlags kind, ISyncCallback callback);
        bool TryMapTrackId(long sourceId, AccessFlags kind, out long result);
        IPlaylistInfo[] GetPlaylists();
        IPlaylistInfo FindPlaylist(long id);
        long[] GetPlaylistTracks(long id, AccessFlags kind);
        bool TryCreatePlaylistId(out long id);
        bool CreatePlaylist(long id, string name, out IPlaylistInfo playlist, ISyncCallback callback);
        bool TryGetPlaylistTimestamp(long id, out long result);
        bool DeletePlaylist(long id, ISyncCallback callback);
        bool RenamePlaylist(long id, string name, ISyncCallback callback);
        bool SetPlaylistTimestamp(long id, long trackId, ISyncCallback callback);
        bool AddTrackToPlaylist(long id, long trackId, ISyncCallback callback);
        AccessFlags DetectDeviceKinds();
        void Pause();
        void Resume();

        /// <summary>True while work of the current batch waits for the outermost Stop.</summary>
        bool IsActive { get; }
        MobileSyncMethods SyncMethods { get; }
        MobileSyncSupports SupportedSyncModes { get; }
    }

    internal enum CipherKeyType
    {
        /// <summary>
        /// 0x3e8 is 1000 in decimal.
        /// </summary>
        Standard = 0x1, Extended = 0x3e8
    }

    internal interface Candidate
    {
        string SortName { get; set; }
    }

    internal enum ItemAction
    {
        /// <summary>
        /// Members without an explicit value count up from the one before: after Folder = 2, Share
        /// is 3, Action4 is 4 and Read is 5. Values 1 and 8 to 10 have no name. Each ActionNNN name
        /// equals its decimal value; for example, 0xC9 is 201.
        /// </summary>
        Action0, Folder = 2, Share, Action4, Read,
        Action6, Action7, Execute = 0x0B, Action26 = 0x1A, Create = 0x22,
        Action204 = 0xCC, Action203 = 0xCB, Action201 = 0xC9, Action206 = 0xCE
    }

    internal enum OpenDisposition
    {
        /// <summary>
        /// Uses the same numbers as CreateNew through TruncateExisting in FileOpenMode. The value 4
        /// is unnamed here.
        /// </summary>
        CreateNew = 0x1, CreateAlways = 0x2, OpenExisting = 0x3, TruncateExisting = 0x5
    }

    internal enum AccessMode3
    {
        Mode1 = 0x1, Mode6 = 0x6
    }

    internal enum DeviceCapability
    {
        /// <summary>
        /// Media and IsSupported are the same value, 4, so a check for either one matches both.
        /// </summary>
        Capability1 = 0x1, Capability2 = 0x2, IsSupported = 0x4,
        /// <summary>A media library that this program supports.</summary>
        Media = IsSupported
    }

    /// <summary>
    /// Inherits ReportProgress and LastPercent, so any implementation also tracks a percentage.
    /// </summary>
    internal interface ISyncCallback : IProgressReporter
    {
        void NotifyComplete();

        bool IsCancelled { get; }
        object SyncRoot2 { get; }
        string ErrorText { get; set; }
        int ErrorCode { get; set; }
        SyncResult Result { get; set; }
    }

    /// <summary>
    /// ComImport with this Guid binds the interface to a native object through QueryInterface.
    /// InterfaceIsIUnknown means calls go through vtable slots in declaration order, so reordering
    /// the methods makes calls reach the wrong native function.
    /// </summary>
    [ComImport]
    [Guid("8DA284E6-E1F7-4a32-A328-C48C045DF474")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IFileStore
    {
        /// <summary>
        /// PreserveSig makes each call return the native HRESULT as an int and not throw on
        /// failure, so callers must check the result. The byte count is passed separately because
        /// the LPArray marshaller does not send the array length.
        /// </summary>
        [PreserveSig]
        int Read([MarshalAs(UnmanagedType.LPArray)] byte[] buffer, long size);

        [PreserveSig]
        int Open([MarshalAs(UnmanagedType.LPStr)] string path);

        [PreserveSig]
        int Create([MarshalAs(UnmanagedType.LPStr)] string path);

        [PreserveSig]
        int GetSize(out long size);

        [PreserveSig]
        int Write([MarshalAs(UnmanagedType.LPArray)] byte[] buffer, long size);
    }

    /// <summary>
    /// Fields are marshalled in declaration order with default sequential layout, so reordering
    /// them changes the native layout. DataBuffer is pointer-sized, so the
    /// struct is larger in a 64-bit process than in a 32-bit one, and any size taken from it
    /// differs by process bitness.
    /// </summary>
    internal struct ScsiRequestLayout
    {
        public ushort Length;
        public byte ScsiStatus;
        public byte PathId;
        public byte TargetId;
        public byte Lun;
        public byte CdbLength;
        public byte SenseInfoLength;
        public byte DataIn;
        public uint DataTransferLength;
        public uint TimeOutValue;
        public IntPtr DataBuffer;
        public uint SenseInfoOffset;
        /// <summary>
        /// ByValArray with SizeConst 16 means the managed Cdb array must hold exactly 16 bytes when
        /// the struct is marshalled. An array of another length causes marshalling to fail.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] Cdb;
    }

    internal struct ScsiRequest
    {
        public ScsiRequestLayout PassThrough;
        /// <summary>
        /// The buffer holds 255 bytes, which is the largest count the byte-typed SenseInfoLength
        /// can express. Marshal.OffsetOf on this field gives the byte position of the sense data
        /// within the whole request.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
        public byte[] SenseBuffer;
    }

    internal struct StorageDeviceDescriptor
    {
        public FeatureFlags Features;
        public UInt32 Count;
        public UInt32 Size;
    }

    internal struct DirectoryEntryInfo
    {
        /// <summary>
        /// ByValTStr embeds the string inline as 0x130 (304) characters. With the default ANSI
        /// marshalling, a longer name is cut to 303 characters plus a terminating null.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 0x130)]
        public string Name;
        public Int32 Attributes;
        public Int32 Mode;
        public UInt64 Size;
    }

    internal struct ProductInfo
    {
        public UInt32 Flags;
        public float Version;
        /// <summary>
        /// Vendor and Product each hold at most 15 characters plus a terminator, and Description
        /// holds at most 255. Longer strings are truncated when marshalled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string Vendor;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string Product;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string Description;
    }
    
    /// <summary>
    /// Takes no arguments and returns nothing, so it fits any parameterless void method.
    /// </summary>
    internal delegate void VoidCallback();
}
