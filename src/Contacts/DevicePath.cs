/*
 * Splits a device path at its last and second-to-last separator, the string StringTable returns
 * for 4106, into file name, directory, parent path, parent name and grandparent path. The path
 * must contain at least one separator, since with none LastIndexOf gives -1 and the ParentPath
 * Substring call throws ArgumentOutOfRangeException.
 */
using System;
using System.Text;

namespace Contacts
{
    class DevicePath
    {
        public String Directory;

        public String ParentPath;

        public String FileName;

        public String ParentName;

        public String GrandParentPath;

        public DevicePath(String path)
        {
            FileName = path.Substring(path.LastIndexOf(StringTable.GetString(4106)) + 1);
            // Directory keeps the trailing separator and ParentPath drops it, so FullPath rebuilds
            // the input by joining Directory and FileName.
            Directory = path.Substring(0, path.LastIndexOf(StringTable.GetString(4106)) + 1);
            ParentPath = path.Substring(0, path.LastIndexOf(StringTable.GetString(4106)));
            ParentName = ParentPath.Substring(ParentPath.LastIndexOf(StringTable.GetString(4106)) + 1);
            GrandParentPath = ParentPath.Substring(0, ParentPath.LastIndexOf(StringTable.GetString(4106)) + 1);
        }

        public String FullPath
        {
            get
            {
                return Directory + FileName;
            }
        }

        public bool HasNoFileName
        {
            get
            {
                // True when the path ends in the separator.
                return FileName.Length == 0;
            }
        }
    }
}
