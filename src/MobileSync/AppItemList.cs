/*
 * Holds a device backup's apps as AppItem objects, saving and loading them as one ApplicationList
 * object through the device's internal file manager. A load clears the list, rebuilds one item per
 * stored record and raises lastAppId to the highest loaded Id. Add builds a new item under the
 * card root and numbers it from that counter. A sync accepts pending changes, gathers the records,
 * writes them back and marks the list done.
 */
using System.Collections.Generic;
using System.Text;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device;
namespace MobileSync
{
    /// <summary>
    /// The List information of apps in the device. 
    /// </summary>
    class AppItemList : DataItemListSyncBase<AppItem, IDeviceAppItem>, IAppItemList, IMobileListSync
    {
        /// <summary>
        /// Define the file that is used to save the app information on device.
        /// </summary>
        const string DeviceListFile = "Apps.list";
        const string DevicePath = "Apps";
        private AppManager appManager;
        /// <summary>
        /// This gives each new item the next Id, starting at 1 and kept above the ids of loaded
        /// items. It is never reset, not even when the list is cleared or reloaded.
        /// </summary>
        private int lastAppId;
        
        public AppItemList(AppManager appManager)
        {
            this.appManager = appManager;
        }

        /// <summary>
        /// AcceptChanges runs before GetRecords so pending edits are settled in the records
        /// written. The whole list is saved as one object under one key. Setting syncState to Done
        /// is what lets AppManager.PrepareSave skip a reload for a change.
        /// </summary>
        protected override bool ExecuteSync(AsyncTask task, object state)
        {
            ApplicationList data = new ApplicationList();
            this.AcceptChanges();
            data.Applications = this.GetRecords<Application>();
            appManager.Device.FileManagerInternal.SaveObject(StringTable.GetString(33), data);
            syncState = SyncState.Done;
            return true;
        }

        /// <summary>
        /// ListClear runs first, so a load replaces the list rather than merging into it. A missing
        /// object or a null Applications array leaves the list empty and still returns true. Each
        /// item is accepted after it is added, so loaded apps start unchanged. For example, loaded
        /// Ids 3, 7 and 5 leave lastAppId at 7 if it was lower, so the next Add gets 8.
        /// </summary>
        protected override bool ExecuteLoad(AsyncTask task, object state)
        {
            this.ListClear();
            ApplicationList data = appManager.Device.FileManagerInternal.LoadObject<ApplicationList>(StringTable.GetString(33));

            if (data != null)
            {
                if (data.Applications != null)
                {
                    foreach (Application item in data.Applications)
                    {
                        AppItem application = new AppItem(appManager, item);
                        this.ListAdd(application);
                        application.AcceptChanges();
                        if (application.Id > lastAppId)
                            lastAppId = application.Id;
                    }
                }
            }
            return true;
        }

        #region IApplicationItemList methodology

        /// <summary>
        /// Only the file-name part of the given path is kept, with invalid characters replaced;
        /// C:\x\game.apk keeps just game.apk. That name is placed under the card root, in the same
        /// archive folder that IsInstalled checks. The Id is assigned after the item joins the
        /// list, by pre-incrementing lastAppId, so the first Add on a fresh list gets 1.
        /// </summary>
        public IDeviceAppItem Add(string fileName)
        {
            fileName = PathUtils.ReplaceFileNameInvalidChars(Path.GetFileName(fileName));
            AppItem addItem = new AppItem(appManager, PathHelper.CombinePath(appManager.Device.StorageInfos.Card.RootPath, PathHelper.CombinePath(StringTable.GetString(52), fileName)));
            this.Add(addItem);
            addItem.Id = ++lastAppId;
            return addItem;
        }

        /// <summary>
        /// Answers by file name alone: it returns true only when the source is an IFileSystemInfo
        /// with a non-empty name and a file of that name exists in the app folder of the backup
        /// archive. The items in this list are not consulted.
        /// </summary>
        public bool IsInstalled(IStreamSource source)
        {
            IFileSystemInfo fileInfo = source as IFileSystemInfo;          
            if (fileInfo == null)
            {
                return false;
            }
            string fileName = fileInfo.Name;
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            return appManager.Device.BackupArchive.GetFileInfo(PathHelper.CombinePath(StringTable.GetString(52), fileName)).Exists;
        }

        /// <summary>
        /// Scans the whole list with ordinal, case-sensitive string equality and returns the last
        /// match, or null when nothing matches.
        /// </summary>
        public IDeviceAppItem Find(string packageName)
        {
            IDeviceAppItem result = null;
            foreach (IDeviceAppItem item in this)
            {
                if (item.PackageName == packageName)
                {
                    result = item;
                }
            }
            return result;
        }

        #endregion

        #region IApplicationItemList Members

        /// <summary>
        /// The archive keeps one list of apps, so every kind of load reads that list.
        /// </summary>
        IAsyncTask IAppItemList.Load(AppsLoadFlags methods, SyncCompletedHandler completed, object userState)
        {
            return this.Load(completed, userState);
        }

        /// <summary>
        /// These explicit IAppItemList members only forward to the base list.
        /// </summary>
        void IAppItemList.Clear()
        {
            base.Clear();
        }

        bool IAppItemList.Remove(IDeviceAppItem item)
        {
            return base.Remove(item);
        }

        void IAppItemList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        IDeviceAppItem IAppItemList.this[int index]
        {
            get { return base[index]; }
        }

        #endregion
    }
}
