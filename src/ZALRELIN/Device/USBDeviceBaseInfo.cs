/*
 * Ties the platform-neutral device description from DeviceBaseInfo to one USB device node. Refresh
 * reloads the node, reads its configuration descriptor to infer an Android or Windows platform and
 * Android bootloader mode from interface class triples, then fills manufacturer, model and
 * friendly name from the node and, on Windows, from the device's WPD object.
 * GetExpectInterfaceCompat maps each platform to the class GUID and class/subclass/protocol triple
 * of the interface the device should expose, and FindExpectInterface, ContainsExpertInterface and
 * ExpectInterfaceStatus use it to locate that interface and report on it. Equality and hashing go
 * through the device node.
 */
using System;
using System.Text;
using System.Windows.WPD;
using App.Embedded;
using ZALRELIN.Common;
using ZALRELIN.Device.Interop;
using ZALRELIN.Device.MtpPlatform;
namespace ZALRELIN.Device
{
    ///<summary>
    ///代表设备基础信息对象。
    ///</summary>
    public class USBDeviceBaseInfo : DeviceBaseInfo, IUSBDeviceBaseInfo
    {
		#region 字段

		/// <summary>
		/// Set by both constructors; Refresh, InitNames and GetHashCode test it for null, while the
		/// other members use it directly.
		/// </summary>
		private DeviceNodeInfo deviceNodeInfo;
		private DeviceDriverInstallState driverInstallState;
		/// <summary>
		/// Becomes true once TaskCallback has taken a friendly name or model from the WPD device;
		/// after that InitNames no longer queries WPD, and nothing here sets it back to false.
		/// </summary>
		private bool hasWpdName;
		private ulong ecid;

		#endregion

		#region 构造函数

		/// <summary>
		/// The base gets an empty serial here because the node is only built in the body; PSN is
		/// then copied from the node's SerialNumber.
		/// </summary>
		public USBDeviceBaseInfo(string id, string alias, string manufacturer, string brand, string model, PlatformKind osplatform, string smallIcon, string largeIcon, bool isUnknown)
            : base(id, string.Empty, alias, manufacturer, brand, model, osplatform, smallIcon, largeIcon, isUnknown)
        {
			deviceNodeInfo = new DeviceNodeInfo(id);
			PSN = deviceNodeInfo.SerialNumber;
            // Refresh is virtual, so an override in a derived class runs here before that class's
            // constructor body.
            Refresh();
        }

        /// <summary>
        /// deviceNode must not be null, since its Id and SerialNumber are read in the base call.
        /// </summary>
        public USBDeviceBaseInfo(DeviceNodeInfo deviceNode, string alias, string manufacturer, string brand, string model, PlatformKind osplatform, string smallIcon, string largeIcon, bool isUnknown)
            : base(deviceNode.Id, deviceNode.SerialNumber, alias, manufacturer, brand, model, osplatform, smallIcon, largeIcon, isUnknown)
        {
			deviceNodeInfo = deviceNode;
            Refresh();
        }
        #endregion

        #region 方法

        /// <summary>
        /// 刷新。
        /// </summary>
        public override void Refresh()
        {
            // Closed by EndUpdate in the finally block, so the update scope ends even if
            // descriptor reading or name lookup throws.
            BeginUpdate();
            try
            {
                base.Refresh();
                // Copied to a local so the null check and the uses that follow see the same
                // reference.
                var node = deviceNodeInfo;
                if (node != null)
                {
                    // Passes false for rescan, reloading the node's data only.
                    node.Refresh(false);
                    PSN = deviceNodeInfo.SerialNumber;

					DescriptorTools.ConfigDescriptor interfaceInfo = default(DescriptorTools.ConfigDescriptor);
                    // Located by parent id and port number; if the descriptor can't be read or
                    // lists no interfaces, platform detection is skipped but InitNames still runs.
                    if (DescriptorTools.TryGetConfigDescriptor(node.ParentId, node.PortNum, ref interfaceInfo)
                        && interfaceInfo.Interfaces != null)
                    {
                        // Enum.IsDefined is true only when node.VID equals a value declared in
                        // that enum; both tests are done once, before the loop.
                        bool isAndroidVender = Enum.IsDefined(typeof(AndroidVenderIds), node.VID);
                        bool isWinPhoneVid = Enum.IsDefined(typeof(WindowsPhoneVenderIds), node.VID);
                        // The first interface matching one of the three cases ends the loop, so
                        // later interfaces are not examined.
                        foreach (var infActInfo in interfaceInfo.Interfaces)
                        {
							// Class 255, subclass 66, protocol 1 from an Android vendor sets
							// Android only while the platform is Unknown; with a platform already
							// known, none of the cases below can match it either and the loop
							// moves on.
							if (OSPlatform == PlatformKind.Unknown
                                    && isAndroidVender
                                    && infActInfo.bInterfaceClass == 255
                                    && infActInfo.bInterfaceSubClass == 66
                                    && infActInfo.bInterfaceProtocol == 1
                                )
                            {
                                OSPlatform = PlatformKind.Android;
                                break;
                            }
                            else if (isAndroidVender
                                && infActInfo.bInterfaceClass == 255
                                && infActInfo.bInterfaceSubClass == 66
                                && infActInfo.bInterfaceProtocol == 3
                                )
                            {
                                // Protocol 3 marks bootloader mode and does not require Unknown,
                                // so a device whose platform is already set still switches to
                                // Bootloader while keeping that platform.
                                if (OSPlatform == PlatformKind.Unknown)
                                {
                                    OSPlatform = PlatformKind.Android;
								}
								WorkingMode = DeviceWorkingMode.Bootloader;

								break;
							}
                            else if (isWinPhoneVid && OSPlatform == PlatformKind.Unknown
                                 && infActInfo.bInterfaceClass == 255
                                 && infActInfo.bInterfaceSubClass == 255
                                 && infActInfo.bInterfaceProtocol == 255)
                            {
                                // 255/255/255 from a Windows Phone vendor marks a Windows device,
                                // again only while no platform is known.
                                OSPlatform = PlatformKind.Windows;
                                break;
                            }
                        }
                    }

                    // Runs after detection because InitNames ignores the node's manufacturer and
                    // product strings once WorkingMode is Bootloader.
                    InitNames();
                }

            }
            finally
            {
                EndUpdate();
            }
        }

        protected override void InitNames()
        {
            base.InitNames();
			var node = deviceNodeInfo;
            if (node != null)
            {
                // When called from Refresh this scope sits inside Refresh's own BeginUpdate scope,
                // so the scopes nest.
                BeginUpdate();
                try
                {
                    if (WorkingMode != DeviceWorkingMode.Bootloader)
                    {
                        // The node's manufacturer is taken only if not empty, no manufacturer has
                        // been detected, and it differs (ignoring case) from both resource
                        // strings.
                        if (!string.IsNullOrEmpty(node.Manufacturer)
                            && !ManufacturerDetected
                            && !string.Equals(node.Manufacturer, ResourceStrings.GetString(831), StringComparison.InvariantCultureIgnoreCase)
                            && !string.Equals(node.Manufacturer, ResourceStrings.GetString(202), StringComparison.InvariantCultureIgnoreCase)
                            )
                        {
                            Manufacturer = node.Manufacturer;
                        }

                        // The product becomes Model under a similar rule, but is also rejected
                        // when it starts with either of two resource strings or ends with one;
                        // these checks are ordinal ignore-case, while the manufacturer checks
                        // above use the invariant culture.
                        if (!string.IsNullOrEmpty(node.Product)
                            && !ModelDetected
                            && !node.Product.StartsWith(ResourceStrings.GetString(846), StringComparison.OrdinalIgnoreCase)
                            && !node.Product.StartsWith(ResourceStrings.GetString(831), StringComparison.OrdinalIgnoreCase)
                            && !node.Product.EndsWith(ResourceStrings.GetString(831), StringComparison.OrdinalIgnoreCase)
                            && !string.Equals(node.Product, ResourceStrings.GetString(202), StringComparison.OrdinalIgnoreCase))
                        {
                            Model = node.Product;
                        }
                    }

                    // WPD names are looked up on every refresh until one has been found.
                    if (!hasWpdName)
                    {
                        UseWindowsNames(node);
                    }
                }
                finally
                {
                    EndUpdate();
                }
            }
        }
        /// <summary>
        /// Calls TaskCallback synchronously and only on Windows.
        /// </summary>
        private void UseWindowsNames(IDeviceNodeInfo node)
        {
            if (OSUtils.IsWindows)
            {
                TaskCallback(node);
            }
        }
        private void TaskCallback(object state)
        {
            // state must be an IDeviceNodeInfo; any other type throws InvalidCastException here.
            IDeviceNodeInfo node = (IDeviceNodeInfo)state;
            // All four start empty, so values that are not found are skipped by the IsNullOrEmpty
            // checks below.
            string firmwareVersion = string.Empty, manufacturer = string.Empty, model = string.Empty, friendlyName = string.Empty;
            if (OSUtils.IsWindows)
            {
                var wpdNode = node.WpdNode;
                if (wpdNode != null)
                {
					// Opened by the WPD child node's id plus the USB serial; a null result leaves
					// all four values empty.
					var wpdObject = PortableDeviceHelper.CreateDevice(wpdNode.Id, node.SerialNumber);
                    if (wpdObject != null)
                    {
                        manufacturer = wpdObject.Device.Manufacturer;
                        model = wpdObject.Device.Model;
                        friendlyName = wpdObject.Device.FriendlyName;
                        firmwareVersion = wpdObject.Device.FirmwareVersion;
                    }
                }
            }
            else
            {
				// This branch fills no firmware version, so OSVersion is never set from it.
				var mtpDevice = MtpDeviceManager.GetTmpMtpDeviceByID(node.WpdId, 1);
                if (mtpDevice != null)
                {
                    manufacturer = mtpDevice.Manufacturer;
                    model = mtpDevice.Model;
                    friendlyName = mtpDevice.FriendlyName;
                }
            }

            BeginUpdate();
            try
            {
                if (!string.IsNullOrEmpty(manufacturer))
                {
                    // A WPD manufacturer replaces one taken from the node, but only while
                    // ManufacturerDetected is false.
                    if (!ManufacturerDetected)
                    {
                        Manufacturer = manufacturer;
                    }
                }

                if (!string.IsNullOrEmpty(friendlyName))
                {
                    // Taken only when it differs from the model ignoring case, e.g. friendly name
                    // "Abc" with model "ABC" leaves FriendlyName unchanged and hasWpdName false.
                    if (!string.Equals(friendlyName, model, StringComparison.CurrentCultureIgnoreCase))
                    {
                        FriendlyName = friendlyName;
                        hasWpdName = true;
                    }
                }

                // Unlike the manufacturer, a WPD model overwrites Model whatever ModelDetected
                // says.
                if (!string.IsNullOrEmpty(model))
                {
                    Model = model;
                    hasWpdName = true;
                }

                // Used only if it starts with a digit and the current version is missing or has
                // major 0, e.g. "4.2.1" gives 4.2.1 while "V4.2" is ignored.
                if (!StringUtils.IsNullOrWhiteSpace(firmwareVersion) && char.IsDigit(firmwareVersion, 0))
                {
                    if (base.OSVersion == null || base.OSVersion.Major == 0)
                    {
                        try
                        {
                            OSVersion = new Version(firmwareVersion);
                        }
                        catch (Exception e)
                        {
                            // The Version constructor throws on strings such as "4" (one part) or
                            // "4.2a"; the error is logged and OSVersion keeps its value.
                            Common.Loger.WriteLine(ResourceStrings.GetString(863), e);
                        }
                    }
                }
            }
            finally
            {
                EndUpdate();
            }
        }
        /// <summary>
        /// Any IUSBDeviceBaseInfo is compared through DeviceNodeInfo.Equals on the two nodes; other
        /// objects fall back to the base comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            var second = obj as IUSBDeviceBaseInfo;
            if (second != null)
            {
                return deviceNodeInfo.Equals(second.DeviceNode);
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// Hashes the same node Equals compares, so equal objects hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            if (deviceNodeInfo != null)
            {
                return deviceNodeInfo.GetHashCode();
            }
            return base.GetHashCode();
        }

        /// <summary>
        /// The node's id changes first, then Id here, so both report newId.
        /// </summary>
        public void ChangeId(string newId)
        {
			deviceNodeInfo.ChangeId(newId);
            Id = newId;
        }

        /// <summary>
        /// Keeps only the class GUID of the platform's expected interface; false for platforms with
        /// no entry.
        /// </summary>
        public bool GetExpectInterfaceClassGuid(out Guid classGuid)
        {
            int classId, protId, subClassId;
            return GetExpectInterfaceCompat(out classGuid, out classId, out subClassId, out protId);
        }

        /// <summary>
        /// Uses the current OSPlatform; an override changes what FindExpectInterface,
        /// FindExpectInterfaceByClass and ExpectInterfaceStatus look for, but not
        /// ContainsExpertInterface, which calls the static overload.
        /// </summary>
        public virtual bool GetExpectInterfaceCompat(out Guid classGuid, out int classId, out int subClassId, out int protId)
        {
            return GetExpectInterfaceCompat(OSPlatform, out classGuid, out classId, out subClassId, out protId);
        }
        /// <summary>
        /// The switch matches exact values only, so Unknown, BlackBerry, MTK, Backup or a combined
        /// value such as Android|iOS (3) reaches the end: zeros, Guid.Empty and false.
        /// </summary>
        public static bool GetExpectInterfaceCompat(PlatformKind platform, out Guid classGuid, out int classId, out int subClassId, out int protId)
        {
            switch (platform)
            {
                case PlatformKind.Android:
                    classGuid = DeviceClassGuids.AndroidUSBClassId;
                    classId = 255;
                    subClassId = 66;
                    protId = 1;
                    return true;
                case PlatformKind.iOS:
                    classGuid = DeviceClassGuids.IOSUSBInterfaceId;
                    classId = 6;
                    subClassId = 1;
                    protId = 1;
                    return true;
                case PlatformKind.iPod:
                    classGuid = DeviceClassGuids.IOSUSBClassId;
                    classId = 8;
                    subClassId = 6;
                    protId = 80;
                    return true;
                // Symbian and Windows return true with Guid.Empty, so a GUID search for them looks
                // for Guid.Empty.
                case PlatformKind.Symbian:
                    classId = 2;
                    subClassId = 11;
                    protId = 1;
                    classGuid = Guid.Empty;
                    return true;
                case PlatformKind.Windows:
                    classId = 255;
                    subClassId = 255;
                    protId = 255;
                    classGuid = Guid.Empty;
                    return true;
            }
            classId = 0;
            subClassId = 0;
            protId = 0;
            classGuid = Guid.Empty;
            return false;
        }
        /// <summary>
        /// Used only by the iOS branch of FindExpectInterface; the default asks the node's
        /// four-part IsCompatible.
        /// </summary>
        public virtual bool IsCompatible(IDeviceNodeInfo node, Guid gclass, int classId, int subClassId, int protId)
        {
            return node.IsCompatible(gclass, classId, subClassId, protId);
        }

        public IDeviceNodeInfo FindExpectInterface()
        {
            IDeviceNodeInfo interfaceInfo = null;
            Guid classGuid;
            int classId, subClassId, protId;
            if (GetExpectInterfaceCompat(out classGuid, out classId, out subClassId, out protId))
            {
                // iOS with a GUID matches on GUID and triple, every other platform on the triple
                // alone; the node itself is returned when it matches, otherwise its children are
                // searched recursively.
                if (OSPlatform == PlatformKind.iOS && classGuid.CompareTo(Guid.Empty) != 0)
                {
					if (IsCompatible(deviceNodeInfo, classGuid, classId, subClassId, protId))
                    {
						return deviceNodeInfo;
                    }
                    else
                    {
						// Updated first so the search sees the current child list.
						deviceNodeInfo.Children.Update();
						interfaceInfo = deviceNodeInfo.Children.Find(classGuid, classId, subClassId, protId, true);
                    }
                }
                else
                {
					if (deviceNodeInfo.IsCompatible(classId, subClassId, protId))
                    {
						return deviceNodeInfo;
                    }
                    else
                    {
						deviceNodeInfo.Children.Update();
						interfaceInfo = deviceNodeInfo.Children.Find(classId, subClassId, protId, true);
                    }
                }
            }

            // Falls back to a GUID-only search; for a platform with no entry this also yields
            // null, because GetExpectInterfaceClassGuid returns false.
            if (interfaceInfo == null)
            {
                interfaceInfo = FindExpectInterfaceByClass();
            }
            return interfaceInfo;
        }
        public bool ContainsExpertInterface()
        {
            return ContainsExpertInterface(OSPlatform);
        }
        /// <summary>
        /// Reads the configuration descriptor by Id and compares triples only, never the GUID or
        /// child nodes; e.g. for Android an interface 255/66/1 gives true, while a bootloader
        /// device exposing only 255/66/3 gives false.
        /// </summary>
        public bool ContainsExpertInterface(PlatformKind platform)
        {
            Guid classGuid;
            int classId, subClassId, protId;
            //android or other platform
            if (GetExpectInterfaceCompat(platform, out classGuid, out classId, out subClassId, out protId))
            {
				if (deviceNodeInfo != null)
                {
                    DescriptorTools.ConfigDescriptor deviceMap = default(DescriptorTools.ConfigDescriptor);
					if (DescriptorTools.TryGetConfigDescriptor(Id, ref deviceMap) && deviceMap.Interfaces != null)
                    {
                        foreach (var infActInfo in deviceMap.Interfaces)
                        {
                            if (infActInfo.bInterfaceClass == classId
                                 && infActInfo.bInterfaceSubClass == subClassId
                                 && infActInfo.bInterfaceProtocol == protId)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
        public IDeviceNodeInfo FindExpectInterfaceByClass()
        {
            Guid classGuid;
            IDeviceNodeInfo interfaceInfo = null;
            if (GetExpectInterfaceClassGuid(out classGuid))
            {
				// Unlike FindExpectInterface, no Children.Update is made before this search.
				interfaceInfo = deviceNodeInfo.Children.Find(classGuid, true);
                if (interfaceInfo == null)
                {
                    //win driver package compat with mtp driver
                    if (OSPlatform == PlatformKind.Android)
                    {
						interfaceInfo = deviceNodeInfo.Children.Find(DeviceClassGuids.AndroidWinUSBClassId, true);
                    }
                }
            }
            return interfaceInfo;
        }

        /// <summary>
        /// Each read runs FindExpectInterface, which may update the child list. Found interface:
        /// its status; none found but the platform has an entry: Unknown; only platforms without an
        /// entry report the node's own status.
        /// </summary>
        public DeviceNodeStatus ExpectInterfaceStatus
        {
            get
            {
                var infoNode = FindExpectInterface();
                if (infoNode != null)
                {
                    return infoNode.Status;
                }

                Guid classGuid;
                int classId, subClassId, protId;
                if (GetExpectInterfaceCompat(out classGuid, out classId, out subClassId, out protId))
                {
                    return DeviceNodeStatus.Unknown;
                }

				return deviceNodeInfo.Status;
            }
        }

        #endregion

        #region IUSBDeviceBaseInfo 成员

        public bool HasWpdName
        {
            get { return hasWpdName; }
        }

        /// <summary>
        /// Same node as DeviceNode, typed as the interface.
        /// </summary>
        IDeviceNodeInfo IUSBDeviceBaseInfo.DeviceNode
        {
			get { return deviceNodeInfo; }
        }
        public DeviceNodeInfo DeviceNode
        {
			get { return deviceNodeInfo; }
        }
		/// <summary>
		/// Plain storage; nothing in this class reads ECID or DriverInstallState.
		/// </summary>
		public ulong ECID
		{
			get { return ecid; }
			set { ecid = value; }
		}
        public DeviceDriverInstallState DriverInstallState
        {
            get
            {
                return driverInstallState;
            }
            set
            {
                driverInstallState = value;
            }
        }
        #endregion

    }
}
