/*
 * Manages the apps on a connected Android device: it keeps an app list, raises an event for
 * notification messages the device pushes, and sends IQ requests to run apps, list running apps,
 * remove all apps and read the install setting. The constructor registers three packet handlers on
 * the session dispatcher, so pushed install, removal and notification packets arrive through them
 * and are matched against the list by package name. Request methods return the session's async
 * task. Their reply handlers update the list's sync state or fill the running-app list when the
 * device answers.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace App.Sms
{
	class AppManager : IAppManager, IAndroidAppManager, IMobilePrepareSaveSync, IMediaCapacitability
	{		
		private AndroidDevice _device;
        private AppSyncList _AppItems;
        /// <summary>
        /// Holds the in-flight query started by IsAllowUnMarketInstall so that CancelRunningTask
        /// can abort it. It is cleared when the reply arrives, when the wait ends, or on cancel.
        /// </summary>
        IAsyncTask _AllowAppInstallTask;

        public AppManager(AndroidDevice _device)
        {
            this._device = _device;
            _AppItems = new AppSyncList(this);

            // Each handler is keyed by its message head's xmlns, so pushed packets reach the
            // matching handler as soon as the manager exists.
            _device.Session.PacketDispatcher.AddHandler(AppPackageAddMsgHead.xmlns, OnReceivePackage_AppPackageAddMsgHead);
            _device.Session.PacketDispatcher.AddHandler(AppPackageRemoveMsgHead.xmlns, OnReceivePackage_AppPackageRemoveMsgHead);
            _device.Session.PacketDispatcher.AddHandler(AppMessageNotifyMsgHead.xmlns, OnReceivePackage_AppMessageNotifyMsgHead);
        }

        /// <summary>
        /// The event is raised only when the packet parses to a notification body whose item has a
        /// non-empty package name. Any other packet is dropped, which also keeps the event args
        /// constructor from reading a null item.
        /// </summary>
        private void OnReceivePackage_AppMessageNotifyMsgHead(object sender, XmlElement xml)
        {
            if (xml == null) return;
            MsgResponsePacket resp = new MsgResponsePacket(xml, typeof(AppMessageNotifyBody));
            var body = resp.Body as AppMessageNotifyBody;
            if (body != null)
            {
                if (body.item != null)
                {
                    if (!string.IsNullOrEmpty(body.item.packagename))
                    {
                        if (AppMessageNotifyEvent != null)
                        {
                            AppMessageNotifyEvent(this, new AppMessageNotifyEventArgs(body));
                        }                       
                    }
                }
            }
        }

        public IAsyncTask RunApp(String package, SyncCompletedHandler complete, object userState)
        {
            // No reply handler is passed, so only the caller's complete callback learns the
            // outcome of the run request.
            return Device.Session.SendAsync(new IQPacket(IQPacketType.set, new RunAppQuery(package)), null, complete, userState);
            
        }

        public event EventHandler<AppMessageNotifyEventArgs> AppMessageNotifyEvent;

        public void CancelRunningTask()
        {
            // The field is read once into a local, so the null check and the Cancel call act on
            // the same task even if the reply handler clears the field in between.
            IAsyncTask task = _AllowAppInstallTask;
            if(task!=null)
            {
                _AllowAppInstallTask = null;
                task.Cancel();
            }            
        }

        /// <summary>
        /// Runs only when the connection lacks ADB support. It compares the pushed item's name with
        /// each list item's package name, ignoring case, and tells every matching item, not just
        /// the first, that its install completed.
        /// </summary>
        private void OnReceivePackage_AppPackageAddMsgHead(object sender, XmlElement xml)
        {
            if (!this._device.Connection.IsSupportADB)
            {
                if (xml == null) return;
                MsgResponsePacket resp = new MsgResponsePacket(xml, typeof(AppPackageAddMsgBody));
                var body = resp.Body as AppPackageAddMsgBody;
                if (body != null)
                {
                    if (body.item != null)
                    {
                        string appName = body.item.name;
                        for (int i = _AppItems.Count - 1; i >= 0; i--)
                        {
                            AppItem item = _AppItems[i] as AppItem;
                            if (string.Compare(item.PackageName, appName, true) == 0)
                            {
                                item.NotifyInstallCompleted(EventArgs.Empty);
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// This is the uninstall counterpart of the install handler. Entries that are not AppItem
        /// are skipped, and every case-insensitive package-name match is notified.
        /// </summary>
        private void OnReceivePackage_AppPackageRemoveMsgHead(object sender, XmlElement xml)
        {
            if (!this._device.Connection.IsSupportADB)
            {
                if (xml == null) return;
                MsgResponsePacket resp = new MsgResponsePacket(xml, typeof(AppPackageRemoveMsgBody));
                var body = resp.Body as AppPackageRemoveMsgBody;
                if (body != null)
                {
                    if (body.item != null)
                    {
                        string appName = body.item.name;
                        for (int i = _AppItems.Count - 1; i >= 0; i--)
                        {
                            AppItem item = _AppItems[i] as AppItem;
                            if (item != null)
                            {
                                if (string.Compare(item.PackageName, appName, true) == 0)
                                {
                                    item.NotifyUninstallCompleted(EventArgs.Empty);
                                }
                            }
                        }
                    }
                }
            }
        }

        internal void ClearAppList()
        {
            _AppItems.ResetItems();
        }
        /// <summary>
        /// Sends a remove action for the "app" media type. OnIQResponseReply then empties the local
        /// list on success or marks it unsync on failure.
        /// </summary>
        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            return Device.Session.SendAsync(new IQPacket(IQPacketType.set, new MediaIQQuery("app", MediaAction.remove)), OnIQResponseReply, completed, userState);
        }

        #region IMobilePrepareSaveSync Members

        /// <summary>
        /// Add needs no preparation, so an already-completed dummy task is returned. Change
        /// requires a synced list: a list already in sync is reused, and otherwise it is loaded
        /// from the device first. Clear removes all apps through ClearAll. Any other purpose
        /// throws.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.Add:
                    return new DummyAsyncTask(true, completed, userState);
                case PurposeOfPrepareSave.Change:
                    if (_AppItems.SyncState == SyncState.sync)
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }
                    else
                    {
                        return _AppItems.Load(completed, userState);
                    }
                case PurposeOfPrepareSave.Clear:
                    return ClearAll(completed, userState);
                default:
                    throw new ArgumentOutOfRangeException("purpose");
            }
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        /// <summary>
        /// Reply handler for ClearAll. Only a response state counts as success: the local list is
        /// emptied and marked sync to match the device. Any other state keeps the contents but
        /// marks the list unsync, so the next Change prepare reloads it.
        /// </summary>
        private void OnIQResponseReply(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                _AppItems.ListClear();                
                _AppItems.SyncState = SyncState.sync;
            }
            else
            {
                _AppItems.SyncState = SyncState.unsync;
            }
        }

        #endregion


        #region IAppManager Members

        /// <summary>
        /// The list is created on first use or emptied before the request is sent. Once the reply
        /// handler runs, the property holds only this request's results; until then it is empty.
        /// </summary>
        public IAsyncTask GetCurrentRunningApp(SyncCompletedHandler complete, object userState)
        {
            if (CurrentRunningApps!=null)
            {
                CurrentRunningApps.Clear();
            }
            else
            {
                CurrentRunningApps = new List<IDeviceAppItem>();
            }
            return AppRequests.GetRunningApps(this.Session, OnIQResponseReply_GetCurrentRunningApp, complete, userState);
        }
        /// <summary>
        /// Appends one AppItem per returned item. An error reply or a null item list leaves the
        /// list empty.
        /// </summary>
        private void OnIQResponseReply_GetCurrentRunningApp(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                var resp = e.GetResponse<AppResponse>();
                if (resp.items != null)
                {
                    foreach (var item in resp.items)
                    {
                        this.CurrentRunningApps.Add(new AppItem(this, item));
                    }
                }                
            }
        }

        /// <summary>
        /// This getter blocks. It sends a prop query for "app" and waits up to 20 * 1000 ms, that
        /// is 20 seconds, for the handler to write the captured result. The result stays false on
        /// an error reply, on a timeout, or when no task is returned.
        /// </summary>
        public bool IsAllowUnMarketInstall
        {
            get
            {
                bool result = false;
                IQResponseEventHandler handler = delegate(object sender, IQResponseEventArgs e)
                {
                    if (e.State == IQResponseType.response)
                    {
                        var response = e.GetResponse<InstallAppResponse>();
                        result = response.unmarket;
                    }
                    _AllowAppInstallTask = null;
                };

                var task = this.Device.Session.SendAsync(new IQPacket(IQPacketType.get, new MediaIQQuery("app", MediaAction.prop)), handler, this);
                // The task is published here so that CancelRunningTask can end the wait early from
                // another caller.
                _AllowAppInstallTask = task;
                if (task != null)
                {
                    if (!task.WaitDone(20 * 1000))
                    {
                        task.Cancel();
                    }
                }
                // The field is cleared again here because after a timeout or a cancel the handler
                // may never run.
                _AllowAppInstallTask = null;
                return result;
            }
        }

        #endregion

        /// <summary>
        /// 应用管理
        /// </summary>
        public AppSyncList AppList
        {
            get
            {
                return this._AppItems;
            }
        }

        /// <summary>
        /// Exposes the same list object as AppList through the IAppItemList interface.
        /// </summary>
        IAppItemList IAppManager.Applications
        {
            get { return this._AppItems; }
        }

        public AndroidDevice Device
        {
            get { return this._device; }
        }

        public DeviceSession Session
        {
            get
            {
                return this._device.Session;
            }
        }

        #region IMobilePrepareSaveSync Members

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Sync| MobileSyncSupports.PrepareSave; }
        }

        #endregion

        #region IMediaCapacitability Members

        /// <summary>
        /// Only .apk files are reported as supported.
        /// </summary>
        static string[] SupportExts = new string[] { ".apk"};

        public string[] SupportFileExtensions
        {
            get { return SupportExts; }
        }

        public IEncodeParams EncodeParams
        {
            get { return null; }
        }

        #endregion

        #region IMediaCapacitability Members


        public MediaCapacitability Capacitabilities
        {
            // Adds Transfer on top of the two flags reported by SyncSupports.
            get { return MediaCapacitability.Sync | MediaCapacitability.PrepareSave | MediaCapacitability.Transfer; }
        }

        #endregion

        #region IAppManager Members


        /// <summary>
        /// Null until GetCurrentRunningApp first runs, and replaced only on that first call; later
        /// calls reuse and empty the list.
        /// </summary>
        public List<IDeviceAppItem> CurrentRunningApps { get; private set; }

        #endregion
	}
}
