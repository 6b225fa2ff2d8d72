// Stand-in for the Windows device-setup layer (SetupAPI and CfgMgr32 through DescriptorTools,
// DeviceOperations and DriveOperations) that ZALRELIN.Device's USB device-node tree reads. This machine has no
// such device tree: every query answers as for a device instance that is not there.
using System;
using System.Collections.Generic;
using System.IO;

namespace ZALRELIN.Device
{
    public static class DescriptorTools
    {
        public struct InterfaceDescriptor
        {
            public byte bInterfaceClass;
            public byte bInterfaceSubClass;
            public byte bInterfaceProtocol;
        }

        public struct ConfigDescriptor
        {
            public int LocationInformation;
            public int VendorID;
            public int ProductID;
            public string Mfg;
            public string FriendlyName;
            public string SerialNumber;
            public int Address;
            public int classIdx;
            public int subClassIdx;
            public int protIdx;
            public USBDeviceSpeed DeviceSpeed;
            public InterfaceDescriptor[] Interfaces;
        }

        public struct DeviceEntry
        {
            public string InstanceId;
            public string Path;
        }

        public struct DeviceStatusCode
        {
            public DeviceNodeStatus Status;

            public static implicit operator DeviceNodeStatus(DeviceStatusCode code)
            {
                return code.Status;
            }
        }

        public struct ConnectionInfo
        {
            public USBConnectionStatus Status;

            public static implicit operator USBConnectionStatus(ConnectionInfo info)
            {
                return info.Status;
            }
        }

        public struct CapacityInfo
        {
            public DeviceNodeCapacility Capacility;

            public static implicit operator DeviceNodeCapacility(CapacityInfo info)
            {
                return info.Capacility;
            }
        }

        public static string GetDeviceInstanceSerial(string id) { return string.Empty; }
        public static string GetDeviceHardwareId(string id) { return string.Empty; }
        public static string GetDeviceInstanceVid(string id) { return string.Empty; }
        public static string GetDeviceInstancePid(string id) { return string.Empty; }
        public static bool IsInstanceUsbDasd(string id) { return false; }
        public static string GetDeviceInstanceParentByDrive(string id) { return string.Empty; }
        public static int GetDeviceInstancePortNumByDrive(string id) { return 0; }
        public static bool FindInstanceAtusAndProblem(string parentId, int portNum, ref ConfigDescriptor descriptor) { return false; }
        public static void FillUsbDrvInfo(string id, ref int classId, ref int subClassId, ref int protId) { }
        public static bool DisableDeviceInstance(string id, bool silent) { return false; }
        public static IEnumerable<DeviceEntry> FindDeviceInstancesOfDevclass(Guid classGuid, string enumerator, bool present, bool children, bool interfaces) { return new DeviceEntry[0]; }
        public static IEnumerable<DeviceEntry> FindDeviceInstances(Guid classGuid, string enumerator, bool present) { return new DeviceEntry[0]; }
        public static IEnumerable<DeviceEntry> EnumDeviceInterfaces(Guid classGuid, string enumerator, bool present, bool children, bool interfaces) { return new DeviceEntry[0]; }
        public static string[] GetDeviceCompatibleIds(string id) { return new string[0]; }
        public static string GetDeviceInstanceName(string id) { return string.Empty; }
        public static string GetDeviceInstanceDesc(string id) { return string.Empty; }
        public static string GetDeviceInstanceDrv(string id) { return string.Empty; }
        public static string GetDevicePath(string id) { return string.Empty; }
        public static string GetPhysicalDeviceObjectName(string id) { return string.Empty; }
        public static string GetDeviceInstanceClass(string id) { return string.Empty; }
        public static Guid GetDeviceClassGuid(string id) { return Guid.Empty; }
        public static DriveInfo[] GetDriveLettersByNodeInfo(string id) { return new DriveInfo[0]; }
        public static DriveInfo[] GetCDromDriveInfo(string id) { return new DriveInfo[0]; }
        public static DeviceStatusCode GetDeviceInstanceStatus(string id) { return new DeviceStatusCode { Status = DeviceNodeStatus.DeviceNotThere }; }
        public static ConnectionInfo GetDeviceConnectionStatus(string id) { return default(ConnectionInfo); }
        public static bool GetDeviceInfo(string id, ref ConfigDescriptor descriptor) { return false; }
        public static CapacityInfo GetDeviceInstanceCapabilities(string id) { return default(CapacityInfo); }
        public static IEnumerable<DeviceEntry> GetChildren(string id, bool recursive) { return new DeviceEntry[0]; }
        public static string GetObjectId(DeviceEntry entry) { return entry.InstanceId; }
        public static bool TryGetConfigDescriptor(string parentId, int portNum, ref ConfigDescriptor descriptor) { return false; }
        public static bool TryGetConfigDescriptor(string id, ref ConfigDescriptor descriptor) { return false; }
    }

    public static class DeviceOperations
    {
        public static bool RetriggerDeviceInstance(string id) { return false; }

        public static IAsyncTask ChangeDeviceInstanceState(string id, DeviceNodeStateChange stateChange)
        {
            return new DummyAsyncTask(false, null);
        }
    }

    public static class DriveOperations
    {
        public static bool EjectDeviceFromUsbDevice(int vid, string physicalDeviceObjectName) { return false; }
    }
}
