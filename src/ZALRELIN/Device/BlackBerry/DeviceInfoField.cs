/*
 * A plain base class for device details, made of settable auto-properties with no validation, so
 * strings start null and ScreenSize starts empty. BackupDeviceInfo derives from it, fills the
 * identity fields during its load, and reads and writes OSVersionCode through its own
 * Version-typed property.
 */
using System;
using DeviceSync;

namespace ZALRELIN.Device.BlackBerry
{
    internal class DeviceInfoField
    {
        #region IDeviceInfo 成员

        public DeviceInfoField()
        {
        }

        public string DisplayName { get; set; }
        public string CustomName { get; set; }
        public string Alias { get; set; }
        public string Manufacturer { get; set; }
        public string Brand { get; set; }
        public string Model { get; set; }
        /// <summary>
        /// 运营商信息
        /// </summary>
        public string Carrier { get; set; }
        public string PhoneNumber { get; set; }
        public string SerialNumber { get; set; }
        public string WiFiAddress { get; set; }
        public string IMEI { get; set; }
        public string IMSI { get; set; }
        /// <summary>
        /// BackupDeviceInfo declares its own OSPlatform of type PlatformKind, which hides this one
        /// when accessed through that class.
        /// </summary>
        public EncodeQuality OSPlatform { get; set; }
        public string OSVersion { get; set; }
        /// <summary>
        /// Holds the text that BackupDeviceInfo's Version property parses and writes, for example
        /// 4.7.
        /// </summary>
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
        #endregion
    }
}
