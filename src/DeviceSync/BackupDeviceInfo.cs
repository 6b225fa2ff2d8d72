/*
 * Supplies device information for a BlackBerry backup rather than a live device. The constructor
 * seeds a five-entry info dictionary from resource strings and blanks Model and Manufacturer.
 * Load, or CreateLoadTask followed by Start, runs DecodeInfo on an AsyncTask. DecodeInfo fills the
 * identity fields through LoadInfo and then raises Loaded. The class reports Read support and the
 * Load method for syncing, and it does not support cancellation or battery events.
 */
using System;
using System.IO;

using App.Embedded;
using ZALRELIN.Device;
using ZALRELIN.Device.BlackBerry;

namespace DeviceSync
{
    internal class BackupDeviceInfo : DeviceInfoField, IDeviceInfo, IMobileReadSync
    {
        private MobileDevice _BBDevice;
        private DeviceNodeInfo _DiskInfo;
        protected DeviceInfoDictionary infoDictionary;

        public BackupDeviceInfo(MobileDevice bbDevice)
        {
            // Keys and default values come from numbered resource strings. The two empty entries
            // are never filled by this class's LoadInfo.
            var defDict = new DeviceInfoDictionary();
            defDict.Add(ResourceStrings.GetResourceString(14697), ResourceStrings.GetResourceString(508));
            defDict.Add(ResourceStrings.GetResourceString(14720), string.Empty);
            defDict.Add(ResourceStrings.GetResourceString(14741), string.Empty);
            defDict.Add(ResourceStrings.GetResourceString(14752), ResourceStrings.GetResourceString(508));
            defDict.Add(ResourceStrings.GetResourceString(14777), ResourceStrings.GetResourceString(14664));
            infoDictionary = defDict;

            _BBDevice = bbDevice;
            _DiskInfo = new DeviceNodeInfo();

            this.Model = string.Empty;
            this.Manufacturer = string.Empty;
        }

        #region IDeviceInfo 成员
        /// <summary>
        /// Left empty: every field is derived from the backup in LoadInfo, so the base info passed
        /// in has no effect.
        /// </summary>
        public void LoadBaseInfo(IDeviceBaseInfo baseInfo)
        {
        }

        public IDeviceInfoDictionary DeviceInfoDict
        {
            get { return infoDictionary; }
        }

        public BatteryStatus BatteryStatus { get; private set; }

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            var task = this.CreateLoadTask(callback, userState);
            task.Start();
            return task;
        }

        public AsyncTask CreateLoadTask(SyncCompletedHandler callback, object userState)
        {
            // Returns the task unstarted, so a caller can hold it before calling Start; Load
            // creates and starts it in one call.
            return new AsyncTask(DecodeInfo, null, callback, userState);
        }

        private bool DecodeInfo(AsyncTask task, object userState)
        {
            LoadInfo();
            // Loaded fires on the task's run after the fields are set, and both the event args and
            // the return value report success whatever LoadInfo found.
            OnLoaded(task.GetCompletedEventArgs(true));
            return true;
        }

        private void LoadInfo()
        {
            this.Alias = string.Empty;

            this.Manufacturer = ResourceStrings.GetResourceString(508);
            this.SerialNumber = ResourceStrings.GetResourceString(14664);
            // The display name is the backup's file name without directory or extension, for
            // example phone.bak becomes phone.
            this.DisplayName = Path.GetFileNameWithoutExtension(_BBDevice.BackupName);
        }

        private void OnLoaded(SyncCompletedEventArgs e)
        {
            if (this.Loaded != null)
                this.Loaded(this, e);
        }

        public event SyncCompletedHandler Loaded;

        private void OnChanged(EventArgs e)
        {
            if (this.Changed != null)
                this.Changed(this, e);
        }

        public event EventHandler Changed;

        /// <summary>
        /// The accessors are empty, so added handlers are dropped and no battery event can reach a
        /// subscriber.
        /// </summary>
        public event BatteryNotifyEventHandler BatteryNotification { add { } remove { } }

        public bool SupportsCancel()
        {
            return false;
        }

        public SyncState SyncState { get; private set; }
        public int SyncVersion { get; private set; }

        #endregion

        #region IMobileInfo 成员

        public PlatformKind OSPlatform
        {
            get { return PlatformKind.BlackBerry; }
            // The value is ignored; the platform always reads back as BlackBerry.
            set { ;}
        }

        #endregion

        #region IMobileSync 成员

        public MobileSyncSupports SyncSupports { get { return MobileSyncSupports.Read; } }

        public MobileSyncMethods SupportSyncMethods { get { return MobileSyncMethods.Load; } }

        #endregion

        /// <summary>
        /// Hides the base string with a Version. The setter stores only major and minor, so setting
        /// 4.7.1 reads back as 4.7. A parseable value must be set before reading, because Version's
        /// string constructor rejects null or malformed text.
        /// </summary>
        public new Version OSVersionCode
        {
            get { return new Version(base.OSVersionCode); }
            set { base.OSVersionCode = value.ToString(2); }
        }
    }
}
