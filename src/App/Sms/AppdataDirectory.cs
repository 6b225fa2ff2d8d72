/*
 * Holds one app data directory as a data record with its path and storage medium, so DataItem can
 * track it. IAppdataDirectory exposes the path and medium along with the file manager given at
 * construction, which the owning collection shares among its entries.
 */
using ZALRELIN.Device;

namespace App.Sms
{
    internal class AppdataDirectory : DataItem<AppdataDirectory.AppdataDirectoryRecord>, IAppdataDirectory
    {
        internal class AppdataDirectoryRecord : DataRecord
        {
            public StoreMedium Medium;
            public string DirectoryPath;
        }

        private IFileManager mFileManager;
        internal AppdataDirectory(IFileManager fileManager, StoreMedium storeMedium, string directory)
        {
            mFileManager = fileManager;
            Record.Medium = storeMedium;
            Record.DirectoryPath = directory;
        }

        #region IAppdataDirectory Members
        public IFileManager FileManager
        {
            get { return mFileManager; }
        }

        public StoreMedium StoreMedium
        {
            get { return Record.Medium; }
        }

        public string Directory
        {
            get { return Record.DirectoryPath; }
        }
        #endregion

    }
}
