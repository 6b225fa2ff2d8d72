/*
 * Defines a read-mostly view of an archive entry: its names, existence, nesting depth, creation
 * time and deletion.
 */
using System;

using ICSharpCode.SharpZipLib.Zip;

namespace ZALRELIN.Device.Backup.Archive
{
    public interface IArchiveFileSystemInfo
    {
        string Name { get; }
        string FullName { get; }
        string Extension { get; }

        DateTime CreationTime { get; set; }

        bool Exists { get; }

        int Depth { get; }

        void Delete();
    }
}
