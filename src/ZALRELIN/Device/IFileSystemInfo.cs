/*
 * Metadata shared by files and directories: full name and extension, settable creation, write and
 * access times and attributes, a flag marking virtual entries, and Refresh.
 */
using System;

namespace ZALRELIN.Device
{
    public interface IFileSystemInfo : IFileInfoExists, IFileInfoName, IFileInfoDelete
    {
        string FullName { get; }

        string Extension { get; }

        DateTime CreationTime { get; set; }

        DateTime LastWriteTime { get; set; }

        DateTime LastAccessTime { get; set; }

        System.IO.FileAttributes Attributes { get; set; }

        bool IsVirtual { get; }

        void Refresh();
    }
}
