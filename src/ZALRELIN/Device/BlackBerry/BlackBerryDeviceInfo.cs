/*
 * Models a backup device as a device-info object. DeviceInfoField is a plain property bag.
 * BlackBerryDeviceInfo extends it with a dictionary filled from embedded string-table entries in
 * the constructor. Load starts an AsyncTask whose callback sets DisplayName from the backup
 * connection's path and sets Manufacturer, then raises Loaded with the task's completed arguments.
 * Sync capabilities are fixed values: CanSync returns false, the platform is BlackBerry and only
 * loading is offered.
 */
using System;

using System.IO;
using ZALRELIN.Device;
using ZALRELIN.Device.BlackBerry;

using App.Backup.Internal;
using App.Embedded;

namespace ZALRELIN.Device.BlackBerry
{
    class DeviceInfoField
    {
        public string DisplayName { get; set; }
        public string CustomName { get; set; }
        public string Alias { get; set; }
        public string Manufacturer { get; set; }
        public string Brand { get; set; }
        public string Model { get; set; }
        public string Carrier { get; set; }
        public string PhoneNumber { get; set; }
        public string SerialNumber { get; set; }
        public string WiFiAddress { get; set; }
        public string IMEI { get; set; }
        public string IMSI { get; set; }
        public PlatformKind OSPlatform { get; set; }
        public string OSVersion { get; set; }
        public string OSVersionCode { get; set; }
        public string FirmwareVersion { get; set; }
        public System.Drawing.Size ScreenSize { get; set; }
        public string Language { get; set; }
        public string Country { get; set; }
        public string Baseband { get; set; }
        public string Bootloader { get; set; }
        public string BatteryLevel { get; set; }
        public bool HasRoot { get; set; }
        public string TimeZone { get; set; }

    }
}

namespace App.Backup.Internal
{
    class BlackBerryDeviceInfo : DeviceInfoField, IDeviceInfo, IMobileReadSync
    {
        /// <summary>
        /// Kept so that LoadInfo can read the connection path when the task runs, not when this
        /// object is built.
        /// </summary>
        BackupDevice backupDevice;
#pragma warning disable 1591
        public IDeviceInfoDictionary DeviceInfoDict { get { return this.deviceInfoDictionary; } }
#pragma warning restore 1591
        protected DeviceInfoDictionary deviceInfoDictionary;

        public BlackBerryDeviceInfo(BackupDevice backupDevice)
        {
            DeviceInfoDictionary tmpinfo = new DeviceInfoDictionary();
            // Keys and values are looked up by position in the embedded string table. Entry 191
            // also supplies Manufacturer in LoadInfo.
            tmpinfo.Add(EmbeddedStringTable.ReadLengthPrefixedString(615), EmbeddedStringTable.ReadLengthPrefixedString(191));
            tmpinfo.Add(EmbeddedStringTable.ReadLengthPrefixedString(638), string.Empty);
            tmpinfo.Add(EmbeddedStringTable.ReadLengthPrefixedString(659), string.Empty);
            tmpinfo.Add(EmbeddedStringTable.ReadLengthPrefixedString(670), EmbeddedStringTable.ReadLengthPrefixedString(191));
            tmpinfo.Add(EmbeddedStringTable.ReadLengthPrefixedString(695), EmbeddedStringTable.ReadLengthPrefixedString(720));
            this.deviceInfoDictionary = tmpinfo;

            this.backupDevice = backupDevice;

            // Model and Manufacturer start empty and are not null; Manufacturer is filled in only
            // once loading runs.
            Model = string.Empty;
            Manufacturer = string.Empty;
        }

        /// <summary>
        /// Loads the basic info.
        /// </summary>
        /// <param name="baseInfo">The base info.</param>
        public void LoadBaseInfo(IDeviceBaseInfo baseInfo)
        {
        }

        public event BatteryNotifyEventHandler BatteryNotification
        {
            // Handlers passed to add and remove are discarded, so this event never reaches any
            // subscriber.
            add { }
            remove { }
        }

        public event SyncCompletedHandler Loaded;
        public event EventHandler Changed;

        public BatteryStatus BatteryStatus
        { get; private set; }

        /// <summary>
        /// Loads the specified callback.
        /// </summary>
        /// <param name="callback">The callback.</param>
        /// <param name="userState">State of the user.</param>
        /// <returns></returns>
        public ZALRELIN.Device.IAsyncTask Load(ZALRELIN.Device.SyncCompletedHandler callback, object userState)
        {
            // CreateLoadTask returns an unstarted task. Load starts it at once, while direct
            // callers of CreateLoadTask must call Start themselves.
            var task = CreateLoadTask(callback, userState);
            task.Start();
            return task;
        }

        public AsyncTask CreateLoadTask(SyncCompletedHandler callback, object userState)
        {
            return new AsyncTask(LoadAsyncCallback, null, callback, userState);
        }

        private bool LoadAsyncCallback(AsyncTask task, object userState)
        {
            // The info is filled in before Loaded is raised, so handlers see the new DisplayName
            // and Manufacturer. The callback always reports success.
            this.LoadInfo();

            this.ProcessSyncData(task.GetCompletedEventArgs(true));

            return true;
        }
        private void LoadInfo()
        {
            if (this.backupDevice.BackupConnection != null)
            {
                // DisplayName is set only when a connection exists. It is the file name without
                // its extension, so backups/phone1.bak gives "phone1".
                DisplayName = Path.GetFileNameWithoutExtension(
                    this.backupDevice.BackupConnection.DevicePath);
            }

            Manufacturer = EmbeddedStringTable.ReadLengthPrefixedString(191);
        }
        private void ProcessSyncData(SyncCompletedEventArgs args)
        {
            // Copying the handler first means an unsubscribe between the null check and the call
            // cannot cause a null invocation.
            SyncCompletedHandler endHandler = this.Loaded;
            if (endHandler != null)
            {
                endHandler(this, args);
            }
        }
        private void OnChanged(EventArgs e)
        {

            EventHandler handler = this.Changed;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public bool CanSync()
        {
            return false;
        }
        public SyncState SyncState { get; private set; }
        public int SyncVersion { get; private set; }
        /// <summary>
        /// This property hides the base one. Its setter discards the value, and code holding a
        /// DeviceInfoField reference reads and writes the base property instead.
        /// </summary>
        public PlatformKind OSPlatform { get { return PlatformKind.BlackBerry; } set { } }
        public MobileSyncSupports SyncSupports { get { return MobileSyncSupports.ApplicationSyncSupported; } }
        public MobileSyncMethods SupportSyncMethods { get { return MobileSyncMethods.Load; } }
        public Version OSVersionCode { get { return new Version(base.OSVersionCode); } set { base.OSVersionCode = value.ToString(2); } }
    }
}
