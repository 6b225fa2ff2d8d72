using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Linq;
using System.IO;
using App.Embedded;
using ZALRELIN.Common;
using ZALRELIN.Device.Interop;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Provides helper methods to find, query, enable, disable and remove 
    /// device nodes for each driver installed on a computer.
    /// </summary>
    /// <remarks>
    /// Exposes device node information to the end user.
    /// </remarks>
    public class DeviceNodeInfo : IDeviceNodeInfo
    {
        string id;
        string parentId;
        int address;
        int portNum;
        int locationId;
        string manufacturer;
        string product;
        string serial;
        string hardwareId;
        string driverKey;
        string devicePath;
        string physicalDeviceObjectName;

        int vid;
        int pid;
        int classId;
        int subClassId;
        int protId;

        List<string> oldIdList = new List<string>();
        DeviceNodeInfoList _Children = null;

        /// <summary>
        /// Creates an instance of DeviceInfo class
        /// </summary>
        public DeviceNodeInfo()
            : this(String.Empty)
        {
        }

        /// <summary>
        /// Creates an instance of DeviceInfo class
        /// </summary>
        /// <param name="id">Device instance id.</param>
        public DeviceNodeInfo(string id)
        {
            this.id = id;
            Load();
        }

        /// <summary>
        /// Refreshes device info.
        /// </summary>
        public void Load()
        {
            DescriptorTools.ConfigDescriptor oldlp = default(DescriptorTools.ConfigDescriptor);

            if (!String.IsNullOrEmpty(id))
            {
                // Every id this node loads is recorded, so OldIds keeps the full history of ids
                // after ChangeId or Relocate.
                AssignOldId(id);

                driverKey = String.Empty;
                devicePath = String.Empty;
                physicalDeviceObjectName = String.Empty;

                serial = DescriptorTools.GetDeviceInstanceSerial(id);
                hardwareId = DescriptorTools.GetDeviceHardwareId(id);
                // VID and PID text is parsed as hexadecimal, so "1A2B" gives 6699. If parsing
                // fails, TryParse sets the field to 0.
                Int32.TryParse(DescriptorTools.GetDeviceInstanceVid(id), NumberStyles.HexNumber, null, out this.vid);
                Int32.TryParse(DescriptorTools.GetDeviceInstancePid(id), NumberStyles.HexNumber, null, out this.pid);

                // Only USB mass-storage instances are resolved through their parent hub and port.
                // Other devices keep the values parsed from the instance id.
                if (DescriptorTools.IsInstanceUsbDasd(id))
                {
                    this.parentId = DescriptorTools.GetDeviceInstanceParentByDrive(id);
                    this.portNum = DescriptorTools.GetDeviceInstancePortNumByDrive(id);

                    // When the hub port descriptor is found, its values replace the VID, PID and
                    // serial parsed above. The port descriptor is taken as the more accurate
                    // source.
                    if (DescriptorTools.FindInstanceAtusAndProblem(ParentId, PortNum, ref oldlp))
                    {
                        this.locationId = oldlp.LocationInformation;
                        this.vid = oldlp.VendorID;
                        this.pid = oldlp.ProductID;
                        this.manufacturer = oldlp.Mfg;
                        this.product = oldlp.FriendlyName;
                        this.serial = oldlp.SerialNumber;
                        this.address = oldlp.Address;
                        this.classId = oldlp.classIdx;
                        this.subClassId = oldlp.subClassIdx;
                        this.protId = oldlp.protIdx;
                    }
                    else
                    {
                        // No port descriptor was found, so only the class, subclass and protocol
                        // codes are filled. Location, address, manufacturer and product keep their
                        // previous values.
                        DescriptorTools.FillUsbDrvInfo(id, ref this.classId, ref this.subClassId, ref this.protId);
                    }
                }
            }
            else
            {
                // With no id there is nothing to query. The cached strings are cleared so the lazy
                // getters below will fetch them again.
                serial = String.Empty;
                driverKey = String.Empty;
                devicePath = String.Empty;
            }
        }

        /// <summary>
        /// Determines whether the specified object describes the same device.
        /// </summary>
        /// <returns>True if both describe the same device, false otherwise.</returns>
        public override bool Equals(object obj)
        {
            IDeviceNodeInfo another = obj as IDeviceNodeInfo;

            if (another != null)
            {
                // Instance ids are compared without regard to case, so ids differing only in
                // letter case describe the same device.
                bool same = String.Equals(id, another.Id, StringComparison.OrdinalIgnoreCase);

                // Off Windows the instance id alone is not enough: the serial number must also
                // match before the ids count as the same device.
                if (!OSUtils.IsWindows)
                    same &= String.Equals(SerialNumber, another.SerialNumber, StringComparison.OrdinalIgnoreCase);

                if (!same)
                {
                    // Fallback match for a device whose instance id changed after replugging:
                    // vendor, parent, address, manufacturer and product must all agree. Product id
                    // is not compared, so a device that re-enumerates under another PID can still
                    // match.
                    same = (VID == another.VID &&
                            ParentId == another.ParentId &&
                            Address == another.Address &&
                            String.Equals(Manufacturer, another.Manufacturer, StringComparison.OrdinalIgnoreCase) &&
                            String.Equals(Product, another.Product, StringComparison.OrdinalIgnoreCase) &&
                            ((!String.IsNullOrEmpty(another.SerialNumber) && !String.IsNullOrEmpty(this.SerialNumber) || another.Address != Address) ?
                                String.Equals(serial, another.SerialNumber, StringComparison.OrdinalIgnoreCase) : true));
                }

                return same;
            }
            else
            {
                // Objects that are not IDeviceNodeInfo fall back to reference equality.
                return base.Equals(obj);
            }
        }

        /// <summary>
        /// Serves as a hash function for this type.
        /// </summary>
        /// <returns>A hash code for the current System.Object.</returns>
        public override int GetHashCode()
        {
            // The hash uses only the id, while Equals can also match devices whose ids differ. Two
            // such equal objects can hash differently, so hashed collections may not treat them as
            // one.
            if (!String.IsNullOrEmpty(id))
                return StringComparer.OrdinalIgnoreCase.GetHashCode(id);
            else
                return base.GetHashCode();
        }

        /// <summary>
        /// Returns a String that represents the current Object.
        /// </summary>
        /// <returns>Device instance id.</returns>
        public override string ToString()
        {
            if (!String.IsNullOrEmpty(id))
                return id;
            else
                return base.ToString();
        }

        /// <summary>
        /// Saves the device instance id. 
        /// </summary>
        /// <param name="newId">New device instance id.</param>
        public void ChangeId(string newId)
        {
            // A null or empty id is ignored, so the current id is never cleared through this
            // method.
            if (!String.IsNullOrEmpty(newId))
            {
                // The comparison is case sensitive. An id that differs only in case still triggers
                // a full reload.
                if (!String.Equals(id, newId))
                {
                    id = newId;
                    Load();
                }
            }
        }

        /// <summary>
        /// Assign the old device instance id. 
        /// </summary>
        /// <param name="oldId">Old device instance id.</param>
        public void AssignOldId(string oldId)
        {
            if (!oldIdList.Contains(oldId))
                oldIdList.Add(oldId);
        }

        /// <summary>
        /// Refreshes device information.
        /// </summary>
        /// <param name="rescan">Specifies whether to scan for new devices.
        /// When true, rebuilds the device tree as well, which is expensive operation.
        /// </param>
        public void Refresh(bool rescan)
        {
            if (OSUtils.IsWindows)
            {
                // Retriggering enumeration runs only on Windows with rescan set and a known id.
                // Otherwise the data is just reloaded.
                if (rescan)
                {
                    if (!String.IsNullOrEmpty(id))
                    {
                        DeviceOperations.RetriggerDeviceInstance(id);
                    }
                }
            }

            Load();
            // Children are updated after Load so that the child list is rebuilt for the id Load
            // has just used.
            Children.Update();
        }

        /// <summary>
        /// Enables, disables and reboots a device.
        /// </summary>
        /// <param name="stateChange">New state for the device.</param>
        /// <returns>An <see cref="IAsyncTask"/> with the status of the operation</returns>
        public IAsyncTask ChangeState(DeviceNodeStateChange stateChange)
        {
            if (OSUtils.IsWindows)
            {
                return DeviceOperations.ChangeDeviceInstanceState(id, stateChange);
            }
            else
            {
                // Off Windows no state change is attempted. A completed dummy task reporting false
                // is returned instead.
                return new DummyAsyncTask(false, null);
            }
        }

        /// <summary>
        /// Eject a device using the given options
        /// </summary>
        /// <param name="options">options used to tweak how the device is ejected.</param>
        /// <returns>True if the device could be ejected, false otherwise.</returns>
        public bool Eject(EjectDeviceOptions options)
        {
            // Only the Silent flag is passed on. Any other EjectDeviceOptions flags have no effect
            // here.
            return DescriptorTools.DisableDeviceInstance(id, (options & EjectDeviceOptions.Silent) == EjectDeviceOptions.Silent);
        }

        /// <summary>
        /// Eject a removable storage attached the device as USBSTOR interface
        /// </summary>
        /// <returns>True if the device could be ejected, false otherwise.</returns>
        public bool EjectUsbStor()
        {
            if (OSUtils.IsWindows)
            {
                // The second argument makes the search go through the whole subtree. If no child
                // exposes this interface, nothing is ejected and the method returns false.
                IDeviceNodeInfo rootNode = this.Children.Find(DeviceClassGuids.GUID_DEVINTERFACE_USBCDROM, true);
                if (rootNode != null)
                {
                    return DriveOperations.EjectDeviceFromUsbDevice(this.VID, rootNode.PhysicalDeviceObjectName);
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether the device is compatible with the specified values.
        /// </summary>
        public virtual bool IsCompatible(Guid gclass, int classId, int subClassId, int protId)
        {
            // An empty Guid means matching by class, subclass and protocol codes. Any other Guid
            // means matching by device class or interface membership only, and the codes are
            // ignored.
            return (gclass.CompareTo(Guid.Empty) == 0 && classId == this.classId && subClassId == this.subClassId && protId == this.protId) ||
                   (gclass.CompareTo(Guid.Empty) != 0 && IsCompatible(gclass));
        }

        /// <summary>
        /// Determines whether the device is compatible with the specified Guid.
        /// </summary>
        /// <param name="gclass">Input Guid to test for compatibily.</param>
        /// <returns>True if the device is a member of the input Guid. False otherwise.</returns>
        public bool IsCompatible(Guid gclass)
        {
            IEnumerable<DescriptorTools.DeviceEntry> driveInfos = DescriptorTools.FindDeviceInstancesOfDevclass(gclass, null, true, true, true);

            // divice interface is compatible
            foreach (DescriptorTools.DeviceEntry deviceInfo in driveInfos)
            {
                if (String.Equals(deviceInfo.InstanceId, this.id, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            // If no enumerated instance has this id, the device still matches when its own setup
            // class GUID equals the given one.
            return gclass == ClassGuid;
        }

        /// <summary>
        /// Determines whether the device is compatible with the specified values.
        /// </summary>
        public bool IsCompatible(int classId, int subClassId, int protId)
        {
            return (classId == this.classId && subClassId == this.subClassId && protId == this.protId);
        }

        /// <summary>
        /// Determines whether the device is compatible with the specified values.
        /// </summary>
        public bool IsCompatible(int classId, int subClassId)
        {
            return (classId == this.classId && subClassId == this.subClassId);
        }

        /// <summary>
        /// Determines whether the device is compatible with the specified value.
        /// </summary>
        public bool IsCompatible(int classId)
        {
            return (classId == this.classId);
        }

        /// <summary>
        /// Determines whether the device is compatible with the specified id.
        /// </summary>
        public bool IsCompatible(string compatibleId)
        {
            string[] ids = DescriptorTools.GetDeviceCompatibleIds(id);
            foreach (string compatId in ids)
            {
                // Compatible ids are compared without regard to case.
                if (String.Compare(compatId, compatibleId, true) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Relocates the device.
        /// </summary>
        /// <returns>true if success, false otherwise.</returns>
        public bool Relocate()
        {
            if (!String.IsNullOrEmpty(id))
            {
                // This comparison is case sensitive, unlike IsSame. An entry with the same id in
                // another case goes on to IsSame, which matches it and reloads the node.
                IEnumerable<DescriptorTools.DeviceEntry> driveInfos = DescriptorTools.FindDeviceInstances(Guid.Empty, ResourceStrings.GetString(547), true);

                foreach (DescriptorTools.DeviceEntry deviceInfo in driveInfos)
                {
                    if (deviceInfo.InstanceId == this.id)
                    {
                        return true;
                    }
                    else if (IsSame(deviceInfo.InstanceId))
                    {
                        // The first enumerated instance that IsSame accepts becomes this node's
                        // id. The earlier id stays in OldIds because Load records it.
                        id = deviceInfo.InstanceId;
                        Load();

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Is it the same device as the instanceId
        /// </summary>
        /// <param name="instanceId">instance id of a new device</param>
        public bool IsSame(string instanceId)
        {
            bool same = String.Equals(id, instanceId, StringComparison.InvariantCultureIgnoreCase);
            if (!same)
            {
                // Building the candidate runs a full descriptor load for it, so every call to
                // IsSame on a different id queries the system.
                var another = new DeviceNodeInfo(instanceId);
                same = this.Equals(another);
            }
            return same;
        }

        /// <summary>
        /// Gets the device instance id.
        /// </summary>
        /// <remarks>
        /// Use <b>Refresh</b> method
        /// to keep it updated.
        /// </remarks>
        public string Id
        {
            get { return id; }
        }

        /// <summary>
        /// Gets the device instance parent id.
        /// </summary>
        /// <remarks>
        /// Every device node has a parent id, that is,
        /// the node (unless it is a root node) has 
        /// one or more nodes attached to it.
        /// Use <b>Refresh</b>
        /// method to keep it updated.
        /// </remarks>
        public string ParentId
        {
            get { return parentId; }
        }

        /// <summary>
        /// Gets the device address.
        /// </summary>
        /// <remarks>
        /// Use <b>Refresh</b> method
        /// to keep it updated.
        /// </remarks>
        public int Address
        {
            get { return address; }
        }

        /// <summary>
        /// Gets the device number port.
        /// </summary>
        /// <remarks>
        /// Use <b>Refresh</b> method
        /// to keep it updated.
        /// </remarks>
        public int PortNum
        {
            get { return portNum; }
        }

        /// <summary>
        /// Gets the device Bus/Port/Hub/Addr.
        /// </summary>
        /// <remarks>
        /// Use <b>Refresh</b> method
        /// to keep it updated.
        /// </remarks>
        public int LocationId
        {
            get { return locationId; }
        }

        /// <summary>
        /// Gets the device Manufacturer.
        /// </summary>
        /// <remarks>
        /// Use <b>Refresh</b> method
        /// to keep it updated.
        /// </remarks>
        public string Manufacturer
        {
            get { return manufacturer; }
        }

        /// <summary>
        /// Gets the device Product.
        /// </summary>
        /// <remarks>
        /// Use <b>Refresh</b> method
        /// to keep it updated.
        /// </remarks>
        public string Product
        {
            get { return product; }
        }

        /// <summary>
        /// Gets the device serial number.
        /// </summary>
        /// <remarks>
        /// Use <b>Refresh</b> method
        /// to keep it updated.
        /// </remarks>
        public string SerialNumber
        {
            get { return serial; }
        }

        /// <summary>
        /// Gets the device hardware id.
        /// </summary>
        /// <remarks>
        /// Use <b>Refresh</b> method
        /// to keep it updated.
        /// </remarks>
        public string HardwareId
        {
            get { return hardwareId; }
        }

        /// <summary>
        /// Gets the device node information for WPD interface.
        /// </summary>
        public IDeviceNodeInfo WpdNode
        {
            get
            {
                // If the WPD child is missing, the data is refreshed once without rescanning and
                // the search is repeated. The result can still be null.
                IDeviceNodeInfo node = Children.Find(DeviceClassGuids.GUID_DEVINTERCLASS_WPD, true);
                if (node == null)
                {
                    Refresh(false);
                    node = Children.Find(DeviceClassGuids.GUID_DEVINTERCLASS_WPD, true);
                }
                return node;
            }
        }

        /// <summary>
        /// Gets extended name for Windows Portable Devices.
        /// </summary>
        public string WpdName
        {
            get
            {
                IDeviceNodeInfo device = Children.Find(DeviceClassGuids.GUID_DEVINTERCLASS_WPD, true);
                if (device != null)
                {
                    return device.Description;
                }
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Gets extended Id for Windows Portable Devices.
        /// </summary>
        public string WpdId
        {
            get
            {
                if(OSUtils.IsWindows)
                {
                    IDeviceNodeInfo device = Children.Find(DeviceClassGuids.GUID_DEVINTERCLASS_WPD, true);
                    if (device != null)
                    {
                        return device.Id;
                    }
                }
                else
                {
                    // Off Windows the id is built from VID, PID and address, not looked up.
                    return string.Format(ResourceStrings.GetString(554), VID, PID, address);
                }

                // On Windows with no WPD child, the plain instance id is returned.
                return id;
            }
        }

        /// <summary>
        /// Gets the device instance friendly name.
        /// </summary>
        /// <remarks>
        /// Use <b>Refresh</b> method
        /// to keep it updated.
        /// </remarks>
        public string FriendlyName
        {
            get { return DescriptorTools.GetDeviceInstanceName(id); }
        }

        /// <summary>
        /// Gets the device instance description.
        /// </summary>
        /// <remarks>
        /// Use <b>Refresh</b> method
        /// to keep it updated.
        /// </remarks>
        public string Description
        {
            get { return DescriptorTools.GetDeviceInstanceDesc(id); }
        }

        /// <summary>
        /// Gets the device instance driver key.
        /// </summary>
        /// <remarks>
        /// Use <b>Refresh</b> method
        /// to keep it updated.
        /// </remarks>
        public string DriverKey
        {
            get
            {
                // Cached after the first non-empty result. An empty result is looked up again on
                // every call. Load clears this cache, so after an id change the new device's
                // value is fetched.
                if (String.IsNullOrEmpty(driverKey))
                {
                    driverKey = DescriptorTools.GetDeviceInstanceDrv(id);
                }
                return driverKey;
            }
        }

        /// <summary>
        /// Gets the device instance device instance path.
        /// </summary>
        /// <remarks>
        /// Use <b>Refresh</b> method
        /// to keep it updated.
        /// </remarks>
        public string DevicePath
        {
            get
            {
                if (String.IsNullOrEmpty(devicePath))
                {
                    devicePath = DescriptorTools.GetDevicePath(id);
                }
                return devicePath;
            }
        }

        /// <summary>
        /// Gets the device instance physical device object name.
        /// </summary>
        /// <remarks>
        /// Use <b>Refresh</b> method
        /// to keep it updated.
        /// </remarks>
        public string PhysicalDeviceObjectName
        {
            get
            {
                if (String.IsNullOrEmpty(physicalDeviceObjectName))
                {
                    physicalDeviceObjectName = DescriptorTools.GetPhysicalDeviceObjectName(id);
                }
                return physicalDeviceObjectName;
            }
        }

        /// <summary>
        /// Gets the device instance class.
        /// </summary>
        /// <remarks>
        /// Use <b>Refresh</b> method
        /// to keep it updated.
        /// </remarks>
        public string Class
        {
            get { return DescriptorTools.GetDeviceInstanceClass(id); }
        }

        /// <summary>
        /// Gets the device instance class GUID.
        /// </summary>
        /// <remarks>
        /// Use <b>Refresh</b> method
        /// to keep it updated.
        /// </remarks>
        public Guid ClassGuid
        {
            get { return DescriptorTools.GetDeviceClassGuid(id); }
        }

        /// <summary>
        /// Gets the device vendor id.
        /// </summary>
        /// <remarks>
        /// Use <b>Refresh</b> method
        /// to keep it updated.
        /// </remarks>
        public int VID
        {
            get { return vid; }
        }

        /// <summary>
        /// Gets the device product id.
        /// </summary>
        /// <remarks>
        /// Use <b>Refresh</b> method
        /// to keep it updated.
        /// </remarks>
        public int PID
        {
            get { return pid; }
        }

        /// <summary>
        /// Gets the device old ids.
        /// </summary>
        /// <remarks>
        /// Use <b>Refresh</b> method
        /// to keep it updated.
        /// </remarks>
        public string[] OldIds
        {
            get { return oldIdList.ToArray(); }
        }

        /// <summary>
        /// Gets the device class id value.
        /// </summary>
        public int ClassId
        {
            get { return this.classId; }
        }

        /// <summary>
        /// Gets the device subclass id value.
        /// </summary>
        public int SubClassId
        {
            get { return this.subClassId; }
        }

        /// <summary>
        /// Gets the device interface id value.
        /// </summary>
        public int ProtocolId
        {
            get { return this.protId; }
        }

        /// <summary>
        /// Gets the device mount drives.
        /// </summary>
        /// <remarks>
        /// Use <b>Refresh</b> method
        /// to keep it updated.
        /// </remarks>
        public DriveInfo[] MountDrives
        {
            get { return DescriptorTools.GetDriveLettersByNodeInfo(this.Id); }
        }

        /// <summary>
        /// Gets the device cdrom similar drives.
        /// </summary>
        /// <remarks>
        /// Use <b>Refresh</b> method
        /// to keep it updated.
        /// </remarks>
        public DriveInfo[] CDROMDrives
        {
            get { return DescriptorTools.GetCDromDriveInfo(this.Id); }
        }

        /// <summary>
        /// Gets the device instance status.
        /// </summary>
        /// <remarks>
        /// Use <b>Refresh</b> method
        /// to keep it updated.
        /// </remarks>
        public DeviceNodeStatus Status
        {
            get
            {
                DescriptorTools.DeviceStatusCode status = DescriptorTools.GetDeviceInstanceStatus(id);
                return status;
            }
        }

        /// <summary>
        /// Indicates if the device is available.
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                DeviceNodeStatus status = Status;
                // Any status other than these four, including unknown ones, counts as available.
                return !(status == DeviceNodeStatus.DeviceNotThere ||
                    status == DeviceNodeStatus.Disabled ||
                    status == DeviceNodeStatus.HeldForEject ||
                    status == DeviceNodeStatus.WillBeRemoved);
            }
        }

        /// <summary>
        /// Gets the device connection status.
        /// </summary>
        /// <remarks>
        /// Use <b>Refresh</b> method
        /// to keep it updated.
        /// </remarks>
        public USBConnectionStatus ConnectionStatus
        {
            get
            {
                DescriptorTools.ConnectionInfo connectionStatus = DescriptorTools.GetDeviceConnectionStatus(id);
                return connectionStatus;
            }
        }

        /// <summary>
        /// Gets the device speed.
        /// </summary>
        /// <remarks>
        /// Use <b>Refresh</b> method
        /// to keep it updated.
        /// </remarks>
        public USBDeviceSpeed DeviceSpeed
        {
            get
            {
                DescriptorTools.ConfigDescriptor deviceInfo = default(DescriptorTools.ConfigDescriptor);
                if (DescriptorTools.GetDeviceInfo(id, ref deviceInfo))
                    return deviceInfo.DeviceSpeed;

                return USBDeviceSpeed.Unknown;
            }
        }

        /// <summary>
        /// Gets the device instance capacilities.
        /// </summary>
        /// <remarks>
        /// Use <b>Refresh</b> method
        /// to keep it updated.
        /// </remarks>
        public DeviceNodeCapacility Capacility
        {
            get
            {
                DescriptorTools.CapacityInfo capacilities = DescriptorTools.GetDeviceInstanceCapabilities(id);
                return capacilities;
            }
        }

        /// <summary>
        /// Gets the device children nodes.
        /// </summary>
        public DeviceNodeInfoList Children
        {
            get
            {
                // Created lazily on first use and kept for the life of the node. Refresh updates
                // its contents rather than replacing it.
                if (_Children == null)
                {
                    _Children = new DeviceNodeInfoList(this);
                }
                return _Children;
            }
        }

        /// <summary>
        /// The explicit interface member returns the same cached list as the public property.
        /// </summary>
        IDeviceNodeInfoList IDeviceNodeInfo.Children
        {
            get { return this.Children; }
        }
    }
}
