/*
 * Holds descriptive fields for a device as plain auto-properties with no validation or change
 * notification. Strings default to null, HasRoot to false and ScreenSize to an empty Size.
 * DeviceInfoSource derives from it and fills the display name, IMEI, manufacturer, model and
 * alias; the other fields keep their defaults unless set from outside.
 */
using System;
using System.Drawing;
using ContactSync;

namespace ZALRELIN.Device.WinPhone {
    public class DeviceInfoField {
        public string DisplayName {
            get;
            set;
        }
        public string CustomName {
            get;
            set;
        }
        public string Alias {
            get;
            set;
        }
        public string Manufacturer {
            get;
            set;
        }
        public string Brand {
            get;
            set;
        }
        public string Model {
            get;
            set;
        }
        public string Carrier {
            get;
            set;
        }
        public string PhoneNumber {
            get;
            set;
        }
        public string SerialNumber {
            get;
            set;
        }
        public string WiFiAddress {
            get;
            set;
        }
        public string IMEI {
            get;
            set;
        }
        public string IMSI {
            get;
            set;
        }
        /// <summary>
        /// DeviceInfoSource declares its own OSPlatform that returns Windows; code holding a
        /// DeviceInfoField reference reads this auto-property instead.
        /// </summary>
        public App.Embedded.PlatformKind OSPlatform {
            get;
            set;
        }
        public string OSVersion {
            get;
            set;
        }
        /// <summary>
        /// Stored as text; DeviceInfoSource hides it with a Version-typed property whose setter
        /// writes here.
        /// </summary>
        public string OSVersionCode {
            get;
            set;
        }
        public string FirmwareVersion {
            get;
            set;
        }
        public Size ScreenSize {
            get;
            set;
        }
        public string Language {
            get;
            set;
        }
        public string Country {
            get;
            set;
        }
        public string Baseband {
            get;
            set;
        }
        public string Bootloader {
            get;
            set;
        }
        /// <summary>
        /// Kept as a string; no range or format is enforced here.
        /// </summary>
        public string BatteryLevel {
            get;
            set;
        }
        public bool HasRoot {
            get;
            set;
        }
        public string TimeZone {
            get;
            set;
        }
    }
}
