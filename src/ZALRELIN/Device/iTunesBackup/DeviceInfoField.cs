/*
 * Holds device identity and status values as plain settable properties with no logic.
 * BackupDeviceInfo derives from it and hides OSPlatform and OSVersionCode with members of its own.
 */
using System;
using System.Drawing;
using App.Contacts;

namespace ZALRELIN.Device.iTunesBackup
{
    public class DeviceInfoField
    {
        public string Id { get; set; }

        public string DisplayName { get; set; }

        public string CustomName { get; set; }

        public string Alias { get; set; }

        public string Manufacturer { get; set; }

        public string Brand { get; set; }

        public string Model { get; set; }

        public string Carrier { get; set; }

        public string PhoneNumber { get; set; }

        public string SerialNumber { get; set; }

        public string WiFiAddress { get; set; }

        public string IMEI { get; set; }

        public string IMSI { get; set; }

        /// <summary>
        /// Hidden in BackupDeviceInfo, whose own setter ignores values, so assignments through that
        /// class never reach this property.
        /// </summary>
        public App.Embedded.PlatformKind OSPlatform { get; set; }

        public string OSVersion { get; set; }

        /// <summary>
        /// Kept as a string; BackupDeviceInfo's Version-typed property writes major.minor here,
        /// such as "9.3", and parses it back on each read.
        /// </summary>
        public string OSVersionCode { get; set; }

        public string FirmwareVersion { get; set; }

        public Size ScreenSize { get; set; }

        public string Language { get; set; }

        public string Country { get; set; }

        public string Baseband { get; set; }

        public string Bootloader { get; set; }

        public string BatteryLevel { get; set; }

        public bool HasRoot { get; set; }

        public string TimeZone { get; set; }
    }
}
