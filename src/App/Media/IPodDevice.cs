/*
 * Wraps a connected iOS mobile device and fills a per-device property dictionary from the
 * information it reports. Load throttles requests and queues a SyncOperation on a worker created
 * with ApartmentState.MTA. The operation reads four info dictionaries from the descriptor under
 * its sync lock, then copies values into typed properties and into myDict. It also derives a model
 * label and an icon path, calls OnChanged and OnLoaded, and completes. Callers that ask while a
 * load is running are parked on LoadCompleted and released by OnLoadTaskStatusChanged. Setting
 * Descriptor copies firmware, serial and screen size from it, and renaming writes through to the
 * descriptor under the same lock.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using ZALRELIN.Serialization;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS;
using System.Threading;
using ZALRELIN.Common;

namespace App.Media
{
    /// <summary>
    /// Most properties live in the base class's myDict under string-table keys, so values copied in
    /// bulk by a load and values set through the typed properties share one storage.
    /// </summary>
    class IPodDevice : DeviceInfo, iPodDeviceInfo
    {
        /// <summary>
        /// Minimum gap in milliseconds between two loads that Load starts; calls closer together
        /// than this get the current task back instead of a new one.
        /// </summary>
        const int LoadInterval = 500;
        /// <summary>
        /// Environment.TickCount taken when the last load was queued, compared against the current
        /// tick to apply LoadInterval.
        /// </summary>
        int lastLoadTick;
        /// <summary>
        /// Most recently queued load; returned to throttled callers and used to answer them with
        /// its stored result.
        /// </summary>
        SyncOperation currentLoadTask;
        /// <summary>
        /// Callbacks from callers that asked while a load was running; invoked and then cleared by
        /// OnLoadTaskStatusChanged.
        /// </summary>
        event SyncCompletedHandler LoadCompleted;
        /// <summary>
        /// Set when a load is queued and cleared on the task's first status change; while set, Load
        /// never starts another task.
        /// </summary>
        bool isLoading = false;
        MobileDevice mobileDevice;
        DeviceDescriptor descriptor;
        private string defaultIcon;
        private string deviceName;
        /// <summary>
        /// Stays 0 unless ParseDeviceId finds and parses its hex part.
        /// </summary>
        ulong deviceId;

        Color iconColor;
        /// <summary>
        /// Queue that receives the load tasks; because one gate serves every load of this device,
        /// the tasks are handed off one at a time.
        /// </summary>
        ApartmentGate loadThread = new ApartmentGate(ApartmentState.MTA, true, null);

        /// <summary>
        /// Remembers the base info's large icon as the default icon, because each load overwrites
        /// baseInfo.LargeIcon and must rebuild from the original path.
        /// </summary>
        public IPodDevice(MobileDevice mobileDevice, IDeviceBaseInfo baseInfo)
            : base(baseInfo)
        {
            this.mobileDevice = mobileDevice;
            this.baseInfo = baseInfo;
            this.defaultIcon = baseInfo.LargeIcon;
        }
        /// <summary>
        /// One load pass for its owner: reads device info, fills the owner's properties and
        /// dictionary, reports progress, then signals completion through the base task.
        /// </summary>
        private class SyncOperation : SingleSyncTask
        {
            IPodDevice owner;

            public SyncOperation(
              IPodDevice owner,
              SyncCompletedHandler callback, object userState)
                : base(owner, userState, callback)
            {
                // The owner is dereferenced throughout OnExecute, so a null owner is rejected at
                // construction rather than failing later on the worker.
                if (owner == null)
                {
                    throw new ArgumentNullException(StringTable.ReadString(5059));
                }

                this.owner = owner;
            }
            /// <summary>
            /// Any exception in the pass lands in the catch, which marks the owner Error, bumps
            /// SyncVersion and still calls OnLoaded and NotifyComplete. Waiting callers are
            /// therefore always released.
            /// </summary>
            protected override void OnExecute()
            {
                // The descriptor is read once. If it is null, the first lock call throws and the
                // catch reports a failed load.
                DeviceDescriptor dc = owner.Descriptor;
                try
                {
                    Loger.WriteLine(StringTable.ReadString(3381), LogLevel.Detail);

                    // The owner stays in Doing until Done or Error is set at the end of this
                    // method.
                    owner.SyncState = SyncState.Doing;

                    int progress = 0;
                    NSDictionary domain;

                    NSDictionary bdomain;
                    NSDictionary device;
                    NSDictionary house;
                    try
                    {
                        // All four reads happen under one lock hold. The finally releases the lock
                        // even when a read throws, so other descriptor users such as the
                        // CustomName setter are not blocked.
                        dc.EnterSyncLock();
                        domain = dc.BuildInfoDictionary(string.Empty);
                        bdomain = dc.BuildInfoDictionary(StringTable.ReadString(3424));
                        device = dc.BuildInfoDictionary(StringTable.ReadString(3473));
                        house = dc.BuildInfoDictionary(StringTable.ReadString(3520));
                    }
                    finally
                    {
                        dc.ExitSyncLock();
                    }
                    owner.OSPlatform = App.Embedded.PlatformKind.iOS;
                    if (owner != null)
                    {
                        // The name goes both to the base CustomName and to deviceName, so the
                        // overridden CustomName getter returns it without a write back to the
                        // device.
                        var tag1 = NSDictionary.TryGetString(domain, StringTable.ReadString(3567));
                        owner.SetCustomName(tag1);
                        owner.deviceName = tag1;

                        object ret;
                        // Each property is assigned only when its key is present; a missing key
                        // leaves the value from an earlier load in place.
                        if (domain.TryGetValue(StringTable.ReadString(3588), out ret))
                        {
                            owner.PhoneNumber = ret.ToString();
                        }
                        if (domain.TryGetValue(StringTable.ReadString(3611), out ret))
                        {
                            owner.WiFiAddress = ret.ToString();
                        }
                        if (domain.TryGetValue(StringTable.ReadString(3634), out ret))
                        {
                            owner.IMEI = ret.ToString();
                        }
                        if (domain.TryGetValue(StringTable.ReadString(3707), out ret))
                        {
                            owner.IMSI = ret.ToString();
                        }
                        if (domain.TryGetValue(StringTable.ReadString(3738), out ret))
                        {
                            owner.Bootloader = ret.ToString();
                        }
                        if (domain.TryGetValue(StringTable.ReadString(3789), out ret))
                        {
                            owner.Baseband = ret.ToString();
                        }
                        if (domain.TryGetValue(StringTable.ReadString(3820), out ret))
                        {
                            owner.FirmwareVersion = ret.ToString();
                        }
                        if (domain.TryGetValue(StringTable.ReadString(3302), out ret))
                        {
                            owner.IconFileName = ret.ToString();
                        }
                        if (domain.TryGetValue(StringTable.ReadString(3273), out ret))
                        {
                            owner.PartSerialNumber = ret.ToString();
                        }
                        if (domain.TryGetValue(StringTable.ReadString(3250), out ret))
                        {
                            owner.HardwareModel = ret.ToString();
                        }
                        if (domain.TryGetValue(StringTable.ReadString(3250), out ret))
                        {
                            owner.HardwareModel = ret.ToString();
                        }
                        if (domain.TryGetValue(StringTable.ReadString(3227), out ret))
                        {
                            owner.ProductType = ret.ToString();
                        }
                        if (domain.TryGetValue(StringTable.ReadString(3851), out ret))
                        {
                            var osVersion = ret.ToString();
                            owner.OSVersion = osVersion;
                            try
                            {
                                // System.Version needs at least major and minor parts. "10.3.1"
                                // parses to 10.3.1, but a single number such as "7" throws, and
                                // the empty catch then leaves OSVersionCode unchanged.
                                owner.OSVersionCode = new Version(osVersion);
                            }
                            catch { };
                        }
                        // productName stays empty unless ParseModel produces one; while it is
                        // empty, ModelVariant keeps its previous value.
                        string productName = string.Empty;
                        if (!string.IsNullOrEmpty(owner.ProductType))
                        {
                            // The model label comes from the product type's letters and numbers;
                            // see ParseModel for how a value such as "AB3,2" is split.
                            owner.Model = ParseModel(owner.ProductType, out productName);
                        }
                        if (!string.IsNullOrEmpty(productName))
                        {
                            owner.ModelVariant = productName;
                        }

                        object enabled;
                        if (domain.TryGetValue(StringTable.ReadString(3192), out enabled))
                        {
                            // The value is cast directly, so the stored entry must be a boolean;
                            // any other type throws into the catch.
                            owner.IsEnabled = (bool)enabled;
                        }
                        owner.OSPlatform = App.Embedded.PlatformKind.iOS;
                        // Starting from the default icon each time keeps the colour and product
                        // name from being appended again to the path built by the previous load.
                        var iconPath = owner.defaultIcon;
                        iconPath = IPodDevice.BuildIconPath(productName, iconPath, owner.IconFileName, owner.IconColor);
                        owner.baseInfo.LargeIcon = iconPath;
                        // Raw values are copied under their own keys, and only keys the device
                        // reported are written. The typed properties above read some of these same
                        // keys back.
                        CopyValue(domain, owner.myDict, StringTable.ReadString(3880));
                        CopyValue(domain, owner.myDict, StringTable.ReadString(3227));
                        CopyValue(domain, owner.myDict, StringTable.ReadString(3273));
                        CopyValue(domain, owner.myDict, StringTable.ReadString(3897));
                        CopyValue(domain, owner.myDict, StringTable.ReadString(3920));
                        CopyValue(domain, owner.myDict, StringTable.ReadString(3945));
                        CopyValue(domain, owner.myDict, StringTable.ReadString(3302));
                        CopyValue(domain, owner.myDict, StringTable.ReadString(3972));
                        CopyValue(domain, owner.myDict, StringTable.ReadString(3993));
                        CopyValue(domain, owner.myDict, StringTable.ReadString(3611));
                        CopyValue(domain, owner.myDict, StringTable.ReadString(4024));
                        CopyValue(domain, owner.myDict, StringTable.ReadString(3820));
                        CopyValue(domain, owner.myDict, StringTable.ReadString(4057));
                        CopyValue(domain, owner.myDict, StringTable.ReadString(4088));
                        CopyValue(domain, owner.myDict, StringTable.ReadString(3707));
                        CopyValue(domain, owner.myDict, StringTable.ReadString(4143));
                        CopyValue(domain, owner.myDict, StringTable.ReadString(4198));
                        CopyValue(domain, owner.myDict, StringTable.ReadString(3588));
                        CopyValue(domain, owner.myDict, StringTable.ReadString(3192));
                        CopyValue(domain, owner.myDict, StringTable.ReadString(4253));
                        CopyValue(domain, owner.myDict, StringTable.ReadString(4280));
                        CopyValue(domain, owner.myDict, StringTable.ReadString(4311));
                        CopyValue(domain, owner.myDict, StringTable.ReadString(4330));
                        CopyValue(domain, owner.myDict, StringTable.ReadString(4373));
                        CopyValue(domain, owner.myDict, StringTable.ReadString(4390));
                        CopyValue(domain, owner.myDict, StringTable.ReadString(4433));
                        CopyValue(domain, owner.myDict, StringTable.ReadString(4458));
                        CopyValue(domain, owner.myDict, StringTable.ReadString(4489));
                    }
                    if (device != null)
                    {
                        // Country and language take whatever TryGetString returns for their keys,
                        // so they are reassigned on every load, unlike the key-guarded assignments
                        // above.
                        owner.Country = NSDictionary.TryGetString(device, StringTable.ReadString(4526));
                        owner.Language = NSDictionary.TryGetString(device, StringTable.ReadString(4539));
                        CopyValue(device, owner.myDict, StringTable.ReadString(4556));
                    }

                    if (bdomain != null)
                    {
                        // The level is stored as text: the reported value followed by a
                        // string-table suffix.
                        if (bdomain.ContainsKey(StringTable.ReadString(4573)))
                        {
                            owner.BatteryLevel = bdomain[StringTable.ReadString(4573)].ToString() + StringTable.ReadString(4618);
                        }
                        if (bdomain.ContainsKey(StringTable.ReadString(4621)))
                        {
                            // The charging flag picks Charging or Discharging. The next check can
                            // turn that into External when its flag is true, and otherwise keeps
                            // the result of this step.
                            owner.BatteryStatus = ((bool)bdomain[StringTable.ReadString(4621)] == true) ? (BatteryStatus.Charging) : (BatteryStatus.Discharging);
                        }
                        if (bdomain.ContainsKey(StringTable.ReadString(4656)))
                        {
                            owner.BatteryStatus = ((bool)bdomain[StringTable.ReadString(4656)] == true) ? (BatteryStatus.External) : (owner).BatteryStatus;
                        }
                    }

                    if (house != null)
                    {
                        object ret;
                        if (domain.TryGetValue(StringTable.ReadString(3325), out ret))
                        {
                            owner.BuildVersion = ret.ToString();
                        }
                    }
                    // When TryReportProgress returns true, the load ends as an error. OnLoaded is
                    // called before OnChanged, and SyncVersion is not bumped.
                    SyncResult result = SyncResult;
                    if (SyncStateHelper.TryReportProgress(this, ref result, ref progress, 50))
                    {
                        SyncResult = result;
                        owner.SyncState = SyncState.Error;
                        owner.OnLoaded(new SyncCompletedEventArgs(AsyncState, result, 0, ErrorText));
                        owner.OnChanged(EventArgs.Empty);
                        NotifyComplete();
                        return;
                    }
                    // On success SyncVersion is bumped, then the state is set to Done, and
                    // OnChanged runs before OnLoaded.
                    owner.SyncVersion += 1;
                    SyncResult = SyncResult.Success;
                    owner.SyncState = SyncState.Done;
                    owner.OnChanged(EventArgs.Empty);
                    owner.OnLoaded(new SyncCompletedEventArgs(AsyncState, result, 0, ErrorText));
                    NotifyComplete();
                }
                catch
                {
                    // A failure still bumps SyncVersion, so listeners that compare versions see
                    // that a pass ended.
                    Loger.WriteLine(StringTable.ReadString(4681), LogLevel.Error);
                    owner.SyncVersion += 1;
                    owner.SyncState = ZALRELIN.Device.SyncState.Error;
                    owner.OnChanged(EventArgs.Empty);
                    SyncResult = SyncResult.Failure;
                    owner.OnLoaded(new SyncCompletedEventArgs(AsyncState, Outcome, 0, ErrorMessage));
                    NotifyComplete();
                }
            }
            /// <summary>
            /// Copies a value under the same key it has in the source.
            /// </summary>
            void CopyValue(NSDictionary source, Dictionary<string, object> target, string key)
            {
                CopyValue(source, target, key, key);
            }
            /// <summary>
            /// An absent source key leaves the target untouched, while a present one overwrites any
            /// earlier value, including a null value.
            /// </summary>
            void CopyValue(NSDictionary source, Dictionary<string, object> target, string sourceKey, string targetKey)
            {
                object val;
                if (source.TryGetValue(sourceKey, out val))
                {
                    target[targetKey] = val;
                }
            }
            /// <summary>
            /// Null or empty strings are skipped, so existing entries are not replaced by blanks.
            /// </summary>
            void SetIfNotEmpty(Dictionary<string, object> target, string key, string value)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    target[key] = value;
                }
            }
            /// <summary>
            /// Writes a detail log line before the base completion logic runs.
            /// </summary>
            protected override void OnCompleting(EventArgs e)
            {
                Loger.WriteLine(StringTable.ReadString(4748), LogLevel.Detail);
                base.OnCompleting(e);
            }

            /// <summary>
            /// The leading run of non-digits becomes the family, and the rest is split on commas
            /// into major and minor. For "AB3,2" the loop stops at i=2, giving family "AB", major 3
            /// and minor 2. Only characters before the last one are scanned, so input with no digit
            /// there is returned unchanged and productName stays empty.
            /// </summary>
            string ParseModel(string productType, out string productName)
            {
                productName = string.Empty;
                for (var i = 0; i < productType.Length - 1; i++)
                {
                    char ch = productType[i];
                    if (char.IsNumber(ch))
                    {
                        string family = productType.Substring(0, i);
                        string suffix = string.Empty;
                        var parts = productType.Substring(i).Split(new char[] { ',' });
                        var major = 0;
                        var minor = 0;
                        var format = StringTable.ReadString(4787);
                        // With fewer than two comma parts both numbers stay 0, suffix stays empty and
                        // only the prefix and format are used. A part that does not parse also
                        // counts as 0, which picks the default or no case.
                        if (parts.Length >= 2)
                        {
                            int.TryParse(parts[0], out major);
                            int.TryParse(parts[1], out minor);

                            // The family is compared exactly with string-table entries. Inside a
                            // family, suffix is chosen by major and then by minor, and a family
                            // that matches none keeps suffix empty.
                            if (family == StringTable.ReadString(3117))
                            {
                                switch (major)
                                {
                                    case 1: switch (minor)
                                        {
                                            case 1: suffix = StringTable.ReadString(4802); break;
                                            case 2: suffix = StringTable.ReadString(4807); break;
                                        }
                                        break;
                                    case 2: suffix = StringTable.ReadString(4812);
                                        break;
                                    case 3: switch (minor)
                                        {
                                            case 1:
                                            default: suffix = StringTable.ReadString(4819); break;
                                            case 2: suffix = StringTable.ReadString(4822); break;
                                            case 3: suffix = StringTable.ReadString(4841); break;
                                        }
                                        // For major 3 in this family, productName is set no matter
                                        // which minor was matched.
                                        productName = StringTable.ReadString(4819);
                                        break;
                                    case 4: suffix = StringTable.ReadString(4854);
                                        break;
                                    case 5: switch (minor)
                                        {
                                            case 2:
                                            default: suffix = StringTable.ReadString(4859); break;
                                            case 3: suffix = StringTable.ReadString(4862); productName = StringTable.ReadString(4879); break;
                                            case 4: suffix = StringTable.ReadString(4879); break;
                                        }
                                        break;
                                    case 6: switch (minor)
                                        {
                                            case 1: suffix = StringTable.ReadString(4889); productName = StringTable.ReadString(4884); break;
                                            case 2:
                                            default: suffix = StringTable.ReadString(4884); break;
                                        }
                                        break;
                                    // Any other major number is formatted into a string-table
                                    // pattern, so new versions still get a label.
                                    default: suffix = string.Format(StringTable.ReadString(4906), major); break;
                                }
                            }
                            else if (family == StringTable.ReadString(3108))
                            {
                                // For this family only the major number matters; minor is ignored.
                                suffix = string.Format(StringTable.ReadString(4913), major);
                            }
                            else if (family == StringTable.ReadString(3130))
                            {
                                switch (major)
                                {
                                    case 1: suffix = string.Empty; break;
                                    case 2: switch (minor)
                                        {
                                            case 1: suffix = StringTable.ReadString(4934); productName = StringTable.ReadString(4951); break;
                                            case 2: suffix = StringTable.ReadString(4954); productName = StringTable.ReadString(4951); break;
                                            case 3: suffix = StringTable.ReadString(4969); productName = StringTable.ReadString(4951); break;
                                            case 5: suffix = StringTable.ReadString(4986); break;
                                        }
                                        break;
                                    // Minor 4 keeps the default format. Every other minor switches
                                    // both the format and the suffix.
                                    case 3: if (minor == 4) { suffix = StringTable.ReadString(4819); }
                                        else { format = StringTable.ReadString(4995); suffix = StringTable.ReadString(5010); }
                                        break;
                                    case 4: switch (minor)
                                        {
                                            case 1:
                                            default: format = StringTable.ReadString(4787); suffix = StringTable.ReadString(5017);
                                                break;
                                            case 4: format = StringTable.ReadString(4787); suffix = StringTable.ReadString(5024);
                                                productName = StringTable.ReadString(5024);
                                                break;
                                            case 8: format = StringTable.ReadString(4787); suffix = StringTable.ReadString(5035);
                                                productName = StringTable.ReadString(5035);
                                                break;
                                        }
                                        break;
                                    case 5: format = StringTable.ReadString(4787); suffix = StringTable.ReadString(5048); productName = StringTable.ReadString(5048);
                                        break;
                                    default: suffix = string.Format(StringTable.ReadString(4906), major); break;
                                }
                            }
                        }
                        // A product name chosen in a branch replaces the suffix in the formatted
                        // productName; otherwise productName is built from the same parts as the
                        // model.
                        if (string.IsNullOrEmpty(productName))
                        {
                            productName = string.Format(format, family, suffix);
                        }
                        else
                        {
                            productName = string.Format(format, family, productName);
                        }
                        // The returned model always uses suffix, while productName prefers the
                        // specific label, so the two may differ.
                        return string.Format(format, family, suffix);
                    }
                }
                return productType;
            }
        }
        protected void OnRefresh()
        {
        }
        /// <summary>
        /// The text is split on '_'. The first part that starts with the string-table prefix,
        /// compared case-insensitively, supplies hex digits after that prefix: "1A" gives 26. A
        /// part that does not parse leaves deviceId at 0, because TryParse writes 0 on failure.
        /// </summary>
        void ParseDeviceId(string text)
        {
            string[] parts = text.Split(new char[] { '_' });
            foreach (string part in parts)
            {
                if (part.StartsWith(StringTable.ReadString(3072), StringComparison.InvariantCultureIgnoreCase))
                {
                    ulong.TryParse(part.Substring(StringTable.ReadString(3072).Length), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out deviceId);
                    break;
                }
            }
        }
        /// <summary>
        /// Only non-empty or known values are taken, so blanks in the base info never erase data
        /// already present. The PSN fills both serial numbers.
        /// </summary>
        public override void LoadBaseInfo(IDeviceBaseInfo baseInfo)
        {
            if (!string.IsNullOrEmpty(baseInfo.Manufacturer))
            {
                Manufacturer = baseInfo.Manufacturer;
            }

            if (!string.IsNullOrEmpty(baseInfo.Model))
            {
                Model = baseInfo.Model;
            }

            if (baseInfo.OSPlatform != App.Embedded.PlatformKind.Unknown)
            {
                OSPlatform = baseInfo.OSPlatform;
            }

            if (!string.IsNullOrEmpty(baseInfo.PSN))
            {
                SerialNumber = baseInfo.PSN;
                PartSerialNumber = baseInfo.PSN;
            }

            if (!string.IsNullOrEmpty(baseInfo.LargeIcon))
            {
                // The icon path in the passed base info is rewritten in place, using the
                // ModelVariant, IconFileName and IconColor already known.
                baseInfo.LargeIcon = BuildIconPath(ModelVariant, baseInfo.LargeIcon, IconFileName, IconColor);
            }
        }
        /// <summary>
        /// The first call always starts a load. Later calls start one only when no load is running
        /// and more than LoadInterval milliseconds have passed since the last start.
        /// </summary>
        public override IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // The first load always runs: TickCount is negative while the computer has been up
            // between 24.9 and 49.7 days, and then no interval since the unset tick would pass.
            if ((currentLoadTask == null || Environment.TickCount - lastLoadTick > LoadInterval) && !isLoading)
            {
                // The tick is recorded before queuing, so the throttle counts from the moment the
                // load was requested.
                lastLoadTick = Environment.TickCount;
                SyncOperation task = new SyncOperation(this, callback, userState);

                isLoading = true;
                // The handler is attached before Enqueue, so a status change raised quickly on the
                // worker still reaches it.
                task.StatusChanged += OnLoadTaskStatusChanged;
                currentLoadTask = task;
                loadThread.Enqueue(task);
                return task;
            }
            else
            {
                if (callback != null)
                {
                    // A running load takes the callback when it ends; one that has already
                    // finished within the interval answers it at once with its result.
                    if (isLoading)
                    {
                        LoadCompleted += callback;
                    }
                    else
                    {
                        callback(currentLoadTask, new SyncCompletedEventArgs(userState, currentLoadTask.SyncResult, 0, currentLoadTask.ErrorText));
                    }
                }
                // Both waiting and answered callers get the existing task back, so they can track
                // the same operation.
                return currentLoadTask;
            }
        }
        /// <summary>
        /// Runs on each status change of a load task, and the first change releases all waiting
        /// callbacks. The event list is copied before use and then cleared, so each callback runs
        /// at most once.
        /// </summary>
        private void OnLoadTaskStatusChanged(object sender, EventArgs e)
        {
            SyncOperation task = sender as SyncOperation;
            SyncCompletedHandler handler = LoadCompleted;

            if (task != null)
            {
                if (handler != null)
                {
                    // Waiting callers receive the task's own AsyncState rather than the userState
                    // they passed to Load.
                    handler(sender, new SyncCompletedEventArgs(task.AsyncState, task.SyncResult, 0, task.ErrorText));
                }
            }
            LoadCompleted = null;
            isLoading = false;
        }
        /// <summary>
        /// Returns Size.Empty for models it cannot size, and callers treat that as unknown.
        /// Matching uses a prefix check for two display-model cases, then exact family matches with
        /// FormatVersion. For example, format version 5 in the first family gives 640x1136, and an
        /// unlisted version in either family falls to that family's default.
        /// </summary>
        public static Size GetScreenSize(DeviceDescriptor descriptor)
        {
            // This prefix yields no size, so the caller leaves ScreenSize unchanged for such
            // models.
            if (descriptor.DisplayModel.StartsWith(StringTable.ReadString(3083)))
            {
                return Size.Empty;
            }
            if (descriptor.DisplayModel.StartsWith(StringTable.ReadString(3108)))
            {
                return new Size(240, 320);
            }
            Size size = Size.Empty;
            var formatVersion = descriptor.FormatVersion;
            var ct = descriptor.MinorVersion;
            Size size1 = new Size(320, 480);
            Size size2 = new Size(640, 960);
            Size size3 = new Size(640, 1136);
            Size size4 = new Size(768, 1024);
            Size size5 = new Size(1536, 2048);
            string model = descriptor.DisplayModel;
            if (model == StringTable.ReadString(3117))
            {
                switch (formatVersion)
                {
                    case 1:
                    case 2: size = size1; break;
                    case 3:
                    case 4:
                    default: size = size2; break;
                    case 5:
                    case 6: size = size3; break;
                }
            }
            else if (model == StringTable.ReadString(3130))
            {
                switch (formatVersion)
                {
                    case 1:
                    case 2:
                    default: size = size4; break;
                    case 3:
                    case 4: size = size5; break;
                }
            }
            return size;
        }
        /// <summary>
        /// The compatibility flag is copied only when the descriptor's DataKind has the IsSupported
        /// bit. An empty screen size is not written, so a known size is never cleared.
        /// </summary>
        void UpdateFromDescriptor()
        {
            if (descriptor != null)
            {
                OSVersionCode = descriptor.FirmwareVersion;
                OSVersion = descriptor.FirmwareVersion.ToString();
                SerialNumber = descriptor.Udid;
                if ((descriptor.DataKind & DeviceCapability.IsSupported) == DeviceCapability.IsSupported)
                {
                    IsCompatible = descriptor.IsSupported;
                }
                Size size = GetScreenSize(descriptor);
                if (size.Width != 0 && size.Height != 0)
                {
                    ScreenSize = size;
                }
            }
        }
        /// <summary>
        /// Writes the base name directly and skips the overridden setter, so a load does not push
        /// the name back to the device.
        /// </summary>
        internal void SetCustomName(string value)
        {
            base.CustomName = value;
        }

        /// <summary>
        /// Returns iconPath unchanged unless both iconPath and iconFileName are non-empty. The file
        /// name is replaced by productName when one is given. A colour name from
        /// ColorTranslator.ToHtml, without '#' and lower-cased, is then joined in through a
        /// string-table pattern. Color.Empty gives an empty name, so the colour step is skipped.
        /// </summary>
        private static string BuildIconPath(string productName,  string iconPath, string iconFileName, Color color)
        {
            if (!string.IsNullOrEmpty(iconPath) && !string.IsNullOrEmpty(iconFileName))
            {
                // iconPath is cut into the file name and everything before it.
                string name = Path.GetFileName(iconPath);
                // directory keeps its trailing separator, so the format string
                // can join it with the name directly.
                string directory = iconPath.Substring(0, iconPath.Length - name.Length);
                if (!string.IsNullOrEmpty(productName))
                {
                    // A string-table text is stripped from the product name before it is used as
                    // the file name.
                    name = productName.Replace(StringTable.ReadString(1371), string.Empty);
                }
                if (name.Contains(StringTable.ReadString(3139)))
                {
                    // When the marker is found, the first '#' character is removed and iconPath is
                    // rebuilt from the directory and the new name before the extension is read.
                    name = name.Remove(name.IndexOf('#'), 1);
                    iconPath = Path.Combine(directory, name);
                }
                var extension = Path.GetExtension(iconPath);
                // A named colour such as Color.Red becomes "red", and an unnamed one becomes six
                // hex digits such as "ff0000".
                string colorName = ColorTranslator.ToHtml(color).TrimStart(new char[] { '#' }).ToLower();
                if (!string.IsNullOrEmpty(colorName))
                {
                    // Skip the rebuild only when the extension already ends in this colour and
                    // extension and no productName was given, so a second pass does not add the
                    // colour again.
                    if (!iconPath.EndsWith(colorName + extension) || !string.IsNullOrEmpty(productName))
                    {
                        iconPath = string.Format(StringTable.ReadString(3142), directory, Path.GetFileNameWithoutExtension(name), colorName, extension);
                    }
                }
            }
            return iconPath;
        }

        /// <summary>
        /// Looked up through the USB connection on every read rather than cached.
        /// </summary>
        public IDeviceNodeInfo DeviceNode
        {
            get { return mobileDevice.UsbConnection.DeviceInfo.DeviceNode; }
        }
        /// <summary>
        /// Assigning a descriptor immediately refreshes firmware, serial, compatibility and screen
        /// size from it.
        /// </summary>
        public DeviceDescriptor Descriptor
        {
            get { return descriptor; }
            set { descriptor = value; UpdateFromDescriptor(); }
        }
        /// <summary>
        /// The name read from the device wins, and the base name is used only when none has been
        /// read.
        /// </summary>
        public override string CustomName
        {
            get
            {
                string name = deviceName;
                if (string.IsNullOrEmpty(name))
                {
                    name = base.CustomName;
                }
                return name;
            }
            // Empty or unchanged names are ignored. Without a descriptor the name is kept locally
            // only. With one, the base name is updated first, then the device is written under its
            // sync lock. deviceName changes and OnChanged runs only if the device reads back the
            // same name.
            set
            {
                if (string.IsNullOrEmpty(value) || string.Equals(value, deviceName))
                {
                    return;
                }
                if (descriptor == null)
                {
                    deviceName = value;
                }
                else
                {
                    base.CustomName = value; 
                    try
                    {
                        descriptor.EnterSyncLock();
                        descriptor.DeviceName = value;
                        if (string.Equals(descriptor.DeviceName, value))
                        {
                            deviceName = value;
                            
                            OnChanged(EventArgs.Empty);
                        }
                    }
                    finally
                    {
                        descriptor.ExitSyncLock();
                    }
                }
            }
        }
        /// <summary>
        /// This flag is false until a descriptor with the IsSupported capability bit sets it.
        /// </summary>
        public bool IsCompatible
        {
            get
            {
                return base.GetDictBool(StringTable.ReadString(3169), false);
            }
            set
            {
                myDict[StringTable.ReadString(3169)] = value;
            }
        }
        /// <summary>
        /// Loads store the device's raw value under the same key, so this flag and the copied entry
        /// are one value.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return base.GetDictBool(StringTable.ReadString(3192), false);
            }
            set
            {
                myDict[StringTable.ReadString(3192)] = value;
            }
        }
        /// <summary>
        /// This key is both copied raw by the load and read to drive ParseModel, so an empty value
        /// skips model parsing.
        /// </summary>
        public string ProductType
        {
            get
            {
                return base.GetDictString(StringTable.ReadString(3227), string.Empty);
            }
            set
            {
                myDict[StringTable.ReadString(3227)] = value;
            }
        }
        public string HardwareModel
        {
            get
            {
                return base.GetDictString(StringTable.ReadString(3250), string.Empty);
            }
            set
            {
                myDict[StringTable.ReadString(3250)] = value;
            }
        }
        /// <summary>
        /// Only this class can set the colour. BuildIconPath receives its value on each load and
        /// base-info refresh.
        /// </summary>
        public Color IconColor
        {
            get
            {
                return iconColor;
            }
            private set
            {
                iconColor = value;
            }
        }
        public string PartSerialNumber
        {
            get
            {
                return base.GetDictString(StringTable.ReadString(3273), string.Empty);
            }
            set
            {
                myDict[StringTable.ReadString(3273)] = value;
            }
        }
        public string IconFileName
        {
            get
            {
                return base.GetDictString(StringTable.ReadString(3302), string.Empty);
            }
            set
            {
                myDict[StringTable.ReadString(3302)] = value;
            }
        }
        public string BuildVersion
        {
            get
            {
                return base.GetDictString(StringTable.ReadString(3325), string.Empty);
            }
            set
            {
                myDict[StringTable.ReadString(3325)] = value;
            }
        }
        /// <summary>
        /// Written only when ParseModel yields a non-empty product name; otherwise it returns an
        /// empty string.
        /// </summary>
        public string ModelVariant
        {
            get
            {
                return base.GetDictString(StringTable.ReadString(3358), string.Empty);
            }
            set
            {
                myDict[StringTable.ReadString(3358)] = value;
            }
        }
        /// <summary>
        /// Stays 0 unless ParseDeviceId found a prefixed hex part that parses.
        /// </summary>
        public ulong DeviceId
        {
            get { return deviceId; }
        }
    }
}
