using System.Drawing;
using MobileSync;

namespace ZALRELIN.Device.Backup.Serialization
{
    /// <summary>
    /// Plain serializable record of the device's identity and state, saved alongside the backup.
    /// Every field is a public read-write property so PListSerializer can write and restore it.
    /// </summary>
    public class DeviceInfoContent
    {
        public string Id { get; set; }

        public string DisplayName { get; set; }
        public string CustomName { get; set; }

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
        /// Holds a PlatformKind value, so the platform is stored as that enum rather than free text.
        /// </summary>
        public App.Embedded.PlatformKind OSPlatform { get; set; }

        public string OSVersion { get; set; }

        public string OSVersionCode { get; set; }

        public string FirmwareVersion { get; set; }

        /// <summary>
        /// System.Drawing.Size is a struct, so a missing value reads back as 0 by 0.
        /// </summary>
        public Size ScreenSize { get; set; }

        public string Language { get; set; }

        public string Country { get; set; }

        public string Baseband { get; set; }

        public string Bootloader { get; set; }

        /// <summary>
        /// Kept as a string, so no range or unit is enforced here.
        /// </summary>
        public string BatteryLevel { get; set; }
        public bool HasRoot { get; set; }
        public string TimeZone { get; set; }
    }
}
