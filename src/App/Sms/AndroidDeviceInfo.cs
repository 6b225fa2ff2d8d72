/*
 * Holds the details of one connected Android device, filled by a device-info query over the device
 * session and kept current by battery, screen and notify-service packets the device pushes. Each
 * constructor stores the device, sets the sync state to None and registers three packet handlers
 * on the session's dispatcher. Load sends the query and, on a response, copies the device record
 * into properties, many of which live in the base class's string dictionary. The sync state moves
 * from None to Receiveing when Load starts, then to Received or Failed. The version-code property
 * maps the parsed OS version to named Android releases and back.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.WPD;
using System.Xml;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace App.Sms
{
    /// <summary>
    /// Adds Android-specific fields to DeviceInfo; most values come from Load, and the rest come
    /// from pushed packets or the Check* queries.
    /// </summary>
    class AndroidDeviceInfo : DeviceInfo, IAndroidDeviceInfo
    {
        /// <summary>
        /// Owning device; every query, packet handler, connection lookup and daemon lookup in this
        /// class goes through it.
        /// </summary>
        private AndroidDevice _Device;

        /// <summary>
        /// Stays null until Load copies the account from the device record.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _GoogleAccount = null;

        /// <summary>
        /// Written only by Load, from the device record's haspermanent field.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _Haspermanent;

        /// <summary>
        /// Written only by the CheckScreenRotation response; pushed screen packets do not touch it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ScreenRotation _ScreenRotation;

        /// <summary>
        /// Written both by the pushed isrunning packet and by the CheckNotifySevice response.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _IsNotifySeviceRuning = false;
        /// <summary>
        /// Raised from ScreenNotify, with the wire screenstate integer cast to ScreenStatus.
        /// </summary>
        public event ScreenStatusChangedEventHandler ScreenStatusChanged;
        /// <summary>
        /// Raised only on the pushed-packet path, with this as sender and null args;
        /// CheckNotifySevice updates the flag without raising it.
        /// </summary>
        public event EventHandler NotifySeviceStatusChanged;

        /// <summary>
        /// The connection mode decides what the base info supplies: in Bootloader mode nothing is
        /// copied, in Normal mode both the address (as WiFiAddress) and the Id (as IMEI) are
        /// copied, and in any other mode only the address is.
        /// </summary>
        public AndroidDeviceInfo(AndroidDevice device, IDeviceBaseInfo baseInfo)
            : base(baseInfo)
        {
            _Device = device;

            // Starts every instance as not yet loaded, so callers can tell that Load has not run.
            this.SyncState = ZALRELIN.Device.SyncState.None;

            if (_Device.Connection.Mode != DeviceConnectionMode.Bootloader)
            {
                this.WiFiAddress = baseInfo.Address;

                if (_Device.Connection.Mode == DeviceConnectionMode.Normal)
                {
                    this.IMEI = baseInfo.Id;
                }
            }

            // Handlers are registered after the fields are set, so a packet dispatched right away
            // already finds _Device assigned.
            InitBroadCast();
        }

        /// <summary>
        /// SerialNumber takes whatever IMEI the base holds after base(baseInfo) ran, and the
        /// connection mode is not consulted here.
        /// </summary>
        public AndroidDeviceInfo(AndroidDevice device, DeviceBaseInfo baseInfo, string pid)
            : base(baseInfo)
        {
            _Device = device;

            this.SyncState = ZALRELIN.Device.SyncState.None;
            SerialNumber = base.IMEI;

            InitBroadCast();
        }

        /// <summary>
        /// Returns the state to None so a later Load is treated as a fresh sync.
        /// </summary>
        internal void ResetSyncState()
        {
            this.SyncState = ZALRELIN.Device.SyncState.None;
        }

        public override void LoadBaseInfo(IDeviceBaseInfo baseInfo)
        {
            // Adds nothing to the base behaviour; Android fields are filled by Load.
            base.LoadBaseInfo(baseInfo);
        }

        /// <summary>
        /// Seeds the dictionary keys with empty strings so their getters return empty text before
        /// Load. The VELLEVIK_MAC_ADDRESS and device.name keys are not seeded; Load writes them
        /// through the indexer.
        /// </summary>
        protected override void InternalInitialize()
        {
            this.myDict.Add("magicString", string.Empty);
            this.myDict.Add("containsChinese", string.Empty);
            this.myDict.Add("SDCard AvailableMemory", string.Empty);
            this.myDict.Add("SDCard Capacity", string.Empty);
            this.myDict.Add("IPAddress", string.Empty);
            this.myDict.Add("Processor", string.Empty);
            this.myDict.Add("MemoryCapacity", string.Empty);
            this.myDict.Add("Available Memory", string.Empty);
            this.myDict.Add("VELLEVIK_PRODUCT_NAME", string.Empty);
            this.myDict.Add("VELLEVIK_PRODUCT_VERSION", string.Empty);
            this.myDict.Add("VELLEVIK_PRODUCT_ID", string.Empty);
            this.myDict.Add("VELLEVIK_PRODUCT_BUILD", string.Empty);
            this.myDict.Add("VELLEVIK_PRODUCT_SOLUTION_VERSION", string.Empty);
            this.myDict.Add("VELLEVIK_PRODUCT_HOMEPAGE", string.Empty);
            this.myDict.Add("VELLEVIK_PRODUCT_MANUAL_DOWNLOAD", string.Empty);
            this.myDict.Add("VELLEVIK_PRODUCT_UPGRADE_DESCRIPTION", string.Empty);
            this.myDict.Add("VELLEVIK_PRODUCT_UPGRADE_INFOMATION", string.Empty);
            this.myDict.Add("VELLEVIK_PRODUCT_UPGRADE_APK_URL", string.Empty);
            this.myDict.Add("VELLEVIK_ANDROID_OS_VERSION", string.Empty);
            this.myDict.Add("VELLEVIK_PRODUCT_UPGRADE_FORCE", string.Empty);
        }

        /// <summary>
        /// Routes three pushed actions from the session's dispatcher to the handlers below: battery
        /// notify, screen notify and notify-service isrunning.
        /// </summary>
        private void InitBroadCast()
        {
            _Device.Session.PacketDispatcher.AddHandler(BatteryAction.notify, new ReceivePacketHandler(BatteryNotify));
            _Device.Session.PacketDispatcher.AddHandler(ScreenAction.notify, new ReceivePacketHandler(ScreenNotify));
            _Device.Session.PacketDispatcher.AddHandler(NotifyAction.isrunning, new ReceivePacketHandler(IsNotifyRuning));
        }

        /// <summary>
        /// A null element is ignored. The flag changes and the event fires only when the packet
        /// parses into a body with an item.
        /// </summary>
        private void IsNotifyRuning(object sender, XmlElement e)
        {
            if (e == null)
            {
                return;
            }
            // The body type passed here decides how the XML element is read into packet.Body; the
            // as-cast below turns a mismatch into null.
            MsgResponsePacket packet = new MsgResponsePacket(e, typeof(MGNotifySeviceBody));
            var body = packet.Body as MGNotifySeviceBody;
            if (body != null && body.item != null)
            {
                IsNotifySeviceRuning = body.item.isrunning;
                if (NotifySeviceStatusChanged != null)
                {
                    NotifySeviceStatusChanged(this, null);
                }
            }
        }

        /// <summary>
        /// Ignores null elements and packets without an item, and forwards the raw state to
        /// subscribers without storing it.
        /// </summary>
        private void ScreenNotify(object sender, XmlElement e)
        {
            if (e == null)
            {
                return;
            }

            MsgResponsePacket packet = new MsgResponsePacket(e, typeof(ScreenStatusNotifyMsgBody));
            var body = packet.Body as ScreenStatusNotifyMsgBody;
            if (body != null && body.item != null)
            {
                // The wire integer is cast straight to ScreenStatus, so the device's numbering
                // must match the enum's values.
                int status = body.item.screenstate;

                if (ScreenStatusChanged != null)
                {
                    ScreenStatusChanged((ScreenStatus)status);
                }
            }
        }

        /// <summary>
        /// Stores the battery status on every parsed packet, but raises the battery notification
        /// only when the level parses as a number.
        /// </summary>
        private void BatteryNotify(object sender, XmlElement e)
        {
            if (e == null)
            {
                return;
            }

            MsgResponsePacket packet = new MsgResponsePacket(e, typeof(BatteryNotifyMsgBody));
            var body = packet.Body as BatteryNotifyMsgBody;
            if (body != null && body.item != null)
            {
                string level = body.item.batterylevel;
                // The wire value is shifted down by one before the cast, so a device status of 2
                // gives BatteryStatus.Low (1); this runs even when the level below fails to
                // parse.
                BatteryStatus status = (BatteryStatus)(body.item.batterystatus - 1);
                BatteryStatus = status;

                // An empty or null level still leaves the status from above in place; only
                // BatteryLevel and the notification are skipped.
                if (string.IsNullOrEmpty(level) == false)
                {
                    int value = 0;
                    // One trailing percent sign is stripped before parsing, so "85%" gives 85 for
                    // the event, while BatteryLevel keeps the original "85%" text.
                    if (int.TryParse(level.TrimEnd('%'), out value))
                    {
                        this.BatteryLevel = level;
                        this.OnBatteryNotification(new BatteryNotifyEventArgs((BatteryNotifyType)body.item.batterystate, status, value));
                    }
                }
            }
        }

        /// <summary>
        /// Sends a DeviceInfoQuery and handles the reply in the lambda below, which may run after
        /// this method has returned the task.
        /// </summary>
        public override IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // Set before sending, so observers can see a load in progress until the response
            // handler replaces the state.
            this.SyncState = ZALRELIN.Device.SyncState.Receiveing;
            return _Device.Session.SendAsync(new IQPacket(IQPacketType.get, new IQQuery(IQQuery.DeviceInfoQuery)),
                new IQResponseEventHandler(
                (sender, e) =>
                {
                    // Any state other than response counts as failure, and the properties keep
                    // their previous values.
                    if (e.State == IQResponseType.response)
                    {
                        this.SyncState = ZALRELIN.Device.SyncState.Received;
                        var device = e.GetResponse<DeviceinfoResponse>().deviceinfo;

                        if (device != null)
                        {
                            this.Brand = DataConverter.CapitalizeFirst(device.brand);
                            string manufacturer = this.Manufacturer;
                            // The manufacturer is replaced only when no base info exists or the
                            // base info did not detect it. A reported "xiaolanren" (any case)
                            // keeps the current Manufacturer, which is still assigned back.
                            if (this.baseInfo == null || !this.baseInfo.ManufacturerDetected)
                            {
                                if (string.Compare(device.manufacturer, "xiaolanren", true) != 0)
                                {
                                    manufacturer = DataConverter.CapitalizeFirst(device.manufacturer);
                                }

                                this.Manufacturer = manufacturer;
                            }

                            // The model is taken from the device only when the USB base info gives
                            // no WPD name, so a WPD name wins over the reported model.
                            if (this.baseInfo == null || !(this.baseInfo is IUSBDeviceBaseInfo) || !(this.baseInfo as IUSBDeviceBaseInfo).HasWpdName)
                            {
                                var model = device.model;
                                if (model != null)
                                {
                                    // Removes a leading manufacturer name case-insensitively:
                                    // manufacturer "Samsung" and model "SAMSUNG SM-G900" give "
                                    // SM-G900", which Trim turns into "SM-G900".
                                    if (model.ToLower().StartsWith(manufacturer.ToLower()))
                                    {
                                        model = model.Substring(manufacturer.Length);
                                    }
                                }

                                // The untrimmed model is compared, so a value that differs only by
                                // spaces is still written, trimmed.
                                if (model != null && model != this.Model)
                                {
                                    this.Model = model.Trim();
                                }
                            }

                            this.Processor = device.processor;
                            // Memory strings such as "2048KB" become whole megabytes through
                            // GetMemory; see the example there.
                            this.MemoryCapacity = GetMemory(device.memtotal);
                            this.AvailableMemory = GetMemory(device.memfree);

                            this.IMEI = device.imei;

                            this.Bootloader = device.bootloader;
                            this.Baseband = device.baseband;
                            this.BatteryLevel = device.batterylevel;
                            this.PhoneNumber = device.number;

                            // Any nonzero value counts as true for both root flags; the second one
                            // goes to the daemon manager, not to this object.
                            this.HasRoot = device.phoneroot != 0;

                            _Device.DaemonManager.HasRootPower = device.myroot != 0;

                            this.Carrier = device.carrier;
                            this.OSVersion = device.osversion;
                            this.Haspermanent = device.haspermanent;
                            // Parses only when the first character is a digit, so "4.4.2" gives
                            // 4.4.2. A bare "4" fails because Version needs at least major.minor,
                            // and an empty or null string also throws; the catch swallows all of
                            // these.
                            try
                            {
                                if (char.IsDigit(device.osversion, 0))
                                {
                                    this.OSVersionCode = new Version(device.osversion);
                                }
                            }
                            catch (Exception)
                            {
                            }

                            // Falls back to the SDK number when parsing left no version or a major
                            // of 0. Because an older value is kept when set, a failed parse on a
                            // later Load keeps the previous code.
                            if (this.OSVersionCode == null || this.OSVersionCode.Major == 0)
                            {
                                // SDK 20 or 21 gives 5.0 and 22 gives 5.1. Any other SDK of 20 or
                                // more, such as 23, also gives 5.0, and anything below 20 gives
                                // 2.2.
                                switch (device.sdk)
                                {
                                    case 20:
                                    case 21:
                                        this.OSVersionCode = new Version(5, 0);
                                        break;
                                    case 22:
                                        this.OSVersionCode = new Version(5, 1);
                                        break;
                                    default:
                                        if (device.sdk >= 20)
                                        {
                                            this.OSVersionCode = new Version(5, 0);
                                        }
                                        else
                                        {
                                            this.OSVersionCode = new Version(2, 2);
                                        }

                                        break;
                                }
                            }

                            this.ScreenSize = new Size(device.widthpixels, device.heightpixels);
                            this.AndroidId = device.deviceid;
                            this.GoogleAccount = device.googleaccount;

                            this.DaemonVersion = _Device.DaemonManager.Version;

                            // The dictionary's device.name entry tracks the connection's address,
                            // not the reported device name.
                            this.myDict["device.name"] = _Device.Connection.DeviceInfo.Address;

                            string timeZone = null;
                            // Reads the persist.sys.timezone property through adb for the physical
                            // serial, with a timeout argument of 20000. A failed read and an empty
                            // value both end as "Pacific Time".
                            if (AdbHelper.GetDeviceProp(null, this.PhysicalSerial, "persist.sys.timezone", 20000, out timeZone))
                            {
                                if (string.IsNullOrEmpty(timeZone) == false)
                                {
                                    this.TimeZone = timeZone;
                                }
                                else
                                {
                                    this.TimeZone = "Pacific Time";
                                }
                            }
                            else
                            {
                                this.TimeZone = "Pacific Time";
                            }

                            // A null locale leaves Language and Country as they were.
                            string language = device.locale;
                            if (language != null)
                            {
                                try
                                {
                                    System.Globalization.CultureInfo culture;
                                    try
                                    {
                                        // First tries the locale as a full culture name; if that
                                        // throws, the loop below looks for a culture whose two- or
                                        // three-letter ISO language name matches, and the first
                                        // match wins.
                                        culture = System.Globalization.CultureInfo.GetCultureInfo(language);
                                    }
                                    catch (Exception)
                                    {
                                        culture = null;
                                        foreach (System.Globalization.CultureInfo ci in System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.AllCultures))
                                        {
                                            if (string.Equals(ci.TwoLetterISOLanguageName, language, StringComparison.InvariantCultureIgnoreCase)
                                                || string.Equals(ci.ThreeLetterISOLanguageName, language, StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                culture = ci;
                                                break;
                                            }
                                        }
                                    }

                                    if (culture != null)
                                    {
                                        this.Language = culture.NativeName;

                                        // RegionInfo built from a neutral culture's LCID, such as
                                        // plain "en", throws ArgumentException. The outer catch
                                        // traces it, so Language is already set and Country keeps
                                        // its old value.
                                        System.Globalization.RegionInfo region = new System.Globalization.RegionInfo(culture.LCID);
                                        if (region != null)
                                        {
                                            this.Country = region.NativeName;
                                        }
                                    }
                                    else
                                    {
                                        // When no culture matched, the text is split on hyphens,
                                        // so "xx-YY" sets Language to "xx" and Country to "YY".
                                        string[] parts = language.Split('-');
                                        if (parts.Length > 0)
                                        {
                                            this.Language = parts[0];
                                            if (parts.Length > 1)
                                            {
                                                this.Country = parts[1];
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    System.Diagnostics.Trace.WriteLine(ex.Message);
                                }
                            }

                            // SyncVersion and OnChanged move only when a device record came back; a
                            // response without one still ends as Received.
                            this.SyncVersion++;

                            this.OnChanged(e);
                        }
                    }
                    else
                    {
                        // Failure leaves every property and SyncVersion unchanged.
                        this.SyncState = ZALRELIN.Device.SyncState.Failed;
                    }

                    // Completion is reported on every path, failures included, first through
                    // the Loaded event and then through the caller's callback when one came in
                    // as user state.
                    SyncCompletedEventArgs args = e.ToSyncCompletedEventArgs(_Device, this);
                    this.OnLoaded(args);
                    if ((e.UserState is SyncCompletedHandler))
                    {
                        ((SyncCompletedHandler)e.UserState)(this, args);
                    }
                }), callback, userState);
        }

        /// <summary>
        /// Converts through bytes and divides back down with integer division: "2048KB" is
        /// 2,097,152 bytes, which gives "2MB", while "1536KB" gives "1MB". Unparsed input gives
        /// "0MB".
        /// </summary>
        private string GetMemory(string memory)
        {
            return string.Format(System.Globalization.NumberFormatInfo.InvariantInfo, "{0}MB", GetMemoryByteSize(memory) / 1024 / 1024);
        }

        /// <summary>
        /// Accepts only a KB, MB or GB suffix in any case, with an integer before it. "1.5GB",
        /// "512" and null all return 0. A space before the suffix still parses, because TryParse
        /// allows trailing white space.
        /// </summary>
        private long GetMemoryByteSize(string memory)
        {
            if (!string.IsNullOrEmpty(memory))
            {
                long value;

                if (memory.EndsWith("KB", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (long.TryParse(memory.Substring(0, memory.Length - 2), out value))
                    {
                        return value * 1024;
                    }
                }
                else if (memory.EndsWith("MB", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (long.TryParse(memory.Substring(0, memory.Length - 2), out value))
                    {
                        return value * 1024 * 1024;
                    }
                }
                else if (memory.EndsWith("GB", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (long.TryParse(memory.Substring(0, memory.Length - 2), out value))
                    {
                        return value * 1024 * 1024 * 1024;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Requires the connection's info to be an IUSBDeviceBaseInfo; the direct cast throws for
        /// any other type.
        /// </summary>
        public IDeviceNodeInfo DeviceNode
        {
            get
            {
                return ((IUSBDeviceBaseInfo)_Device.Connection.DeviceInfo).DeviceNode;
            }
        }

        /// <summary>
        /// Load passes this serial to adb when it reads the time zone property.
        /// </summary>
        public string PhysicalSerial
        {
            get
            {
                return _Device.Connection.DeviceInfo.PSN;
            }
        }

        /// <summary>
        /// In Bootloader mode the name is also written as the friendly name of the WPD device found
        /// through the USB node. The base value is updated in every mode, even when no WPD object
        /// is found.
        /// </summary>
        public override string CustomName
        {
            get
            {
                return base.CustomName;
            }
            set
            {
                if (_Device.Connection.Mode == DeviceConnectionMode.Bootloader)
                {
                    var info = _Device.Connection.DeviceInfo as IUSBDeviceBaseInfo;
                    if (info != null)
                    {
                        var node = info.DeviceNode.WpdNode;
                        if (node != null)
                        {
                            var wpdObject = PortableDeviceHelper.CreateDevice(node.Id, info.PSN);
                            if (wpdObject != null)
                            {
                                wpdObject.FriendlyName = value;
                            }
                        }
                    }
                }

                base.CustomName = value;
            }
        }

        /// <summary>
        /// Both version parts read OSVersionCode directly, so they need it set, normally by Load.
        /// </summary>
        public int OSMajorVersion
        {
            get { return this.OSVersionCode.Major; }
        }

        public int OSMinorVersion
        {
            get { return this.OSVersionCode.Minor; }
        }

        /// <summary>
        /// Maps the parsed version to a release name: 4.4 gives KitKat, 4.3 gives JellyBean, 2.3
        /// and later 2.x give Gingerbread, and any other 1.x gives First. A major of 0 is read as
        /// Froyo, and 6 or higher gives Unknown.
        /// </summary>
        public AndroidVersionCode AndroidVersionCode
        {
            get
            {
                switch (OSMajorVersion)
                {
                    case 0:
                        return AndroidVersionCode.Froyo;
                    case 1:
                        switch (OSMinorVersion)
                        {
                            case 5:
                                return AndroidVersionCode.Cupcake;
                            case 6:
                                return AndroidVersionCode.Donut;
                            default:
                                return AndroidVersionCode.First;
                        }
                    case 2:
                        switch (OSMinorVersion)
                        {
                            case 0:
                            case 1:
                                return AndroidVersionCode.Eclair;
                            case 2:
                                return AndroidVersionCode.Froyo;
                            case 3:
                            default:
                                return AndroidVersionCode.Gingerbread;
                        }
                    case 3:
                        return AndroidVersionCode.Honeycomb;
                    case 4:
                        switch (OSMinorVersion)
                        {
                            case 0:
                                return AndroidVersionCode.IceCreamSandwich;
                            case 1:
                            case 2:
                            case 3:
                                return AndroidVersionCode.JellyBean;
                            case 4:
                            default:
                                return AndroidVersionCode.KitKat;
                        }
                    case 5:
                        return AndroidVersionCode.Lollipop;
                }

                return AndroidVersionCode.Unknown;
            }
            // Writes only the OSVersion string, never OSVersionCode. Unknown and First match no
            // case and leave OSVersion unchanged.
            internal set
            {
                switch (value)
                {
                    case AndroidVersionCode.Cupcake:
                        this.OSVersion = "1.5";
                        break;
                    case AndroidVersionCode.Donut:
                        this.OSVersion = "1.6";
                        break;
                    case AndroidVersionCode.Eclair:
                        this.OSVersion = "2.1";
                        break;
                    case AndroidVersionCode.Froyo:
                        this.OSVersion = "2.2";
                        break;
                    case AndroidVersionCode.Gingerbread:
                        this.OSVersion = "2.3";
                        break;
                    case AndroidVersionCode.Honeycomb:
                        this.OSVersion = "3.0";
                        break;
                    case AndroidVersionCode.IceCreamSandwich:
                        this.OSVersion = "4.0";
                        break;
                    case AndroidVersionCode.JellyBean:
                        this.OSVersion = "4.1";
                        break;
                    case AndroidVersionCode.KitKat:
                        this.OSVersion = "4.4";
                        break;
                    case AndroidVersionCode.Lollipop:
                        this.OSVersion = "5.0";
                        break;
                }
            }
        }

        public string GoogleAccount
        {
            get { return _GoogleAccount; }
            set { _GoogleAccount = value; }
        }

        /// <summary>
        /// The Android ID is stored under the VELLEVIK_MAC_ADDRESS key in the info dictionary.
        /// </summary>
        public string AndroidId
        {
            get
            {
                // Passes string.Empty as the fallback for when the key holds no value.
                return GetDictString("VELLEVIK_MAC_ADDRESS", string.Empty);
            }
            set
            {
                this.myDict["VELLEVIK_MAC_ADDRESS"] = value;
            }
        }

        /// <summary>
        /// Processor and the two memory properties share their dictionary keys with
        /// InternalInitialize's seeds, including the space in "Available Memory".
        /// </summary>
        public string Processor
        {
            get { return GetDictString("Processor", string.Empty); }
            set { this.myDict["Processor"] = value; }
        }

        public string MemoryCapacity
        {
            get { return GetDictString("MemoryCapacity", string.Empty); }
            set { this.myDict["MemoryCapacity"] = value; }
        }

        public string AvailableMemory
        {
            get { return GetDictString("Available Memory", string.Empty); }
            set { this.myDict["Available Memory"] = value; }
        }

        /// <summary>
        /// The daemon version is stored under the VELLEVIK_ANDROID_OS_VERSION key, not under an OS
        /// version key.
        /// </summary>
        public string DaemonVersion
        {
            get { return GetDictString("VELLEVIK_ANDROID_OS_VERSION", string.Empty); }
            set { this.myDict["VELLEVIK_ANDROID_OS_VERSION"] = value; }
        }

        /// <summary>
        /// Has a private setter, so only Load changes it.
        /// </summary>
        public bool Haspermanent
        {
            get { return _Haspermanent; }
            private set { _Haspermanent = value; }
        }

        public ScreenRotation ScreenRotation
        {
            get { return _ScreenRotation; }
            private set { _ScreenRotation = value; }
        }

        public bool IsNotifySeviceRuning
        {
            get { return _IsNotifySeviceRuning; }
            private set { _IsNotifySeviceRuning = value; }
        }

        /// <summary>
        /// Asks the device for its current screen rotation. Only a response carrying a
        /// screenRotation updates the property, and no event is raised; the caller learns of
        /// completion through completed.
        /// </summary>
        public IAsyncTask CheckScreenRotation(SyncCompletedHandler completed, object userState)
        {
            return _Device.Session.SendAsync(
                new IQPacket(IQPacketType.get, new DeviceInfoQuery(MediaAction.screen)),
                new IQResponseEventHandler(
                    (sender, e) =>
                    {
                        if (e.State == IQResponseType.response)
                        {
                            DeviceScreenRotation response = e.GetResponse<DeviceScreenRotation>();
                            if (response != null && response.screenRotation != null)
                            {
                                // The wire rotation number is cast straight to ScreenRotation.
                                ScreenRotation = (ScreenRotation)response.screenRotation.rotation;
                            }
                        }
                    }), completed, userState);
        }

        /// <summary>
        /// Queries whether the notify service runs and stores the answer without raising
        /// NotifySeviceStatusChanged.
        /// </summary>
        public IAsyncTask CheckNotifySevice(SyncCompletedHandler completed, object userState)
        {
            return _Device.Session.SendAsync(
                new IQPacket(IQPacketType.get, new NotifyQuery(NotifyAction.isrunning)),
                new IQResponseEventHandler(
                    (sender, e) =>
                    {
                        if (e.State == IQResponseType.response)
                        {
                            NotifyResponse response = e.GetResponse<NotifyResponse>();
                            IsNotifySeviceRuning = response.isrunning;
                        }
                    }), completed, userState);
        }

        /// <summary>
        /// Sends the appjump notify query without a response handler, so the outcome reaches the
        /// caller only through the task and completed.
        /// </summary>
        public IAsyncTask OpenNotifyView(SyncCompletedHandler completed, object userState)
        {
            return _Device.Session.SendAsync(new IQPacket(IQPacketType.get, new NotifyQuery(NotifyAction.appjump)), (IQResponseEventHandler)null, completed, userState);
        }

        #region IAndroidDeviceInfo 成员

        /// <summary>
        /// Exposes, through the interface, the root flag that Load sets from the record's phoneroot
        /// field.
        /// </summary>
        bool IAndroidDeviceInfo.HasRoot
        {
            get { return base.HasRoot; }
        }
        #endregion
    }
}
