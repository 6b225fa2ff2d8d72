/*
 * Adapts three kinds of device listing records into one read-only IDeviceFileInfo view. Each
 * constructor turns three bits of the source's attribute word into FileAttribute flags and
 * rebuilds a local DateTime from a high/low FILETIME pair. It also stores the parent path and the
 * name. The properties only return these stored values. Only the first constructor copies a
 * length; the other two mark the entry as a folder and set the child-folder flag.
 */
using System;
using ZALRELIN.Device;

namespace Contacts
{
    class DeviceFileInfo : IDeviceFileInfo
    {
        string name;
        string path;
        /// <summary>
        /// Starts empty so each constructor ORs in only the flags whose bits are set.
        /// </summary>
        FileAttribute attributes = 0;
        long length;
        DateTime lastModify;
        bool isFolder;
        bool hasChildFold;

        public DeviceFileInfo(ContentMetadata fof, string parent)
        {
            // Bits 0x100, 0x200 and 0x400 map to Read, Hidden and Directory, so a word of 0x500
            // gives Read | Directory; all other bits are ignored.
            if ((fof.Attributes & 0x100) != 0)
            {
                attributes |= FileAttribute.Read;
            }
            if ((fof.Attributes & 0x200) != 0)
            {
                attributes |= FileAttribute.Hidden;
            }
            if ((fof.Attributes & 0x400) != 0)
            {
                attributes |= FileAttribute.Directory;
            }
            this.path = parent;
            this.name = fof.Name;
            this.length = fof.Length;
            // Builds the 64-bit count by moving the high half into the upper 32 bits and filling
            // the lower ones with the masked low half, so high 1 and low 5 give 0x100000005. The
            // mask stops a negative low value from sign-extending over the high half. FromFileTime
            // reads the count as 100-nanosecond ticks since 1601 UTC and returns local time.
            long fileTime = ((long)fof.LastWriteTime.dwHighDateTime) << 32;
            fileTime |= (fof.LastWriteTime.dwLowDateTime & 0xFFFFFFFF);
            this.lastModify = DateTime.FromFileTime(fileTime);
        }

        /// <summary>
        /// Builds a folder entry from a find record. Length stays 0, and the caller's que flag sets
        /// HasChildFolder.
        /// </summary>
        public DeviceFileInfo(NativeFindInfo fof, string parent, bool que)
        {
            if ((fof.Attributes & 0x100) != 0)
            {
                attributes |= FileAttribute.Read;
            }
            if ((fof.Attributes & 0x200) != 0)
            {
                attributes |= FileAttribute.Hidden;
            }
            if ((fof.Attributes & 0x400) != 0)
            {
                attributes |= FileAttribute.Directory;
            }
            this.path = parent;
            this.name = fof.FileName;
            this.length = 0;
            this.isFolder = true;
            long fileTime = ((long)fof.LastWriteTime.dwHighDateTime) << 32;
            fileTime |= (fof.LastWriteTime.dwLowDateTime & 0xFFFFFFFF);
            this.lastModify = DateTime.FromFileTime(fileTime);
            this.hasChildFold = que;
        }

        public DeviceFileInfo(RemoteFileInfo fof, string parent)
        {
            if ((fof.Attributes & 0x100) != 0)
            {
                attributes |= FileAttribute.Read;
            }
            if ((fof.Attributes & 0x200) != 0)
            {
                attributes |= FileAttribute.Hidden;
            }
            if ((fof.Attributes & 0x400) != 0)
            {
                attributes |= FileAttribute.Directory;
            }
            this.path = parent;
            this.name = fof.Name;
            this.length = 0;
            this.isFolder = true;
            // Here the stored last-write time comes from the record's creation time. Any positive
            // Reserved1 marks the entry as having child folders.
            long fileTime = ((long)fof.CreationTime.dwHighDateTime) << 32 ;
            fileTime |= (fof.CreationTime.dwLowDateTime & 0xFFFFFFFF);
            this.lastModify = DateTime.FromFileTime(fileTime);
            this.hasChildFold = fof.Reserved1 > 0;
        }

        #region IDeviceFileInfo 成员

        public FileAttribute FileAttributes
        {
            get { return attributes; }
        }

        public string Path
        {
            get { return path; }
        }

        public string Name
        {
            get { return name; }
        }

        public long Length
        {
            get { return length; }
        }

        public DateTime LastWriteTime
        {
            get { return lastModify; }
        }

        public DateTime CreationTime
        {
            // No creation time is kept, so this is always DateTime.MinValue.
            get { return DateTime.MinValue; }
        }

        public string ShortCutPath
        {
            get { return path; }
        }

        public bool IsFolder
        {
            get { return this.isFolder; }
        }

        public bool HasChildFolder
        {
            get { return this.hasChildFold; }
        }
        #endregion
    }
}
