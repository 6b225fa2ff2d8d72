/*
 * These types, nested in AppItem, hold the app-data directories of one app. Each AppdataDirectory
 * wraps an AppData record that holds a directory and a store medium, and it carries the file
 * manager it was made with. The list creates new entries from its owner's Storage. Its interface
 * members otherwise forward to the base list.
 */
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Device;

namespace MobileSync
{
    partial class AppItem
    {
        internal class AppdataDirectoryList : DataItemList<AppdataDirectory, IAppdataDirectory>, IAppdataDirectoryList
        {
            private AppItem owner;
            public AppdataDirectoryList(AppItem owner)
            {
                this.owner = owner;
            }
             #region IMobileAppDataList Members

            /// <summary>
            /// Clearing happens right away, and the returned task reports success whatever the list
            /// held.
            /// </summary>
            public IAsyncTask Clear(SyncCompletedHandler completed, object userState)
            {
                base.Clear();
                return new DummyAsyncTask(true, completed, userState);
            }

             #endregion

             #region IMobileAppDataList Members

            public IAppdataDirectory Add(string directory, StoreMedium storeMedium)
            {
                // Takes the owner's Storage at the time of the call, so the entry is tied to the
                // owner's device file manager as it is then.
                AppdataDirectory appdataDirectory = new AppdataDirectory(owner.Storage, directory, storeMedium);
                this.Add(appdataDirectory);
                return appdataDirectory;
            }

            #endregion

            #region IAppDataList Members

            bool IAppdataDirectoryList.Remove(IAppdataDirectory item)
            {
                return base.Remove(item);
            }

            void IAppdataDirectoryList.RemoveAt(int index)
            {
                base.RemoveAt(index);
            }

            IAppdataDirectory IAppdataDirectoryList.this[int index]
            {
                get
                {
                    return base[index];
                }
            }

            #endregion
        }

        internal class AppdataDirectory : DataItem<AppData>, IAppdataDirectory
        {
            private IFileManager fileManager;

            /// <summary>
            /// Both values go into the record here. The properties below only read them back and
            /// offer no setters.
            /// </summary>
            internal AppdataDirectory(IFileManager fileManager, string directory, StoreMedium storeMedium)
            {
                this.fileManager = fileManager;
                Record.Directory = directory;
                Record.StoreMedium = storeMedium;
            }

            public IFileManager FileManager
            {
                get { return fileManager; }
            }

            public StoreMedium StoreMedium
            {
                get { return Record.StoreMedium; }
            }

            public string Directory
            {
                get { return Record.Directory; }
            }
        }
    }
}
