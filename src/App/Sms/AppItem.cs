/*
 * Models one Android app, either installed on the connected phone or a local APK waiting to be
 * installed, and keeps its data in the nested AppRecord. AppRecord is filled from an APK decoder,
 * for local files, or from a device AppNode message, and AppNode is also the form used to send it
 * back. Install, move, uninstall, icon and info requests are sent asynchronously, either as
 * session requests to the phone or through AndroidAppHelper when the connection supports ADB.
 * Their completion handlers clear the Busy, NewAdded and IsMovingPlace flags in m_MediaAttributes,
 * reload the record, and accept or reject pending changes. Callers can block on m_WiFiInstallTask
 * through WaitTask until CompleteInstallTask fires it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols.Packets;
using DORLAVIO.Localization;

namespace App.Sms
{
    /// <summary>
    /// A data item whose record is an AppRecord. Install state kept on the PC side, such as Busy or
    /// NewAdded, lives in m_MediaAttributes rather than in the record.
    /// </summary>
    internal class AppItem : DataItem<AppItem.AppRecord>, IDeviceAppItem, IAndroidDeviceAppItem, IFileMedia, IBaseMedia, IDataItem, IMobileItemSync, IIntIdKeyDataItem
    {
        /// <summary>
        /// Plain field holder for one app. LoadFromAppNode and ToAppNode convert it to and from the
        /// device message, and the two LoadFromApk methods fill it from a package file.
        /// </summary>
        internal class AppRecord : DataRecord
        {
            public string PackageName;
            public string AppName;
            public string FileName;
            public byte[] IconData;
            public string Path;
            public string DataPath;
            public DateTime AddedTime;
            public string Version;
            public int VersionCode;
            public long Size;
            public long CacheSize;
            public long DataSize;
            public long Memory;
            public AppAttributes AppAttributes;
            public bool IsExtStorage;
            public int Id;
            /// <summary>
            /// Stored without a leading dot. Every place that sets it strips the dot, so "apk" and
            /// never ".apk".
            /// </summary>
            public string Extension = "apk";
            /// <summary>
            /// Maps each permission string to the text ML.GetText returns for it. Keys are unique,
            /// and LoadFromAppNode keeps the first copy of a duplicate.
            /// </summary>
            public Dictionary<string, string> Permissions = new Dictionary<string, string>();
            public AppRecord()
            {
            }
            /// <summary>
            /// Only overwrites fields when Decode returns true, so an unreadable file leaves the
            /// record as it was. Path, DataPath, attributes and permissions are never touched here.
            /// </summary>
            public void LoadFromApkPath(string localPath)
            {
                ApkDecoder apkDecoder = new ApkDecoder(localPath);
                if (apkDecoder.Decode())
                {
                    this.PackageName = apkDecoder.PackageName;
                    this.AppName = apkDecoder.GetAppName(string.Empty, string.Empty);
                    this.IconData = apkDecoder.DefaultAppIcon;
                    this.Version = apkDecoder.VersionName;
                    this.VersionCode = apkDecoder.VersionCode;
                    this.Size = apkDecoder.PackageSize;
                }
            }
            /// <summary>
            /// Same field mapping as LoadFromApkPath, but reads from an already opened stream.
            /// OnUploadCompleted opens that stream and wraps it in a using block.
            /// </summary>
            public void LoadFromApkStream(Stream stream)
            {
                ApkDecoder apkDecoder = new ApkDecoder(stream);
                if (apkDecoder.Decode())
                {
                    this.PackageName = apkDecoder.PackageName;
                    this.AppName = apkDecoder.GetAppName(string.Empty, string.Empty);
                    this.IconData = apkDecoder.DefaultAppIcon;
                    this.Version = apkDecoder.VersionName;
                    this.VersionCode = apkDecoder.VersionCode;
                    this.Size = apkDecoder.PackageSize;
                }
            }
            /// <summary>
            /// Resets AppAttributes to None first, so flags from an earlier load never survive a
            /// reload. The whole body sits in one try, and an exception part way through is logged
            /// and leaves the record partly updated.
            /// </summary>
            public void LoadFromAppNode(AppResponse.AppNode node, AppItem appInfo)
            {
                try
                {
                    this.AppAttributes = AppAttributes.None;
                    this.AppName = node.appname;
                    this.PackageName = node.packagename;
                    // For example, package "com.example.notes" gives
                    // "/data/data/com.example.notes/".
                    this.DataPath = string.Format("/data/data/{0}/", node.packagename);
                    // A null icon, or one that fails Base64 decoding, keeps the previous IconData
                    // instead of clearing it.
                    if (node.icon != null)
                    {
                        try
                        {
                            this.IconData = Convert.FromBase64String(node.icon);
                        }
                        catch (Exception decodeError)
                        {
                            System.Diagnostics.Trace.WriteLine("Base64字符转图片错误" + decodeError.Message);
                        }
                    }
                    this.Path = node.sourcedir;
                    // A sourcedir of "/data/app/notes.apk" gives FileName "notes.apk" and
                    // Extension "apk". A null or empty sourcedir gives an empty Extension.
                    this.FileName = System.IO.Path.GetFileName(node.sourcedir);
                    this.Extension = (!string.IsNullOrEmpty(node.sourcedir)) ? System.IO.Path.GetExtension(node.sourcedir).TrimStart(new char[]
					{
						'.'
					}) : string.Empty;
                    this.Version = node.versionname;
                    this.VersionCode = node.versioncode;
                    this.Size = node.size;
                    this.CacheSize = node.cachesize;
                    this.DataSize = node.datasize;
                    this.Id = node.uid;
                    // The node reports memory in units 1000 times smaller than Memory holds, so a
                    // node value of 5,000 is stored as 5,000,000.
                    this.Memory = node.memory * 1000;
                    // installdate arrives as Unix milliseconds and is stored as a DateTime.
                    // ToAppNode turns it back with ToUnixMilliseconds.
                    this.AddedTime = DataConverter.FromUnixMilliseconds(node.installdate);
                    // These two package names are the only ones that receive CanUninstall, which
                    // IsTrustedPackage reads back. The names are compared ignoring case.
                    if (string.Equals(this.PackageName, "com.android.providers.telephony", StringComparison.OrdinalIgnoreCase))
                    {
                        this.AppAttributes |= AppAttributes.CanUninstall;
                    }
                    else if (string.Equals(this.PackageName, "com.android.phone", StringComparison.OrdinalIgnoreCase))
                    {
                        this.AppAttributes |= AppAttributes.CanUninstall;
                    }
                    // The node carries its flags as integers. Any nonzero value counts as set.
                    if (node.issystem != 0)
                    {
                        this.AppAttributes |= AppAttributes.IsSystem;
                    }
                    if (node.isrunning != 0)
                    {
                        this.AppAttributes |= AppAttributes.IsRunning;
                    }
                    // The logic is inverted here: a zero iscanmove sets CanntMove.
                    if (node.iscanmove == 0)
                    {
                        this.AppAttributes |= AppAttributes.CanntMove;
                    }
                    if (node.isbootapp != 0)
                    {
                        this.AppAttributes |= AppAttributes.IsBoot;
                    }
                    this.IsExtStorage = (node.isextstorage != 0);
                    // Cleared before refilling, so a reload replaces the permission list instead
                    // of adding to it.
                    this.Permissions.Clear();
                    if (node.permissions != null)
                    {
                        // "a;;b" splits into "a", "" and "b". The empty entry is skipped, and a
                        // repeated name throws ArgumentException in Add, which the empty catch
                        // swallows.
                        string[] permissions = node.permissions.Split(new char[]
						{
							';'
						});
                        for (int i = 0; i < permissions.Length; i++)
                        {
                            string permission = permissions[i];
                            if (!string.IsNullOrEmpty(permission))
                            {
                                string description = ML.GetText(permission, permission);
                                try
                                {
                                    this.Permissions.Add(permission, description);
                                }
                                catch (ArgumentException)
                                {
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Loger.WriteLine("Load Data Fail", ex);
                }
            }
            /// <summary>
            /// Writes back a subset of the record. AppAttributes, Permissions, Id and FileName are
            /// not copied into the node. Returns null if any step throws.
            /// </summary>
            public AppResponse.AppNode ToAppNode(DataItemState itemState)
            {
                try
                {
                    AppResponse.AppNode appNode = new AppResponse.AppNode();
                    appNode.appname = this.AppName;
                    appNode.packagename = this.PackageName;
                    if (this.IconData != null)
                    {
                        // The icon goes out as Base64, the same encoding LoadFromAppNode decodes.
                        // When IconData is null, icon is left unset.
                        appNode.icon = Convert.ToBase64String(this.IconData);
                    }
                    appNode.sourcedir = this.Path;
                    appNode.versionname = this.Version;
                    appNode.versioncode = this.VersionCode;
                    appNode.size = this.Size;
                    appNode.cachesize = this.CacheSize;
                    appNode.datasize = this.DataSize;
                    appNode.installdate = DataConverter.ToUnixMilliseconds(this.AddedTime);
                    // Memory is truncated to int before dividing, so values beyond the int range
                    // wrap; for in-range values 5,000,000 becomes 5,000, the reverse of the
                    // multiply in LoadFromAppNode.
                    appNode.memory = (int)this.Memory / 1000;
                    // Encodes the bool as 1 or 0. LoadFromAppNode reads any nonzero value as true.
                    appNode.isextstorage = ((!this.IsExtStorage) ? 0 : 1);
                    return appNode;
                }
                catch (Exception ex)
                {
                    Loger.WriteLine("Save Data Fail", ex);
                    return null;
                }
            }
        }
        /// <summary>
        /// Gives access to the device, its connection, storage info and the request session used by
        /// every operation.
        /// </summary>
        private AppManager m_Manager;
        /// <summary>
        /// Holds Busy, NewAdded and IsMovingPlace. Set when an operation starts and cleared by its
        /// completion handler.
        /// </summary>
        private MediaAttributes m_MediaAttributes;
        private AppdataDirectoryCollection m_DeviceAppDataDirs;
        /// <summary>
        /// Waitable task that MovePlace and the non-ADB branch of Put replace with a new instance.
        /// WaitTask waits on it and CompleteInstallTask fires it, both under lock(this).
        /// </summary>
        private AsyncTask m_WiFiInstallTask;
        /// <summary>
        /// Device path of an APK uploaded for a non-ADB install. Only the upload branch of Put sets
        /// it, and DeleteStagedFile removes that file.
        /// </summary>
        private string m_WiFiInstallFilePath;
        /// <summary>
        /// Install source kept from Put until the install callback. OnAdbInstallCompleted reopens
        /// it to read the package name, and both install callbacks set it back to null.
        /// </summary>
        private IStreamSource m_Stream;
        /// <summary>
        /// Backing delegates for the two events. They are changed only through the CompareExchange
        /// loops in the event accessors.
        /// </summary>
        private EventHandler m_WiFiInstallCompleted;
        private EventHandler m_WiFiUnInstallCompleted;
        /// <summary>
        /// Builds an item for a local APK that is not yet on the phone. PackageName, Path and Size
        /// stay unset until an install fills them in.
        /// </summary>
        public AppItem(AppManager manager, string localPath)
        {
            this.m_Manager = manager;
            this.m_DeviceAppDataDirs = new AppdataDirectoryCollection(this);
            // Until installed, the display name and file name come from the local file name, and
            // the item is marked NewAdded so deleting it sends nothing to the phone.
            this.Record.AppName = System.IO.Path.GetFileNameWithoutExtension(localPath);
            this.Record.FileName = System.IO.Path.GetFileName(localPath);
            // "C:\apps\Notes.apk" gives "apk". A file with no extension gives an empty string.
            this.Record.Extension = System.IO.Path.GetExtension(localPath).TrimStart(new char[]
            {
                '.'
            });
            this.Record.AddedTime = DateTime.Now;
            this.m_MediaAttributes = MediaAttributes.NewAdded;
        }
        /// <summary>
        /// Builds an item for an app reported by the phone. The record is loaded before the app
        /// data directory collection is created.
        /// </summary>
        public AppItem(AppManager manager, AppResponse.AppNode node)
        {
            this.m_Manager = manager;
            this.Record.LoadFromAppNode(node, this);
            this.m_DeviceAppDataDirs = new AppdataDirectoryCollection(this);
        }
        public AppManager Context
        {
            get
            {
                return this.m_Manager;
            }
        }
        public AndroidFileManager FileManager
        {
            get
            {
                return this.m_Manager.Device.FileManager;
            }
        }
        /// <summary>
        /// Sets Busy and IsMovingPlace before choosing a route. The handler of whichever route runs
        /// clears them again.
        /// </summary>
        public IAsyncTask MovePlace(AppInstallMedia destMedia, SyncCompletedHandler completed, object userState)
        {
            this.m_MediaAttributes |= MediaAttributes.Busy;
            this.m_MediaAttributes |= MediaAttributes.IsMovingPlace;
            IDaemonManager daemonManager = this.m_Manager.Device.DaemonManager;
            bool hasRootAccess = this.m_Manager.Device.DeviceInfo.HasRoot && daemonManager != null && daemonManager.HasRootPower;
            IAsyncTask result;
            // Uses the session request when the connection has no ADB, when the daemon has root,
            // or when the app is a system app. Otherwise it goes through ADB, and only that branch
            // uses destMedia.
            if (!this.m_Manager.Device.Connection.IsSupportADB || hasRootAccess || this.IsSystem)
            {
                this.m_WiFiInstallTask = new AsyncTask(new AsyncTaskWorkCallback(this.WaitForTask), null);
                result = AppRequests.MoveAppToSdCard(this.m_Manager.Session, this.PackageName, new IQResponseEventHandler(this.OnMoveResponse), completed, userState);
            }
            else
            {
                // OnMoveCompleted is combined first, so it runs before the caller's handler and
                // the record is refreshed when completed sees it.
                SyncCompletedHandler syncCompletedHandler = new SyncCompletedHandler(this.OnMoveCompleted);
                syncCompletedHandler += completed;
                result = AndroidAppHelper.MoveAppPlace(((IDeviceConnection)this.m_Manager.Device.Connection).DeviceInfo.PSN, this.Path, destMedia, AndroidAppInstallOptions.Replace, syncCompletedHandler, userState);
            }
            return result;
        }
        /// <summary>
        /// Clears Busy and IsMovingPlace whatever the outcome. The record is reloaded only for a
        /// real response whose item is present and only while this item is not Detached.
        /// </summary>
        private void OnMoveResponse(object sender, IQResponseEventArgs e)
        {
            this.m_MediaAttributes &= ~MediaAttributes.Busy;
            this.m_MediaAttributes &= ~MediaAttributes.IsMovingPlace;
            if (e.State == IQResponseType.response)
            {
                InstallAppResponse responseInfo = e.GetResponse<InstallAppResponse>();
                if (responseInfo.item != null && base.ItemState != DataItemState.Detached)
                {
                    this.Record.LoadFromAppNode(responseInfo.item, this);
                    // Applies the icon from the response once more after LoadFromAppNode has run.
                    if (responseInfo.item.icon != null)
                    {
                        this.Record.IconData = Convert.FromBase64String(responseInfo.item.icon);
                    }
                }
            }
        }
        /// <summary>
        /// The source must implement IFileInfoLength, because its length is read through that cast
        /// to preset Size before anything is sent.
        /// </summary>
        public IAsyncTask Put(IStreamSource source, AppInstallMedia installMedia, AppInstallOptions options, SyncCompletedHandler completed, object userState)
        {
            this.Record.Size = ((IFileInfoLength)source).Length;
            this.m_MediaAttributes |= MediaAttributes.Busy;
            this.m_Stream = source;
            // With ADB, OnAdbInstallCompleted is combined ahead of completed, so it sees the
            // result first. This branch sets neither m_WiFiInstallFilePath nor m_WiFiInstallTask.
            if (this.m_Manager.Device.Connection.IsSupportADB)
            {
                SyncCompletedHandler wrap = (SyncCompletedHandler)Delegate.Combine(new SyncCompletedHandler(this.OnAdbInstallCompleted), completed);
                return AndroidAppHelper.InstallApp(this.m_Manager.Device.DeviceInfo.PhysicalSerial, source, installMedia, options, wrap, userState);
            }
            // Without ADB, the APK is first uploaded to phone storage. The folder comes from
            // GetInstallDirectory, and a source with no file name gets a 32-character hex GUID
            // plus ".apk".
            string directoryName = this.GetInstallDirectory(this.m_Manager.Device.IsStorageExists);
            string name = IStreamSourceHelper.GetFileName(source);
            if (string.IsNullOrEmpty(name))
            {
                name = Guid.NewGuid().ToString("N") + ".apk";
            }
            string preferredPath = DataConverter.CombinePaths(directoryName, name);
            // Kept so that NotifyInstallCompleted or a failed upload can delete the staged copy
            // through DeleteStagedFile.
            this.m_WiFiInstallFilePath = preferredPath;
            SyncCompletedHandler syncCompletedHandler = (SyncCompletedHandler)Delegate.Combine(new SyncCompletedHandler(this.OnUploadCompleted), completed);
            this.m_WiFiInstallTask = new AsyncTask(new AsyncTaskWorkCallback(this.WaitForTask), null);
            // installMedia is passed on by casting it to AppInstallLocation.
            return this.m_Manager.Device.FileManager.PutStreamToLocation(preferredPath, source, (AppInstallLocation)installMedia, syncCompletedHandler, userState);
        }
        /// <summary>
        /// Work callback for m_WiFiInstallTask. It returns whatever sender.WaitDone() returns, and
        /// CompleteInstallTask calls FireCompleted on that same task.
        /// </summary>
        private bool WaitForTask(AsyncTask sender, object userArg)
        {
            return sender.WaitDone();
        }
        /// <summary>
        /// Runs before the caller's handler on the ADB move route. After a successful move it waits
        /// for the info reload with no timeout.
        /// </summary>
        private void OnMoveCompleted(object sender, SyncCompletedEventArgs e)
        {
            this.m_MediaAttributes &= ~MediaAttributes.Busy;
            this.m_MediaAttributes &= ~MediaAttributes.IsMovingPlace;
            if (e.Result == SyncResult.Success)
            {
                this.LoadAllInfo(null, null).WaitDone();
            }
        }
        private void OnAdbInstallCompleted(object sender, SyncCompletedEventArgs e)
        {
            // NewAdded and Busy are cleared before the result is checked, so a failed install also
            // leaves the item idle.
            this.m_MediaAttributes &= ~MediaAttributes.NewAdded;
            this.m_MediaAttributes &= ~MediaAttributes.Busy;
            if (e.Result == SyncResult.Success)
            {
                // Only an item still present in its collection is refreshed. A removed item just
                // gets its stream dropped and its install task fired.
                if (base.ItemExists)
                {
                    try
                    {
                        // Reads the package name from the source, because the local-path
                        // constructor leaves PackageName unset and LoadAllInfo queries the phone
                        // by package name.
                        using (Stream stream = this.m_Stream.OpenRead(FileOptions.RandomAccess))
                        {
                            using (ApkDecoder apkDecoder = new ApkDecoder(stream))
                            {
                                if (apkDecoder.DecodePackage())
                                {
                                    this.Record.PackageName = apkDecoder.PackageName;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine(ex.Message);
                    }
                    this.Record.AddedTime = DateTime.Now;
                    IAsyncTask asyncTask = this.LoadAllInfo(null, null);
                    if (asyncTask != null)
                    {
                        // Waits at most 20,000 ms for the refreshed info, then accepts the record
                        // as it stands.
                        asyncTask.WaitDone(20000);
                    }
                    this.AcceptChanges();
                }
            }
            // Runs for every result, success or failure, so WaitTask callers are released after an
            // ADB install.
            this.m_Stream = null;
            this.CompleteInstallTask();
        }
        /// <summary>
        /// Chooses the card root only when external storage is preferred and the card has strictly
        /// more space available. For example, card 2 GB and memory 1 GB gives the card, and equal
        /// values give memory.
        /// </summary>
        private string GetInstallDirectory(bool preferExternal)
        {
            string internalPath = this.m_Manager.Device.StorageInfos.MemoryPath;
            string externalPath = this.m_Manager.Device.StorageInfos.Card.RootPath;
            string result;
            if (preferExternal)
            {
                if (this.m_Manager.Device.StorageInfos.Card.Available > this.m_Manager.Device.StorageInfos.Memory.Available)
                {
                    result = externalPath;
                    return result;
                }
            }
            result = internalPath;
            return result;
        }
        /// <summary>
        /// Does nothing when no file was staged, which is always the case after an ADB install.
        /// </summary>
        internal void DeleteStagedFile()
        {
            if (!string.IsNullOrEmpty(this.m_WiFiInstallFilePath))
            {
                this.m_Manager.Device.FileManager.Delete(this.m_WiFiInstallFilePath);
            }
        }
        /// <summary>
        /// sender must be an AppInstallTask. On success the item prefers the app node returned by
        /// the phone, and if none came back it reads the same fields from the source APK.
        /// </summary>
        private void OnUploadCompleted(object sender, SyncCompletedEventArgs e)
        {
            AppInstallTask installTask = (AppInstallTask)sender;
            this.m_MediaAttributes &= ~MediaAttributes.NewAdded;
            this.m_MediaAttributes &= ~MediaAttributes.Busy;
            if (e.Result == SyncResult.Success)
            {
                if (installTask.InstallResponse != null && installTask.InstallResponse.item != null)
                {
                    this.Record.LoadFromAppNode(installTask.InstallResponse.item, this);
                    this.AcceptChanges();
                }
                else
                {
                    using (Stream stream = installTask.Source.OpenRead(FileOptions.RandomAccess))
                    {
                        this.Record.LoadFromApkStream(stream);
                        this.AcceptChanges();
                    }
                }
            }
            else
            {
                // Error code 1 keeps the pending changes and the staged file. Any other failure
                // rejects the changes and deletes the uploaded APK.
                if (e.ErrorCode != 1)
                {
                    this.RejectChanges();
                    this.DeleteStagedFile();
                }
            }
            // This handler does not fire m_WiFiInstallTask. Waiters on the upload route are
            // released by NotifyInstallCompleted.
            this.m_Stream = null;
        }
        /// <summary>
        /// Accepts the changes, removes the staged APK, waits up to 10,000 ms for fresh info, and
        /// releases WaitTask callers before raising the event. This order means handlers see the
        /// refreshed record.
        /// </summary>
        internal void NotifyInstallCompleted(EventArgs e)
        {
            this.AcceptChanges();
            this.DeleteStagedFile();
            this.LoadAllInfo(null, null).WaitDone(10000);
            this.CompleteInstallTask();
            EventHandler handler = this.m_WiFiInstallCompleted;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        /// <summary>
        /// Accepts the pending delete before raising the event, so handlers see the item as already
        /// removed.
        /// </summary>
        internal void NotifyUninstallCompleted(EventArgs e)
        {
            this.AcceptChanges();
            EventHandler handler = this.m_WiFiUnInstallCompleted;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        /// <summary>
        /// Setting an app icon always throws NotSupportedException.
        /// </summary>
        public IAsyncTask SetThumbnail(IStreamSource sourceStream, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Asks the phone for the app icon. The handler decodes it into IconData and writes the raw
        /// bytes to a new stream from storage, but only for a real response on a non-Detached item
        /// with an icon present.
        /// </summary>
        public IAsyncTask GetThumbnail(IStreamStorage storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            return AppRequests.GetAppThumbnail(this.m_Manager.Session, this.PackageName, delegate(object sender, IQResponseEventArgs e)
            {
                if (e.State == IQResponseType.response)
                {
                    InstallAppResponse responseInfo = e.GetResponse<InstallAppResponse>();
                    if (responseInfo.item != null)
                    {
                        if (this.ItemState != DataItemState.Detached && responseInfo.item.icon != null)
                        {
                            try
                            {
                                this.Record.IconData = Convert.FromBase64String(responseInfo.item.icon);
                            }
                            catch (Exception ex)
                            {
                                System.Diagnostics.Trace.WriteLine("Base64字符转图片错误" + ex.Message);
                            }
                            // After a failed decode, IconData keeps its earlier value, and that
                            // earlier value is what gets written when it is not null.
                            if (this.Record.IconData != null)
                            {
                                using (Stream stream = storage.Create(FileOptions.SequentialScan))
                                {
                                    stream.Write(this.Record.IconData, 0, this.Record.IconData.Length);
                                }
                            }
                        }
                    }
                }
            }, completed, userState);
        }
        /// <summary>
        /// Queries by the current PackageName, so an item built from a local path needs a package
        /// name before this call is useful. OnAppInfoLoaded applies the result.
        /// </summary>
        public IAsyncTask LoadAllInfo(SyncCompletedHandler completed, object userState)
        {
            return AppRequests.ReadAppInfoByPackage(this.m_Manager.Session, this.PackageName, new IQResponseEventHandler(this.OnAppInfoLoaded), completed, userState);
        }
        private void OnAppInfoLoaded(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                InstallAppResponse responseInfo = e.GetResponse<InstallAppResponse>();
                if (responseInfo.item != null && base.ItemState != DataItemState.Detached)
                {
                    this.Record.LoadFromAppNode(responseInfo.item, this);
                }
            }
        }
        /// <summary>
        /// Only system apps get a real ClearAppData request. For any other app this returns a
        /// DummyAsyncTask constructed with true and sends nothing.
        /// </summary>
        public IAsyncTask ClearAppdata(SyncCompletedHandler completed, object userState)
        {
            if (this.IsSystem)
            {
                return AppRequests.ClearAppData(this.m_Manager.Session, this.PackageName, new IQResponseEventHandler(this.OnClearAppdataResponse), completed, userState);
            }
            return new DummyAsyncTask(true, completed, userState);
        }
        /// <summary>
        /// The response is ignored. Callers learn the outcome only through completed.
        /// </summary>
        private void OnClearAppdataResponse(object sender, IQResponseEventArgs e)
        {
        }
        /// <summary>
        /// Sends SetBootApp only for non-system apps and returns null for system apps, so callers
        /// must check for null. The IsBoot flag is not changed here.
        /// </summary>
        public IAsyncTask ClearBoot(SyncCompletedHandler completed, object userState)
        {
            if (!this.IsSystem)
            {
                return AppRequests.SetBootApp(this.m_Manager.Session, this.PackageName, new IQResponseEventHandler(this.OnClearBootResponse), completed, userState);
            }
            return null;
        }
        private void OnClearBootResponse(object sender, IQResponseEventArgs e)
        {
        }
        /// <summary>
        /// Copies the APK at Path on the phone into storage through the device file manager.
        /// </summary>
        public IAsyncTask Get(IStreamStorage storage, SyncCompletedHandler completed, object userState)
        {
            return this.m_Manager.Device.FileManager.GetFile(this.Path, storage, completed, userState);
        }
        /// <summary>
        /// Opens the installed APK at Path on the phone directly, without copying it first.
        /// </summary>
        public Stream Open(FileStreamAccess mode, FileOptions options)
        {
            return this.m_Manager.Device.FileManager.Open(this.Path, mode, options);
        }
        /// <summary>
        /// Uses AppInstallMedia.Auto and AppInstallOptions.Default.
        /// </summary>
        public IAsyncTask Put(IStreamSource source, SyncCompletedHandler completed, object userState)
        {
            return this.Put(source, AppInstallMedia.Auto, AppInstallOptions.Default, completed, userState);
        }
        /// <summary>
        /// Without NewAdded, a later delete is sent to the phone instead of only being accepted
        /// locally.
        /// </summary>
        internal void ClearPending()
        {
            this.m_MediaAttributes &= ~MediaAttributes.NewAdded;
        }
        /// <summary>
        /// Only an item in the Deleted state produces a task, and every other state returns null. A
        /// deleted item that was never installed (NewAdded) is just accepted locally.
        /// </summary>
        public PageReadTask CreateSaveTask(SyncItemCompletedHandler callback, object userState)
        {
            DataItemState itemState = base.ItemState;
            if (itemState == DataItemState.Deleted)
            {
                if ((this.m_MediaAttributes & MediaAttributes.NewAdded) == MediaAttributes.NewAdded)
                {
                    this.AcceptChanges();
                }
                else
                {
                    IDaemonManager daemonManager = this.m_Manager.Device.DaemonManager;
                    bool hasRootAccess = this.m_Manager.Device.DeviceInfo.HasRoot && daemonManager != null && daemonManager.HasRootPower;
                    // Uses the same route choice as MovePlace: a remove packet over the session
                    // without ADB, with root, or for system apps, and otherwise an ADB uninstall
                    // action.
                    if (!this.m_Manager.Device.Connection.IsSupportADB || hasRootAccess || this.IsSystem)
                    {
                        IQPacket requestPacket = new IQPacket(IQPacketType.set, new AppInfoQuery(MediaAction.remove, this.PackageName));
                        return new SyncItemTask(requestPacket, new IQResponseEventHandler(this.OnDeleteResponse), callback, userState, this, SyncItemAction.Delete);
                    }
                    return new AppUninstallAction(this, this.m_Manager.Device.DeviceInfo.PhysicalSerial, this.PackageName, AppUninstallOptions.Default, callback, userState);
                }
            }
            return null;
        }
        /// <summary>
        /// A real response accepts the delete. Cancelled or timeout with any error code except 2
        /// rejects it, which restores the item, and any other state leaves it Deleted.
        /// </summary>
        private void OnDeleteResponse(object sender, IQResponseEventArgs e)
        {
            IQResponseType state = e.State;
            if (state != IQResponseType.response)
            {
                if (state == IQResponseType.cancelled || state == IQResponseType.timeout)
                {
                    if (e.ErrorCode != 2)
                    {
                        this.RejectChanges();
                    }
                }
            }
            else
            {
                this.AcceptChanges();
            }
        }
        /// <summary>
        /// Starts the task on the manager's session. Returns null when CreateSaveTask had nothing
        /// to send.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            PageReadTask saveTask = this.CreateSaveTask(callback, userState);
            if (saveTask != null)
            {
                saveTask.Start(this.m_Manager.Session);
            }
            return saveTask;
        }
        /// <summary>
        /// Takes the field under the lock but waits outside it, so CompleteInstallTask can still
        /// take the same lock and fire the task. Returns true when no task exists.
        /// </summary>
        public bool WaitTask(int milliseconds)
        {
            AsyncTask task;
            lock (this)
            {
                task = this.m_WiFiInstallTask;
            }
            if (task != null)
            {
                return task.WaitDone(milliseconds);
            }
            return true;
        }
        /// <summary>
        /// Fires whatever task the field currently holds. A later Put or MovePlace replaces the
        /// field, so only the newest task is fired.
        /// </summary>
        private void CompleteInstallTask()
        {
            lock (this)
            {
                if (this.m_WiFiInstallTask != null)
                {
                    this.m_WiFiInstallTask.FireCompleted();
                }
            }
        }
        /// <summary>
        /// The setter discards its value, so the title always follows Record.AppName.
        /// </summary>
        public string Title
        {
            get
            {
                return this.Record.AppName;
            }
            set
            {
            }
        }
        public string PackageName
        {
            get
            {
                return this.Record.PackageName;
            }
        }
        public string DisplayName
        {
            get
            {
                return this.Record.AppName;
            }
        }
        public string FileName
        {
            get
            {
                return this.Record.FileName;
            }
        }
        public string Extension
        {
            get
            {
                return this.Record.Extension;
            }
        }
        public byte[] IconData
        {
            get
            {
                return this.Record.IconData;
            }
        }
        public string Path
        {
            get
            {
                return this.Record.Path;
            }
        }
        public string DataPath
        {
            get
            {
                return this.Record.DataPath;
            }
        }
        public DateTime AddedTime
        {
            get
            {
                return this.Record.AddedTime;
            }
        }
        public string Version
        {
            get
            {
                return this.Record.Version;
            }
        }
        public int VersionCode
        {
            get
            {
                return this.Record.VersionCode;
            }
        }
        public long Size
        {
            get
            {
                return this.Record.Size;
            }
        }
        public long CacheSize
        {
            get
            {
                return this.Record.CacheSize;
            }
        }
        public long DataSize
        {
            get
            {
                return this.Record.DataSize;
            }
        }
        public long Memory
        {
            get
            {
                return this.Record.Memory;
            }
        }
        public int Id
        {
            get
            {
                return this.Record.Id;
            }
        }
        /// <summary>
        /// Returns the local install state flags from m_MediaAttributes, not the app flags stored
        /// in the record.
        /// </summary>
        public MediaAttributes Attributes
        {
            get
            {
                return this.m_MediaAttributes;
            }
        }
        public AppAttributes AppAttributes
        {
            get
            {
                return this.Record.AppAttributes;
            }
        }
        /// <summary>
        /// Read from Record.AppAttributes, so it reflects the last LoadFromAppNode or IsBoot
        /// change.
        /// </summary>
        public bool IsSystem
        {
            get
            {
                return (this.AppAttributes & AppAttributes.IsSystem) == AppAttributes.IsSystem;
            }
        }
        public bool IsMoveLocked
        {
            get
            {
                return (this.AppAttributes & AppAttributes.CanntMove) == AppAttributes.CanntMove;
            }
        }
        public bool IsBoot
        {
            get
            {
                return (this.AppAttributes & AppAttributes.IsBoot) == AppAttributes.IsBoot;
            }
            // Clearing Boot rebuilds the flags from the IsSystem, CanUninstall, IsRunning and
            // CanntMove bits, which has the effect of dropping only IsBoot.
            internal set
            {
                // Setting true only ORs IsBoot into the existing flags.
                if (value)
                {
                    this.Record.AppAttributes |= AppAttributes.IsBoot;
                }
                else
                {
                    AppAttributes appAttributes = AppAttributes.None;
                    if (this.IsSystem)
                    {
                        appAttributes |= AppAttributes.IsSystem;
                    }
                    if (this.IsTrustedPackage)
                    {
                        appAttributes |= AppAttributes.CanUninstall;
                    }
                    if (this.IsRunning)
                    {
                        appAttributes |= AppAttributes.IsRunning;
                    }
                    if (this.IsMoveLocked)
                    {
                        appAttributes |= AppAttributes.CanntMove;
                    }
                    this.Record.AppAttributes = appAttributes;
                }
            }
        }
        /// <summary>
        /// Reads CanUninstall, which LoadFromAppNode sets only for the telephony provider and phone
        /// packages.
        /// </summary>
        public bool IsTrustedPackage
        {
            get
            {
                return (this.AppAttributes & AppAttributes.CanUninstall) == AppAttributes.CanUninstall;
            }
        }
        public bool IsRunning
        {
            get
            {
                return (this.AppAttributes & AppAttributes.IsRunning) == AppAttributes.IsRunning;
            }
        }
        public MediaType MediaType
        {
            get
            {
                return MediaType.App;
            }
        }
        /// <summary>
        /// Returns the install time, because the record keeps no separate modification time.
        /// </summary>
        public DateTime ModifiedTime
        {
            get
            {
                return this.Record.AddedTime;
            }
        }
        public StoreMedium StoreMedium
        {
            get
            {
                // Memory maps to Memory and SD to SDCard; any other value is Unknown.
                AppInstallMedia current = this.InstallMedia;
                if (current != AppInstallMedia.Memory)
                {
                    if (current == AppInstallMedia.SD)
                    {
                        return StoreMedium.SDCard;
                    }
                    return StoreMedium.Unknown;
                }
                else
                {
                    return StoreMedium.Memory;
                }
            }
        }
        /// <summary>
        /// Derived only from IsExtStorage, so the getter never returns Auto.
        /// </summary>
        public AppInstallMedia InstallMedia
        {
            get
            {
                if (this.Record.IsExtStorage)
                {
                    return AppInstallMedia.SD;
                }
                return AppInstallMedia.Memory;
            }
            private set
            {
                this.Record.IsExtStorage = (value == AppInstallMedia.SD);
            }
        }
        /// <summary>
        /// The standard MIME type for Android package files.
        /// </summary>
        public string MimeType
        {
            get
            {
                return "application/vnd.android.package-archive";
            }
        }
        public IDictionary<string, string> Permissions
        {
            get
            {
                return this.Record.Permissions;
            }
        }
        public AppdataDirectoryCollection AppdataList
        {
            get
            {
                return this.m_DeviceAppDataDirs;
            }
        }
        /// <summary>
        /// Exposes the same collection as AppdataList through the interface.
        /// </summary>
        IAppdataDirectoryList IDeviceAppItem.Appdatas
        {
            get
            {
                return this.m_DeviceAppDataDirs;
            }
        }
        /// <summary>
        /// Reads the delegate, builds the combined one, and swaps it in only if the field still
        /// holds what was read. If another thread changed it in between, the loop retries. Removing
        /// a handler that was never added leaves the list unchanged.
        /// </summary>
        public event EventHandler WiFiInstallCompleted
        {
            add
            {
                EventHandler current = this.m_WiFiInstallCompleted;
                EventHandler snapshot;
                do
                {
                    snapshot = current;
                    current = Interlocked.CompareExchange<EventHandler>(ref this.m_WiFiInstallCompleted, (EventHandler)Delegate.Combine(snapshot, value), current);
                }
                while (current != snapshot);
            }
            remove
            {
                EventHandler current = this.m_WiFiInstallCompleted;
                EventHandler snapshot;
                do
                {
                    snapshot = current;
                    current = Interlocked.CompareExchange<EventHandler>(ref this.m_WiFiInstallCompleted, (EventHandler)Delegate.Remove(snapshot, value), current);
                }
                while (current != snapshot);
            }
        }
        /// <summary>
        /// Uses the same lock-free compare-and-swap loop as WiFiInstallCompleted, applied to
        /// m_WiFiUnInstallCompleted.
        /// </summary>
        public event EventHandler WiFiUnInstallCompleted
        {
            add
            {
                EventHandler current = this.m_WiFiUnInstallCompleted;
                EventHandler snapshot;
                do
                {
                    snapshot = current;
                    current = Interlocked.CompareExchange<EventHandler>(ref this.m_WiFiUnInstallCompleted, (EventHandler)Delegate.Combine(snapshot, value), current);
                }
                while (current != snapshot);
            }
            remove
            {
                EventHandler current = this.m_WiFiUnInstallCompleted;
                EventHandler snapshot;
                do
                {
                    snapshot = current;
                    current = Interlocked.CompareExchange<EventHandler>(ref this.m_WiFiUnInstallCompleted, (EventHandler)Delegate.Remove(snapshot, value), current);
                }
                while (current != snapshot);
            }
        }
    }
}
