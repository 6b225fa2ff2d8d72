using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Syromex.COM
{
    /// <summary>
    /// Lets a native holder ask whether a served object still lives and dispose it. IsAlive answers
    /// 0 (S_OK) while alive.
    /// </summary>
    [ComVisible(true)]
    [Guid("3C4C4614-EE1D-4db9-BC2D-A09746667975")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IComObjectAlive
    {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.Error)]
        int IsAlive();

        [DispId(2)]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        void Dispose();
    }

    /// <summary>
    /// Describes the file behind a stream source or storage. Its IID is not in this source.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IComStreamFileInfo
    {
        string Name { get; }
        string FullName { get; }
        string Extension { get; }
        long Length { get; }
        bool Exists { get; }
        DateTime CreationTime { get; }
        DateTime LastWriteTime { get; }
        bool IsVirtual { get; }
    }

    /// <summary>
    /// Hands out a new readable COM stream on every call.
    /// </summary>
    [ComVisible(true)]
    [Guid("905BFB89-B8E7-4697-9D69-1E1550413A30")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IComStreamSource
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        IStream OpenRead(int options);
    }

    /// <summary>
    /// Hands out a new writable COM stream on every call.
    /// </summary>
    [ComVisible(true)]
    [Guid("853B0356-7C37-4A8B-84C2-93B8B749E2D2")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IComStreamStorage
    {
        IStream Create(int options);
    }

    /// <summary>
    /// A folder of sources: the source for a name inside it.
    /// </summary>
    [ComVisible(true)]
    [Guid("07C1737E-9D4C-4c73-8F73-4CCB37709C92")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IComFileSource
    {
        IComStreamSource GetSource(string fileName);
    }

    /// <summary>
    /// A folder of storages: the storage for a name inside it. Its IID is not in this source.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IComFileStorage
    {
        IComStreamStorage GetStorage(string fileName);
    }

    /// <summary>
    /// A stream that moves data through native memory. Its IID is not in this source.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICOMStream
    {
        int Read(IntPtr buffer, int count);
        int Write(IntPtr buffer, int count);
        long Seek(long offset, SeekOrigin origin);
        void SetSize(long value);
        void Commit(int grfCommitFlags);
    }

    /// <summary>
    /// The standard COM class factory, in the form that ComObjectFactory implements.
    /// </summary>
    [ComImport]
    [Guid(COMNative.IID_IClassFactory)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IClassFactory
    {
        [PreserveSig]
        int CreateInstance([MarshalAs(UnmanagedType.Interface)] object pUnkOuter, Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppvObject);

        [PreserveSig]
        int LockServer(bool flock);
    }

    /// <summary>
    /// STATSTG flags for IStream.Stat.
    /// </summary>
    public static class StructDefine
    {
        public const int STATFLAG_NONAME = 1;
    }

    public static class IStreamHelper
    {
        /// <summary>
        /// Seeks a COM stream and returns the new position.
        /// </summary>
        public static unsafe long Seek(IStream stream, long offset, SeekOrigin origin)
        {
            long position = 0;
            stream.Seek(offset, (int)origin, (IntPtr)(&position));
            return position;
        }
    }
}
