using System;
using System.IO;
using ZALRELIN.Device;

namespace App.Contacts
{
    /// <summary>
    /// The storage of a backup: the backup folder on this computer, read as the phone's memory. It
    /// has no card, and nothing is ever mounted or unmounted.
    /// </summary>
    internal class BackupStorageInfos : ReadSyncBase, IStorageSpaceInfos
    {
        private BackupMobileDevice device;
        private FolderSpace memory;

        public BackupStorageInfos(BackupMobileDevice device)
        {
            this.device = device;
        }

        public event EventHandler MountedChanged { add { } remove { } }

        /// <summary>
        /// Null until a load has measured the folder.
        /// </summary>
        public IStorageSpaceInfo Memory
        {
            get { return memory; }
        }

        public IStorageSpaceInfo Card
        {
            get { return null; }
        }

        public IStorageSpaceInfo ExternalCard
        {
            get { return null; }
        }

        protected override bool RunSync(AsyncTask task, object userState)
        {
            DirectoryInfo folder = new DirectoryInfo(device.BackupInfo.FilePath);
            if (!folder.Exists)
                return false;
            long used = 0;
            foreach (FileInfo file in folder.GetFiles("*", SearchOption.AllDirectories))
                used += file.Length;
            memory = new FolderSpace(folder.FullName, used);
            return true;
        }

        private class FolderSpace : IStorageSpaceInfo
        {
            private readonly string root;
            private readonly long used;

            public FolderSpace(string root, long used)
            {
                this.root = root;
                this.used = used;
            }

            public long Total { get { return used; } }
            public long Available { get { return 0; } }
            public long Used { get { return used; } }
            public StoreMedium StoreMedium { get { return StoreMedium.Memory; } }
            public string RootPath { get { return root; } }
            public StorageMountState MountState { get { return StorageMountState.Mounted; } }
            public bool CanWrite { get { return false; } }
        }
    }
}
