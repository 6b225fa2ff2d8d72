/*
 * Describes a device reached over MTP and loads its identity fields in the background. The
 * constructor seeds a four-entry dictionary from resource strings and copies the display name and
 * PSN from the connection. Load then starts an AsyncTask whose work copies manufacturer, model,
 * alias and display name from the connection and raises Loaded. Most interface members return
 * fixed answers, and battery notification handlers are dropped.
 */
using System;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.WinPhone;

namespace ContactSync {
    class DeviceInfoSource : DeviceInfoField, IDeviceInfo, IMobileReadSync {
        readonly MtpDevice _device;

        protected DeviceInfoDictionary deviceInfoDict;

        public BatteryStatus BatteryStatus { get; private set; }

        public IDeviceInfoDictionary DeviceInfoDict {
            get {
                return deviceInfoDict;
            }
        }

        public SyncState SyncState {
            get;
            private set;
        }

        public int SyncVersion {
            get;
            private set;
        }

        /// <summary>
        /// Only DisplayName and IMEI are filled here, and Manufacturer and Model start as empty
        /// strings rather than null until the load task runs.
        /// </summary>
        public DeviceInfoSource(MtpDevice device) {
            deviceInfoDict = new DeviceInfoDictionary {
                {
                    StringResources.Get(1985), StringResources.Get(2008)
                },
                {
                    StringResources.Get(2033), string.Empty
                },
                {
                    StringResources.Get(2054), string.Empty
                },
                {
                    StringResources.Get(2065), StringResources.Get(2090)
                }
            };
            this._device = device;
            Model = string.Empty;
            Manufacturer = string.Empty;
            DisplayName = device.Connection.DeviceInfo.DisplayName;
            IMEI = device.Connection.DeviceInfo.PSN;
        }

        /// <summary>
        /// Starts the task at once and returns it; results arrive through the Loaded event rather
        /// than a return value.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler callback, object userState) {
            var ret = CreateLoadTask(callback, userState);
            ret.Start();
            return ret;
        }
        public void LoadBaseInfo(IDeviceBaseInfo baseInfo) {
        }
        /// <summary>
        /// Builds the task without starting it, so a caller can start it itself; Load is this plus
        /// Start.
        /// </summary>
        public AsyncTask CreateLoadTask(SyncCompletedHandler callback, object userState) {
            return new AsyncTask(new AsyncTaskWorkCallback(onAsyncWork), null, callback, userState);
        }
        /// <summary>
        /// Refreshes the fields first and only then raises Loaded, so handlers see the new values;
        /// the result is true in every case.
        /// </summary>
        private bool onAsyncWork(AsyncTask worker, object args) {
            synchronDeviceInfo();
            onDeviceInfoLoaded(worker.GetCompletedEventArgs(true));
            return true;
        }
        private void synchronDeviceInfo() {
            Manufacturer = _device.Connection.DeviceInfo.Manufacturer;
            Model = _device.Connection.DeviceInfo.Model;
            Alias = _device.Connection.DeviceInfo.Alias;
            // Off Windows, a USB-based device takes its name from the USB node's product string,
            // and an empty name falls back to the connection's display name.
            if (OSUtils.IsWindows) {
                DisplayName = _device.Connection.DeviceInfo.DisplayName;
            } else {
                var usbCore = _device.Connection.DeviceInfo as IUSBDeviceBaseInfo;
                if (usbCore != null) {
                    DisplayName = usbCore.DeviceNode.Product;
                }
                if (string.IsNullOrEmpty(DisplayName)) {
                    DisplayName = _device.Connection.DeviceInfo.DisplayName;
                }
            }
        }
        private void onDeviceInfoLoaded(SyncCompletedEventArgs e) {
            // Copies the delegate to a local before the null check, so a handler removed between
            // the check and the call can't cause a null call.
            SyncCompletedHandler deviceInfoLoaded = this.Loaded;
            if (deviceInfoLoaded != null) {
                deviceInfoLoaded(this, e);
            }
        }

        private void onChanged(EventArgs e) {
            EventHandler changed = this.Changed;
            if (changed != null) {
                changed(this, e);
            }
        }

        public bool CanReadSync() {
            return false;
        }

        #region implement of IMobileReadSync
        /// <summary>
        /// Fixed to Windows; the setter discards its value.
        /// </summary>
        public App.Embedded.PlatformKind OSPlatform {
            get { return App.Embedded.PlatformKind.Windows; }
            set { }
        }

        public MobileSyncSupports SyncSupports {
            get { return MobileSyncSupports.All; }
        }

        public MobileSyncMethods SupportSyncMethods {
            get { return MobileSyncMethods.Load; }
        }

        public event SyncCompletedHandler Loaded;
        
        public event EventHandler Changed;
        /// <summary>
        /// Handlers are neither stored nor raised, so adding or removing one has no effect.
        /// </summary>
        public event BatteryNotifyEventHandler BatteryNotification {
            add { }
            remove { }
        }
        #endregion

        /// <summary>
        /// Hides the base string property with a Version-typed one. The getter parses a resource
        /// string on each call and throws if it isn't a valid version. The setter ignores its value
        /// and writes that same string to the base property.
        /// </summary>
        public Version OSVersionCode {
            get { return new Version(StringResources.Get(1978)); }
            set { base.OSVersionCode = StringResources.Get(1978); }
        }
    }
}
