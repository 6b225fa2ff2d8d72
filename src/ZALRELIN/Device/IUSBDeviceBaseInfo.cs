/*
 * Adds USB-specific parts to the base device description: the underlying device node, an ECID
 * value, the driver install state and lookups of the interface expected for the device's platform.
 * The XmlIgnore members are left out of XML serialization.
 */
using System;
using System.Xml.Serialization;

namespace ZALRELIN.Device
{
    public interface IUSBDeviceBaseInfo : IDeviceBaseInfo
    {
        bool HasWpdName { get; }
		ulong ECID { get; set; }
        [XmlIgnore]
        IDeviceNodeInfo DeviceNode { get; }

        [XmlIgnore]
        DeviceDriverInstallState DriverInstallState { get; set; }
        IDeviceNodeInfo FindExpectInterface();

        [XmlIgnore]
        DeviceNodeStatus ExpectInterfaceStatus { get; }

        bool ContainsExpertInterface();

        bool GetExpectInterfaceCompat(out Guid classGuid, out int classId, out int subClassId, out int protId);
        void ChangeId(string newId);
		void Refresh();
    }
}
