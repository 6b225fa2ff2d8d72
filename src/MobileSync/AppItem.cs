/*
 * Wraps one application record from a device backup archive as a file-backed media item and
 * exposes its fields through several device interfaces. An item is built in one of two ways: from
 * a file name, for a new app whose package is then written with Put, or from a stored Application
 * record, whose app-data entries are copied into a nested directory list and accepted. Whenever an
 * entry in that list is committed, a handler rewrites Record.Appdatas from the whole list, so the
 * record and the list stay in step. All file work goes through the owning manager's device file
 * manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ZALRELIN.Device;
using System.Collections;
using System.Diagnostics;
using System.ComponentModel;

namespace MobileSync
{
    /// <summary>
    /// u8bbeu5907Appu57fau7c7bu3002
    /// </summary>
    partial class AppItem : FileMediaItem<Application>, IDeviceAppItem, IFileMedia, IBaseMedia, IMobileItemSync, IIntIdKeyDataItem
    {
        /// <summary>
        /// Supplies Storage through its device, so every file operation of this item follows the
        /// manager's current device.
        /// </summary>
        private AppManager appManager;
        /// <summary>
        /// Created in both constructors and handed out both as IDeviceAppItem.Appdatas and as
        /// AppdataDirectories, so callers edit the same list whose commits drive Record.Appdatas.
        /// </summary>
        private AppdataDirectoryList appDataDirectoryList;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool m_IsBoot;
        #region u6784u9020u51fdu6570
        /// <summary>u521du59cbu5316u4e00u4e2au65b0u7684AppItemu5b9eu4f8bu3002</summary>
        /// <param name="fileName">u5b58u50a8u5728u76f8u5bf9u4e8eVCu7684u4f4du7f6eu540du3002</param>
        public AppItem(AppManager appManager, string fileName)
            :base(fileName)
        {
            // Every item made from a file name is marked as an app.
            this.appManager = appManager;
            this.MediaType = MediaType.App;
            appDataDirectoryList = new AppdataDirectoryList(this);
            // With this subscription, each later commit of a directory entry copies the list back
            // into Record.Appdatas.
            this.appDataDirectoryList.ItemCommited += new DataItemCommitEventHandler(appDataDirectoryList_ItemCommited);
        }
        /// <summary>u521du59cbu5316u4e00u4e2au65b0u7684AppItemu5b9eu4f8bu3002</summary>
        public AppItem(AppManager appManager, Application record)
        {
            this.appManager = appManager;

            // The record must be set before the loop below, since the directory entries are built
            // from record.Appdatas.
            this.Record = record;
            appDataDirectoryList = new AppdataDirectoryList(this);
            this.appDataDirectoryList.ItemCommited += new DataItemCommitEventHandler(appDataDirectoryList_ItemCommited);
            //u63d0u4ea4u5230AppdatadirectoryListu4e2d
            if (record.Appdatas != null)
            {
                foreach (AppData r in record.Appdatas)
                {
                    // Each stored AppData becomes an entry bound to this item's Storage, keeping
                    // its directory and store medium.
                    appDataDirectoryList.Add(new AppdataDirectory(Storage, r.Directory, r.StoreMedium));
                }
                // Called once after the loop, so that the entries read from the record start in
                // the list's accepted state rather than as pending additions.
                appDataDirectoryList.AcceptChanges();
            }
        }

        #endregion

        /// <summary>
        /// Records the source length as the app size and then writes the stream to this item's Path
        /// through Storage. Put_Completed is combined ahead of the caller's handler in one
        /// multicast delegate, which runs its targets in order, so the item accepts its changes
        /// before the caller is told.
        /// </summary>
        public IAsyncTask Put(IStreamSource source, AppInstallMedia appInstallMedia, AppInstallOptions options,
            SyncCompletedHandler completed, object userState)
        {
            Record.Size = source.Length;
            return Storage.PutFile(Path, source, new SyncCompletedHandler(Put_Completed) + completed, userState);
        }

        /// <summary>
        /// Only a successful put accepts the item's changes. On failure the item keeps its pending
        /// state, including the Size set in Put.
        /// </summary>
        void Put_Completed(object sender, SyncCompletedEventArgs e)
        {
            if (e.IsSuccessCompleted)
            {
                this.AcceptChanges();
            }
        }

        /// <summary>
        /// Nothing is cached. Each read goes through appManager.Device to the internal file
        /// manager.
        /// </summary>
        public override ArchiveFileManager Storage
        {
            get { return appManager.Device.FileManagerInternal; }
        }

        #region IMobileAppControl u63a5u53e3u5e38u89c4u51fdu6570u7684u5b9eu73b0u3002
        /// <summary>
        /// After the base copy, app fields are copied only when the source is an IDeviceAppItem;
        /// any other source gets just the base assignment. The permission dictionary is flattened
        /// into an array of Permission key/value pairs, one per entry, so a source with an empty
        /// dictionary gives an empty array.
        /// </summary>
        public override void Assign(object source)
        {
            base.Assign(source);
            IDeviceAppItem sourceApp = source as IDeviceAppItem;
            if (sourceApp != null)
            {
                this.Record.Id = sourceApp.Id;
                this.Record.PackageName = sourceApp.PackageName;
                this.Record.DisplayName = sourceApp.DisplayName;
                this.Record.IconData = sourceApp.IconData;
                this.Record.Version = sourceApp.Version;
                this.Record.VersionCode = sourceApp.VersionCode;
                this.Record.CacheSize = sourceApp.CacheSize;
                this.Record.DataSize = sourceApp.DataSize;
                this.Record.Memory = sourceApp.Memory;

                List<Permission> permissions = new List<Permission>();
                foreach (KeyValuePair<string, string> item in sourceApp.Permissions)
                {
                    Permission p = new Permission();
                    p.Key = item.Key;
                    p.Value = item.Value;
                    permissions.Add(p);
                }
                this.Record.Permissions = permissions.ToArray();
            }
        }

        #endregion

        /// <summary>
        /// Runs on a commit of any directory entry and replaces Record.Appdatas with the records of
        /// the whole current list, not just the committed entry.
        /// </summary>
        void appDataDirectoryList_ItemCommited(object sender, DataItemCommitEventArgs e)
        {
            Record.Appdatas = appDataDirectoryList.GetRecords<AppData>();
        }

        /// <summary>
        /// u5df2u88c5u5e94u7528u7684u5305u540du3002
        /// </summary>
        public string PackageName { get { return Record.PackageName; } set { Record.PackageName = value; } }
        /// <summary>
        /// u5e94u7528u7a0bu5e8fu7684u663eu793au7684u540du5b57u3002
        /// </summary>
        public string DisplayName
        {
            get { return Record.DisplayName; }
        }
        /// <summary>
        /// u7528u6765u8868u793au5e94u7528u7a0bu5e8fu7684u56feu6807u3002
        /// </summary>
        public byte[] IconData
        {
            get { return Record.IconData; }
        }
        /// <summary>
        /// u7528u6765u4fddu5b58Appu6570u636eu7684u8defu5f84u3002
        /// </summary>
        public string DataPath
        {
            get { return Record.Path; }
        }
        /// <summary>
        /// u5e94u7528u7a0bu5e8fu7684u7248u672cu53f7u3002
        /// </summary>
        public string Version
        {
            get { return Record.Version; }
        }
        public int VersionCode
        {
            get { return Record.VersionCode; }
        }
        /// <summary>
        /// Appu5360u7528u7684u7f13u5b58u7a7au95f4u7684u5927u5c0fu3002
        /// </summary>
        public long CacheSize
        {
            get { return Record.CacheSize; }
        }
        /// <summary>
        /// Appu5360u7528u7684u6570u636eu7a7au95f4u7684u5927u5c0fu3002
        /// </summary>
        public long DataSize
        {
            get { return Record.DataSize; }
        }
        /// <summary>
        /// Appu5360u7528u5185u5b58u7684u5927u5c0fu3002
        /// </summary>
        public long Memory
        {
            get { return Record.Memory; }
        }
        public bool IsSystem { get { return Record.IsSystem; } }
        /// <summary>
        /// Always None, whatever the record holds.
        /// </summary>
        public AppAttributes AppAttributes
        {
            get { return AppAttributes.None; }
        }
        /// <summary>
        /// Builds a fresh dictionary from the stored array on each read, so edits to the result
        /// never reach the record. A null array gives an empty dictionary. Where keys repeat, the
        /// first pair wins: [(A,1),(A,2)] gives {A:1}.
        /// </summary>
        public IDictionary<string, string> Permissions
        {
            get
            {
                Dictionary<string, string> permissions = new Dictionary<string, string>();
                if (Record.Permissions != null)
                {
                    foreach (Permission item in Record.Permissions)
                    {
                        if (!permissions.ContainsKey(item.Key))
                        {
                            permissions.Add(item.Key, item.Value);
                        }
                    }
                }
                return permissions;
            }
        }
        /// <summary>
        /// The accessors do nothing, so added handlers are dropped and this item never raises the
        /// event; the same holds for WiFiUnInstallCompleted.
        /// </summary>
        public event EventHandler WiFiInstallCompleted
        {
            add { }
            remove { }
        }
        public event EventHandler WiFiUnInstallCompleted
        {
            add { }
            remove { }
        }
        public int Id
        {
            get
            {
                return Record.Id;
            }
            set
            {
                Record.Id = value;
            }
        }
        /// <summary>
        /// Returns the same list instance as AppdataDirectories.
        /// </summary>
        IAppdataDirectoryList IDeviceAppItem.Appdatas
        {
            get { return appDataDirectoryList; }
        }
        public AppdataDirectoryList AppdataDirectories
        {
            get
            {
                return appDataDirectoryList;
            }
        }

        /// <summary>
        /// Kept in this object's own field, not in Record.
        /// </summary>
        public bool IsBoot
        {
            get { return m_IsBoot; }
            set { m_IsBoot = value; }
        }

        #region IFileMedia Members

        /// <summary>
        /// These explicit IFileMedia members only forward to members of the base class.
        /// </summary>
        string IFileMedia.FileName
        {
            get { return FileName; }
        }

        string IFileMedia.Path
        {
            get { return Path; }
        }

        string IFileMedia.Extension
        {
            get { return Extension; }
        }

        string IFileMedia.MimeType
        {
            get { return MimeType; }
        }

        StoreMedium IFileMedia.StoreMedium
        {
            // Answered from the base member StoreMedium2.
            get { return StoreMedium2; }
        }

        MediaAttributes IFileMedia.Attributes
        {
            get { return Attributes; }
        }

        Stream IFileMedia.Open(FileStreamAccess access, FileOptions fileOptions)
        {
            return OpenStream(access, fileOptions);
        }

        IAsyncTask IFileMedia.Get(IStreamStorage storage, SyncCompletedHandler completed, object userState)
        {
            return GetFileAsync(storage, completed, userState);
        }

        IAsyncTask IFileMedia.Put(IStreamSource source, SyncCompletedHandler completed, object userState)
        {
            return PutFileAsync(source, completed, userState);
        }

        IAsyncTask IFileMedia.GetThumbnail(IStreamStorage storage, System.Drawing.Size expect,
            SyncCompletedHandler completed, object userState)
        {
            return SaveThumbnailAsync(storage, expect, completed, userState);
        }

        IAsyncTask IFileMedia.SetThumbnail(IStreamSource source, SyncCompletedHandler completed, object userState)
        {
            return ImportThumbnailAsync(source, completed, userState);
        }

        #endregion

        #region IBaseMedia Members

        /// <summary>
        /// These explicit IBaseMedia members only forward to the base class's properties.
        /// </summary>
        string IBaseMedia.Title
        {
            get { return Title; }
            set { Title = value; }
        }

        MediaType IBaseMedia.MediaType
        {
            get { return MediaType; }
        }

        long IBaseMedia.Size
        {
            get { return Size; }
        }

        DateTime IBaseMedia.AddedTime
        {
            get { return AddedTime; }
        }

        DateTime IBaseMedia.ModifiedTime
        {
            get { return ModifiedTime; }
        }

        #endregion


        #region IMobileItemSync Members

        /// <summary>
        /// Saving through IMobileItemSync starts this item's sync with BeginSync and passes the
        /// caller's handler and state through.
        /// </summary>
        IAsyncTask IMobileItemSync.Save(SyncItemCompletedHandler completed, object userState)
        {
            return BeginSync(completed, userState);
        }

        #endregion
    }
}
