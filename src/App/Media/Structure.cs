/*
 * Declares shared types for the media code: a connection kind, a uint-backed flag set, refresh and
 * file-access contracts, a marshalled device record, two delegates and a COM interface to a native
 * device. The interop attributes decide how data crosses into native code. Strings travel as
 * BSTRs, byte arrays travel as pointers to their first element, and each native method returns its
 * status as an int instead of throwing. ConnectCallback takes a ConnectionType as its last
 * argument, which links the enum to the native connect signature.
 */
using System;
using System.IO;
using System.Drawing;
using System.Data.SQLite;
using System.ComponentModel;
using System.Runtime.InteropServices;

using ZALRELIN.Device;

namespace App.Media
{
    /// <summary>
    /// The members have explicit values 0 and 1, so their order in the source does not change what
    /// is passed across the interop boundary.
    /// </summary>
    internal enum ConnectionType
    {
        Primary = 0,
        Secondary = 1,
    }

    /// <summary>
    /// Each member's value equals the number in its name, so members can be reordered in the source
    /// without changing any stored or passed value. The underlying type is uint.
    /// </summary>
    [Flags]
    internal enum FeatureFlags : uint
    {
        Option50 = 50,
        Option41 = 41,
        Option1 = 1,
        Option42 = 42,
        Option2 = 2,
        Option3 = 3,
        Option48 = 48,
        Option4 = 4,
        Option5 = 5,
        Option6 = 6,
        Option53 = 53,
        Option54 = 54,
        Option7 = 7,
        Option8 = 8,
        Option51 = 51,
        Option9 = 9,
        Option52 = 52,
        Option10 = 10,
        Option11 = 11,
        Option47 = 47,
        Option57 = 57,
        Option12 = 12,
        Option45 = 45,
        Option13 = 13,
        Option14 = 14,
        Option43 = 43,
        Option15 = 15,
        Option16 = 16,
        Option17 = 17,
        Option18 = 18,
        Option19 = 19,
        Option20 = 20,
        Option40 = 40,
        Option21 = 21,
        Option22 = 22,
        Option23 = 23,
        Option39 = 39,
        Option24 = 24,
        Option25 = 25,
        Option28 = 28,
        Option55 = 55,
        Option26 = 26,
        Option27 = 27,
        Option49 = 49,
        Option46 = 46,
        Option29 = 29,
        Option30 = 30,
        Option31 = 31,
        Option32 = 32,
        Option56 = 56,
        Option33 = 33,
        Option34 = 34,
        Option44 = 44,
        Option35 = 35,
        Option36 = 36,
        Option37 = 37,
        Option38 = 38,
    }

    /// <summary>
    /// A single-method contract that IDeviceOperation also inherits.
    /// </summary>
    internal interface IRefreshable
    {
        void Refresh();
    }

    /// <summary>
    /// Inherits IDisposable, so whoever obtains an implementation owns it and should dispose it
    /// when finished.
    /// </summary>
    internal interface IFileAccess : IDisposable
    {
        /// <summary>
        /// The out record comes before the path, unlike the usual Try pattern. Callers should read
        /// the record only when the call returns true.
        /// </summary>
        bool TryGetFile(out TrackRecord record, string path);
        Stream OpenStream(string path, FileOpenMode mode);
        /// <summary>
        /// Adds an offset and a length to OpenStream, both as long, so a caller can address a slice
        /// of a file larger than 2 GB.
        /// </summary>
        Stream OpenStreamRange(string path, FileOpenMode mode, long offset, long length);
        Stream OpenWrite(string path);
        string[] ListFiles(string directory);
        string[] ListDirectories(string directory);
        string[] ListFilesFiltered(string directory, EntryKind kind);
        bool FileExists(string path);
        bool DirectoryExists(string path);
        bool PathExists(string path);
        bool DeleteFile(string path);
        bool DeleteDirectory(string path);
        bool RenameFile(string path, string newName);
    }

    /// <summary>
    /// Marked as a plain struct with BStr string fields, so when it is marshalled each string
    /// becomes a COM BSTR. The numeric fields keep their declared sizes.
    /// </summary>
    internal struct DeviceInfo2
    {
        public uint Flags;
        public uint Mask;
        public long Size;
        [MarshalAs(UnmanagedType.BStr)]
        public string Name;
        [MarshalAs(UnmanagedType.BStr)]
        public string Path;
        [MarshalAs(UnmanagedType.BStr)]
        public string Description;
    }

    internal delegate void StatusChangedHandler(object sender, SyncingEventArgs args);

    /// <summary>
    /// Receives a raw IntPtr and a COM interface object, so the handler must not assume either is a
    /// managed object it owns.
    /// </summary>
    internal delegate void ConnectCallback(IntPtr devAcess, [MarshalAs(UnmanagedType.BStr)] string psn,
                                [MarshalAs(UnmanagedType.Interface)] object pInOutReceiver, ConnectionType connType);

    /// <summary>
    /// ComImport with InterfaceIsIUnknown maps each method to a vtable slot in declaration order
    /// after the IUnknown methods. Reordering, inserting or removing a method here shifts every
    /// later slot and calls the wrong native function.
    /// </summary>
    [ComImport, Guid("43710BF4-1932-4D5B-A3EB-786E7B9CC3C8"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface INativeDevice
    {
        /// <summary>
        /// PreserveSig makes the raw HRESULT come back as the int return value instead of being
        /// turned into an exception, so each caller must check it.
        /// </summary>
        [PreserveSig()]
        int GetConnectionCount(out int count);
        /// <summary>
        /// LPArray passes a pointer to the array's first byte. The separate size argument tells
        /// native code how many bytes it may touch, so it must not exceed buffer.Length.
        /// </summary>
        [PreserveSig]
        int WriteBuffer([MarshalAs(UnmanagedType.LPArray)] byte[] buffer,
                                            int size);
        [PreserveSig]
        int ReadBuffer([MarshalAs(UnmanagedType.LPArray)] byte[] buffer,
                                                int size);
        [PreserveSig]
        int SendBuffer([MarshalAs(UnmanagedType.LPArray)] byte[] buffer,
                                                int size);
        [PreserveSig]
        int GetStatus(out int count);
        [PreserveSig]
        int GetMode(out int mode);
        [PreserveSig]
        int GetTimeout(out int timeout);
        [PreserveSig]
        int GetItemInfo(int index,
                                        out long id, out int handle);
        [PreserveSig]
        int SetItemInfo(long id,
                                                int handle, int value);
        [PreserveSig]
        int Remove(int handle);
        /// <summary>
        /// One call fills eight int outs and a BSTR out string. The interop marshaller converts the
        /// returned BSTR into a managed string.
        /// </summary>
        [PreserveSig]
        int QueryDetails(int handle, int kind,
                                            out int size, out int label, out int inode,
                                            out int block, out int type, out int state,
                                            out int flags, [MarshalAs(UnmanagedType.BStr)] out string text);
        [PreserveSig]
        int UpdateDetails(int handle, int kind, int size,
                                                int label, int inode, int block,
                                                int type, int state, int flags,
                                                [MarshalAs(UnmanagedType.BStr)] string text);
        [PreserveSig]
        int Close(int handle);
        [PreserveSig]
        int GetCapabilities(out int count);
        [PreserveSig]
        int GetPair(int index, out int kind,
                                            out int offset);
        [PreserveSig]
        int QueryDetailsById(long id, int kind,
                                                    out int size, out int label, out int inode,
                                                    out int block, out int type, out int state,
                                                    out int flags, [MarshalAs(UnmanagedType.BStr)] out string text);
        [PreserveSig]
        int Allocate(int key, int target,
                                                out int size);
        [PreserveSig]
        int SetLimit(int target, int offset);
        [PreserveSig]
        int Lookup(long id, out int key);
        [PreserveSig]
        int SetOptions(int target, int label);
        [PreserveSig]
        int Compute(int mode, int target,
                                                out int label);
    }
}
