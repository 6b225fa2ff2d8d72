using System;
using System.Drawing;
using System.Xml.Serialization;
using App.Embedded;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Device details filled by read sync; Loaded fires when reading finishes.
    /// </summary>
    public interface IDeviceInfo : IMobileReadSync
    {
        /// <summary>
        /// Serial number of the device.
        /// </summary>
        string SerialNumber { get; }

        string Brand { get; }

        string Manufacturer { get; }

        string Model { get; }

        PlatformKind OSPlatform { get; }

        string DisplayName { get; }

        /// <summary>
        /// The only settable name; DisplayName is read-only.
        /// </summary>
        string CustomName { get; set; }

        string Carrier { get; }

        /// <summary>
        /// Retrieves the current phone number for the Mobile device.
        /// </summary>
        string PhoneNumber { get; }

        string WiFiAddress { get; }

        string IMEI { get; }

        string IMSI { get; }

        /// <summary>
        /// 取得设备系统版本号，当设备采用非Android系统时，获得的是 xxx4.3
        /// </summary>
        string OSVersion { get; }

        /// <summary>
        /// 取得设备系统版本号。
        /// </summary>
        Version OSVersionCode { get; }

        string FirmwareVersion { get; }

        Size ScreenSize { get; }

        string Language { get; }

        string Country { get; }

        string Bootloader { get; }

        string Baseband { get; }

        /// <summary>
        /// Battery level is a string, not a number.
        /// </summary>
        string BatteryLevel { get; }

        string TimeZone { get; }

        /// <summary>
        /// BatteryStatus is left out of XML serialization.
        /// </summary>
        [XmlIgnore]
        BatteryStatus BatteryStatus { get; }

        /// <summary>
        /// Whether the device is rooted.
        /// </summary>
        bool HasRoot { get; }

        /// <summary>
        /// Fills the info from a given base info object.
        /// </summary>
        void LoadBaseInfo(IDeviceBaseInfo baseInfo);

        /// <summary>
        /// DeviceInfoDict is left out of XML serialization.
        /// </summary>
        [XmlIgnore]
        IDeviceInfoDictionary DeviceInfoDict { get; }

        /// <summary>
        /// Occurs when the device is refreshed and retrieved
        /// </summary>
        event SyncCompletedHandler Loaded;

        /// <summary>
        /// Occurs when the device information is changed.
        /// </summary>
        event EventHandler Changed;

        /// <summary>
        /// Raised on battery notifications.
        /// </summary>
        event BatteryNotifyEventHandler BatteryNotification;
    }
}
