/*
 * Keeps a local list of the phone's apps in step with the device over the manager's IQ packet
 * session. Loading pulls app info pages from the phone into the list. Saving pushes changed items
 * back, and IsInstalled asks the phone whether an APK's package is present. A List load streams
 * pages into OnAppsReceived, which also attaches data-directory entries to each app from optional
 * APK configs and storage probes. A Boot load queues two packets: one reads the list without data
 * paths, and one flags boot apps. SetBootAppFlag can only mark items already in the list, so the
 * list packet is added first.
 */
namespace App.Sms
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using ZALRELIN.Device;
    using ZALRELIN.Device.Android;
    using ZALRELIN.Device.Android.Protocols;
    using ZALRELIN.Device.Android.Protocols.Packets;

    internal class AppSyncList : DataItemList<AppItem, IDeviceAppItem>, IAppItemList
    {
        /// <summary>
        /// Supplies the session for every request, plus the device storage info and file manager
        /// used to probe data directories.
        /// </summary>
        private AppManager appManager;
        // Fields
        private SyncState state;

        // Methods
        internal AppSyncList(AppManager manager)
        {
            this.appManager = manager;
        }

        /// <summary>
        /// Returns the list to its unsynced, empty state.
        /// </summary>
        internal void ResetItems()
        {
            this.state = SyncState.Empty;
            base.ListClear();
        }

        public IDeviceAppItem Add(string fileName)
        {
            // Unlike items received from the device, this item is added through base.Add and
            // AcceptChanges is not called on it.
            AppItem item = new AppItem(appManager, fileName);
            base.Add(item);
            return item;
        }

        public IAsyncTask Load(AppsLoadFlags methods, SyncCompletedHandler completed, object userState)
        {
            // Both default overloads request pages of 20 items.
            const int pageSize = 20;
            return BeginDownload(pageSize, methods, null, completed, userState);
        }

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            const int pageSize = 20;
            return BeginDownload(pageSize, AppsLoadFlags.List, null, callback, userState);
        }

        public IAsyncTask Load(int pageSize, SyncPageReadHandler pageComplated, SyncCompletedHandler callback, object userState)
        {
            return BeginDownload(pageSize, AppsLoadFlags.List, pageComplated, callback, userState);
        }

        private IAsyncTask BeginDownload(int pageSize, AppsLoadFlags methods, SyncPageReadHandler pagecallback, SyncCompletedHandler callback, object userState)
        {
            // Only List and Boot are handled, and any other value throws, so a caller cannot ask
            // for both in one call.
            switch (methods)
            {
                case AppsLoadFlags.List:
                    {
                        state = SyncState.Downloading;
                        // Each reply page goes to OnAppsReceived, while pagecallback and callback
                        // are handed to the request so the caller hears about pages and
                        // completion.
                        IAsyncTask task = AppRequests.ReadAppInfo(appManager.Session, pageSize, new IQResponseEventHandler(OnAppsReceived), pagecallback, callback, userState);
                        return task;
                    }
                case AppsLoadFlags.Boot:
                    {
                        // This branch leaves state unchanged at start, so state only moves when
                        // the two handlers below run.
                        PagedSyncTask comTask = new PagedSyncTask(appManager.Session, null, callback, userState);

                        AppInfoQuery query = new AppInfoQuery(MediaAction.read, pageSize, true);
                        IQPacket packet = new IQPacket(IQPacketType.get, query);

                        // The plain list read uses OnAppsReceivedOnlyBoot, which skips the
                        // data-path probing done by OnAppsReceived.
                        comTask.AddPacket(packet,
                            OnAppsReceivedOnlyBoot, userState);

                        AppInfoQuery infoQuery = new AppInfoQuery(MediaAction.bootapp, pageSize, true);
                        IQPacket packetBoot = new IQPacket(IQPacketType.get, infoQuery);

                        // The boot reply only sets flags on items already filled in by the packet
                        // above.
                        comTask.AddPacket(packetBoot,
                            OnAppsReceivedBootFields, userState);

                        comTask.Start();

                        return comTask;
                    }
                default:
                    throw new ArgumentOutOfRangeException("methods");
            }
        }

        IDeviceAppItem IAppItemList.Find(string packageName)
        {
            return FindByPackageName(packageName);
        }

        public AppItem FindByPackageName(string packageName)
        {
            foreach (AppItem item in this)
            {
                // The match ignores case and returns the first hit, or null when none matches;
                // SetBootAppFlag, by contrast, compares names exactly.
                if (String.Compare(item.PackageName, packageName, true) == 0)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// The interface members below forward to the base list, so an interface caller gets the
        /// same behaviour as a direct call.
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
            get
            {
                return base[index];
            }
        }

        #region Async callback
        void OnAppsReceived(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                // Clearing on the first page makes a reload replace the old list rather than
                // append to it.
                if (e.IsFirstPage)
                {
                    //清除上次列表
                    base.ListClear();
                }

                AppResponse response = e.GetResponse<AppResponse>();

                // The configs are loaded again for every page, and the result decides whether a
                // per-app config lookup is tried.
                bool hasConfigLoad = ApkConfigs.GetInstance().Load();

                if (response.items != null)
                {
                    foreach (var appinfo in response.items)
                    {
                        AppItem item = new AppItem(appManager, appinfo);

                        if (hasConfigLoad)
                        {
                            // The lookup uses package and version, so a config for another version
                            // of the same package does not match.
                            var config = ApkConfigs.GetInstance().Search(item.PackageName, item.Version);
                            if (config != null)
                            {
                                // Only configured paths found on some medium are added, so an app
                                // with a config whose paths all miss ends up with no data entries.
                                foreach (var path in config.AppDataPathList)
                                {
                                    StoreMedium medium = GuessDataPathExistsMedium(item, path);
                                    if (medium != StoreMedium.Unknown)
                                    {
                                        var data = item.AppdataList.Add(path.Path, medium);
                                    }
                                }
                            }
                            else
                            {
                                // Without a matching config, the data entry falls back to the
                                // internal path, e.g. package com.example.x gives
                                // /data/data/com.example.x/ on Memory.
                                var data = item.AppdataList.Add(
                                    String.Format(@"/data/data/{0}/", item.PackageName),
                                    StoreMedium.Memory);
                            }
                        }
                        else
                        {
                            var data = item.AppdataList.Add(
                                String.Format(@"/data/data/{0}/", item.PackageName),
                                StoreMedium.Memory);
                        }

                        base.ListAdd(item);
                        // Called after the add so the item received from the device starts with
                        // its changes accepted.
                        item.AcceptChanges();
                    }
                }

                // Middle pages leave state as Downloading.
                if (e.IsLastPage)
                {
                    this.state = SyncState.OK;
                }
            }
            else
            {
                // Failed is not final: a later page that is a last page still sets OK.
                this.state = SyncState.Failed;
            }
        }

        /// <summary>
        /// Same paging and clearing rules as OnAppsReceived, but items get no data-directory
        /// entries.
        /// </summary>
        void OnAppsReceivedOnlyBoot(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                if (e.IsFirstPage)
                {
                    //清除上次列表
                    base.ListClear();
                }

                AppResponse response = e.GetResponse<AppResponse>();

                if (response.items != null)
                {
                    foreach (var appinfo in response.items)
                    {
                        AppItem item = new AppItem(appManager, appinfo);
                        base.ListAdd(item);
                        item.AcceptChanges();
                    }
                }

                if (e.IsLastPage)
                {
                    this.state = SyncState.OK;
                }
            }
            else
            {
                this.state = SyncState.Failed;
            }
        }

        /// <summary>
        /// System apps are never flagged. Every non-system item whose name matches exactly is set,
        /// and no item is ever reset to false here.
        /// </summary>
        private void SetBootAppFlag(string packageName)
        {
            foreach (AppItem item in this)
            {
                if (item.IsSystem)
                {
                    continue;
                }
                if (item.PackageName == packageName)
                {
                    item.IsBoot = true;
                }
            }
        }

        void OnAppsReceivedBootFields(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                AppBootResponse response = e.GetResponse<AppBootResponse>();

                if (response.items != null)
                {
                    foreach (var package in response.items)
                    {
                        SetBootAppFlag(package.packagename);
                    }
                }

                // A last boot page also sets OK, so state reflects whichever handler ran last.
                if (e.IsLastPage)
                {
                    this.state = SyncState.OK;
                }
            }
            else
            {
                this.state = SyncState.Failed;
            }
        }

        /// <summary>
        /// 假定应用数据目录在存储介质上的存在情况
        /// </summary>
        private StoreMedium GuessDataPathExistsMedium(AppItem app, ApkDataPath dataPath)
        {
            // An unrecognised Kind leaves all three as Unknown, each probe then finds no storage
            // root, and the result is Unknown.
            StoreMedium first = StoreMedium.Unknown;
            StoreMedium second = StoreMedium.Unknown;
            StoreMedium third = StoreMedium.Unknown;

            // The configured medium is tried first, then the others, e.g. an SDCard path tries
            // SDCard, then BuiltinCard, then Memory, and the first medium where the path exists
            // wins.
            switch (dataPath.Kind)
            {
                case StoreMedium.Memory:
                    first = StoreMedium.Memory;
                    second = StoreMedium.BuiltinCard;
                    third = StoreMedium.SDCard;
                    break;
                case StoreMedium.BuiltinCard:
                    first = StoreMedium.BuiltinCard;
                    second = StoreMedium.SDCard;
                    third = StoreMedium.Memory;
                    break;
                case StoreMedium.SDCard:
                    first = StoreMedium.SDCard;
                    second = StoreMedium.BuiltinCard;
                    third = StoreMedium.Memory;
                    break;
            }

            String path = TryGetDataDirectoryPath(dataPath, first);
            if (String.IsNullOrEmpty(path))
            {
                path = TryGetDataDirectoryPath(dataPath, second);
                if (String.IsNullOrEmpty(path))
                {
                    path = TryGetDataDirectoryPath(dataPath, third);

                    if (String.IsNullOrEmpty(path))
                    {
                        return StoreMedium.Unknown;
                    }
                    return third;
                }
                return second;
            }
            return first;
        }

        String TryGetDataDirectoryPath(ApkDataPath dataPath, StoreMedium kind)
        {
            MobileStorageSync storageInfos = this.appManager.Device.StorageInfos;
            IFileManager fileManager = this.appManager.Device.FileManager;
            IStorageSpaceInfo spaceInfo = null;
            switch (kind)
            {
                case StoreMedium.Memory:
                    spaceInfo = storageInfos.Memory;
                    break;
                case StoreMedium.BuiltinCard:
                    spaceInfo = storageInfos.Card;
                    break;
                case StoreMedium.SDCard:
                    spaceInfo = storageInfos.ExternalCard;
                    break;
            }

            // A null storage entry, for an unknown kind or a storage the device lacks, yields the
            // empty string, which the caller treats as not found.
            if (spaceInfo != null)
            {
                // The configured path is taken relative to the medium's root, with joining done by
                // the device file manager's path rules.
                String fullPath = fileManager.Path.Combine(spaceInfo.RootPath, dataPath.Path);
                if (fileManager.Exists(fullPath))
                {
                    return fullPath;
                }
            }
            return String.Empty;
        }
        #endregion

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted,
            object userState)
        {
            // One page task is built for each changed item, and itemCompleted is reported per item
            // while allCompleted fires for the whole batch.
            PagedSyncTask task = new PagedSyncTask(this.appManager.Session, allCompleted, userState);
            foreach (AppItem item in GetChanges())
            {
                task.AddPageTask(item.CreateSaveTask(itemCompleted, userState));
            }
            task.Start();

            return task;
        }

        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            // No per-item callback is passed in this overload.
            return Save(callback, null, userState);
        }

        public bool IsInstalled(IStreamSource source)
        {
            bool installed = false;

            using (Stream stream = source.OpenRead(FileOptions.RandomAccess))
            {
                using (ApkDecoder decoder = new ApkDecoder(stream))
                {
                    // If decoding fails or yields no package name, the device is never asked and
                    // false is returned.
                    if (decoder.DecodePackage())
                    {
                        if (!String.IsNullOrEmpty(decoder.PackageName))
                        {
                            // The reply handler writes the captured installed flag, which is read
                            // only after the wait below.
                            IAsyncTask task = appManager.Session.SendAsync(new IQPacket(IQPacketType.get, new AppInfoQuery(MediaAction.exist, decoder.PackageName)),
                                new IQResponseEventHandler((sender, e) =>
                                {
                                    if (e.State == IQResponseType.response)
                                    {
                                        InstalledAppResponse response =
                                            e.GetResponse<InstalledAppResponse>();

                                        installed = response.exist;
                                    }
                                }),
                                null);
                            // Blocks the caller for up to 20000 and then cancels; if no response
                            // came in time, or the reply was not a response, the result stays
                            // false.
                            task.WaitDone(20000);
                            task.Cancel();
                        }
                    }
                }
            }
            return installed;
        }

        public SyncState SyncState
        {
            get { return state; }
            internal set { state = value; }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get
            {
                // Fixed capability: the list can both pull from and push to the device.
                return MobileSyncMethods.Pull | MobileSyncMethods.Push;
            }
        }

        public MobileSyncSupports SyncSupports
        {
            get
            {
                // Fixed capability: clearing and insert/delete are supported.
                return MobileSyncSupports.Clear | MobileSyncSupports.InsertDelete;
            }
        }

        int IMobileReadSync.SyncVersion
        {
            get
            {
                // Exposes the base list's version counter through the read-sync interface.
                return base.SyncVersion;
            }
        }
    }
}
