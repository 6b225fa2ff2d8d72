using System;
using System.IO;
using System.Runtime.InteropServices;

namespace ShellExtLib
{
    /// <summary>
    /// Marks a class served through this library's class factory.
    /// </summary>
    [ComVisible(true)]
    public interface ICoClass
    {
    }

    /// <summary>
    /// The class-factory side of a registered coclass: server locks and instance creation.
    /// </summary>
    [ComVisible(false)]
    public interface ICCW
    {
        int IsReferenced(bool fLock);
        int CreateInstance([MarshalAs(UnmanagedType.Interface)] object pUnkOuter, Guid vIID, [MarshalAs(UnmanagedType.Interface)] out object ppv);
    }

    /// <summary>
    /// A CLSID as laid out in the registration structs.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ClassIdentifier
    {
        public Guid Value;
    }

    public interface InternalStreamFile
    {
        long SizeL { get; }
        bool IsValid { get; }
        bool CanRead { get; }
    }

    public interface InternalStreamFrom
    {
        System.Runtime.InteropServices.ComTypes.IStream AsStream(int grfMode);
    }

    public interface InternalStreamTo
    {
        System.Runtime.InteropServices.ComTypes.IStream AsStream(int grfMode);
    }

    public interface InternalFolderFrom
    {
        InternalStreamFrom GetFile(string name);
    }

    public interface InternalFolderTo
    {
        InternalStreamTo CreateFile(string name);
    }

    /// <summary>
    /// The file or folder behind a Simple* stream. fileinfo is a FileInfo for files and a
    /// DirectoryInfo for folders.
    /// </summary>
    public class InternalStreamBase : CCWUnknownBase
    {
        protected FileSystemInfo fileinfo;

        public InternalStreamBase(string fileName)
            : this(new FileInfo(fileName ?? string.Empty))
        {
        }

        public InternalStreamBase(FileSystemInfo info)
        {
            fileinfo = info;
        }

        /// <summary>
        /// A folder has no length and reports -1.
        /// </summary>
        public virtual long SizeL
        {
            get
            {
                FileInfo file = fileinfo as FileInfo;
                return file != null ? file.Length : -1;
            }
        }

        public virtual bool IsValid
        {
            get { return fileinfo.Exists; }
        }

        public virtual bool CanRead
        {
            get { return IsValid; }
        }
    }
}
