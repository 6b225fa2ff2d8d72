using System;
using System.IO;
namespace ZALRELIN.Device
{
    ///<summary>
    ///表示接口设备实例。
    ///</summary>
    public interface IDeviceNodeInfo
    {
        string Id { get; }
        ///<summary>
        ///厂商。
        ///</summary>
        string Manufacturer { get; }
        ///<summary>
        ///获取产品说明。
        ///</summary>
        string Product { get; }
        ///<summary>
        ///设备序列号。
        ///</summary>
        string SerialNumber { get; }
        ///<summary>
        ///硬件id。
        ///</summary>
        string HardwareId { get; }
        ///<summary>
        ///用户友好名（前台显示名称）。
        ///</summary>
        string FriendlyName { get; }
        ///<summary>
        ///描述。
        ///</summary>
        string Description { get; }
        ///<summary>
        ///设备节点路径。
        ///</summary>
        string DevicePath { get; }
        ///<summary>
        ///对象驱动key。
        ///</summary>
        ///<value>
        ///HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Class\GUID\NNNN
        ///</value>
        string DriverKey { get; }
        ///<summary>
        ///返回物理设备驱动对象命名。
        ///</summary>
        ///<value>
        ///例如：\Device\USBPDO-8。</value>
        string PhysicalDeviceObjectName { get; }
        ///<summary>
        ///获取设备类型字符串。
        ///</summary>
        ///<value>
        ///例如：DiskDrive;WPD;Volume;USBDevice。
        ///</value>
        string Class { get; }
        ///<summary>
        ///获取设备类型guid。
        ///</summary>
        Guid ClassGuid { get; }
        /// <summary>
        /// Refresh checks this against the Android and Windows Phone vendor enums.
        /// </summary>
        int VID { get; }
        int PID { get; }
        string ParentId { get; }
        ///<summary>
        ///获取设备连接usb hub口。
        ///</summary>
        int Address { get; }
        int LocationId { get; }
        string[] OldIds { get; }
        int ClassId { get; }
        int SubClassId { get; }
        ///<summary>
        ///获取当WPD存在时的WPD设备接口。
        ///</summary>
        IDeviceNodeInfo WpdNode { get; }
        /// <summary>
        /// On Windows, names are read through WpdNode; otherwise WpdId is the key for the MTP
        /// lookup.
        /// </summary>
        string WpdName { get; }
        string WpdId { get; }
        int ProtocolId { get; }
        DriveInfo[] MountDrives { get; }
        DriveInfo[] CDROMDrives { get; }
        /// <summary>
        /// ExpectInterfaceStatus returns this for the found interface, or for the device node when
        /// no interface is expected.
        /// </summary>
        DeviceNodeStatus Status { get; }
        bool IsAvailable { get; }
        DeviceNodeCapacility Capacility { get; }
        /// <summary>
        /// USBDeviceBaseInfo calls Update before Find in FindExpectInterface, but
        /// FindExpectInterfaceByClass searches without one.
        /// </summary>
        IDeviceNodeInfoList Children { get; }

        /// <summary>
        /// USBDeviceBaseInfo calls this with false on every Refresh.
        /// </summary>
        void Refresh(bool rescan);
        IAsyncTask ChangeState(DeviceNodeStateChange stateChange);
        bool Eject(EjectDeviceOptions options);
        /// <summary>
        /// USBDeviceBaseInfo uses this overload only for iOS with a non-empty GUID.
        /// </summary>
        bool IsCompatible(Guid classGuid, int classId, int subClassId, int protId);
        ///<summary>
        ///相似性检测。
        ///</summary>
        bool IsCompatible(int classId, int subClassId, int protId);
        ///<summary>
        ///兼容性检测。
        ///</summary>
        ///<param name="classId">USB设备中的bDeviceClass对象。</param>
        ///<param name="subClassId">USB设备中的bDeviceSubClass对象。</param>
        bool IsCompatible(int classId, int subClassId);
        ///<summary>
        ///兼容性检测。
        ///</summary>
        ///<param name="classId">USB设备中的bDeviceClass对象。</param>
        bool IsCompatible(int classId);
        bool IsCompatible(string compatibleId);
		bool IsCompatible(Guid classGuid);
		///<summary>
		///重新定位设备节点的usb口。
		///</summary>
		bool Relocate();

        ///<summary>
        ///检测相似性。
        ///</summary>
        bool IsSame(string instanceId);
        USBConnectionStatus ConnectionStatus { get; }
        USBDeviceSpeed DeviceSpeed { get; }
    }
}
