/*
 * Plain data shapes for installed applications. An ApplicationList wraps an array of Application
 * records, and each record carries package and display names, icon bytes, version, cache, data and
 * memory sizes, and a system flag. Each record also holds Permission key/value pairs and AppData
 * entries that pair a StoreMedium with a directory.
 */
using System;
using ZALRELIN.Device;

namespace MobileSync
{
    internal class ApplicationList
    {
        public Application[] Applications;
    }

    internal class Application : CategorizedMediaFile
    {
        public int Id;
        public string PackageName;
        public string DisplayName;
        public byte[] IconData;
        public string Version;
        public int VersionCode;
        public long CacheSize;
        public long DataSize;
        public long Memory;
        public bool IsSystem;
        public Permission[] Permissions;
        public AppData[] Appdatas;
    }

    internal class Permission
    {
        public string Key;
        public string Value;
    }

    internal class AppData : DataRecord
    {
        public StoreMedium StoreMedium;
        public string Directory;
    }
}
