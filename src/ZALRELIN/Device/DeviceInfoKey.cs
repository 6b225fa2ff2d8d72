namespace ZALRELIN.Device
{
    /// <summary>
    /// The keys of the values that <see cref="DeviceInfo"/> keeps in its dictionary.
    /// </summary>
    public static class DeviceInfoKey
    {
        public const string Alias = "Alias";
        public const string Baseband = "Baseband";
        public const string BatteryLevel = "BatteryLevel";
        public const string BatteryStatus = "BatteryStatus";
        public const string Bootloader = "Bootloader";
        public const string Brand = "Brand";
        public const string Carrier = "Carrier";
        public const string Country = "Country";
        public const string FirmwareVersion = "FirmwareVersion";
        public const string IMEI = "IMEI";
        public const string IMSI = "IMSI";
        public const string Language = "Language";
        public const string Manufacturer = "Manufacturer";
        public const string Model = "Model";
        public const string OSVersion = "OSVersion";
        public const string PSN = "PSN";
        public const string PhoneNumber = "PhoneNumber";
        public const string ScreenSize = "ScreenSize";
        public const string TimeZone = "TimeZone";
        public const string WiFiAddress = "WiFiAddress";
    }
}
