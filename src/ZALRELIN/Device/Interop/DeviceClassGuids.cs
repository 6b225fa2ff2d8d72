using System;



namespace ZALRELIN.Device.Interop
{
    /// <summary>
    /// Fixed identifiers compared against devices as they arrive or leave. Each field is static
    /// readonly, so it can't be reassigned after the type initialises. Guid is a value type, so
    /// callers get copies and can't alter the shared value.
    /// </summary>
    public static class DeviceClassGuids
    {
        /// <summary>
        /// {A5DCBF10-6530-11D2-901F-00C04FB951ED} 
        /// </summary>
        public readonly static Guid GUID_DEVINTERFACE_USB_DEVICE = new Guid(
            0xA5DCBF10, 0x6530, 0x11D2, 0x90, 0x1F, 0x00, 0xC0, 0x4F, 0xB9, 0x51, 0xED);

        /// <summary>
        /// class GUID for all disk devices 
        /// {53F56307-B6BF-11D0-94F2-00A0C91EFB8B} 
        /// </summary>
        public readonly static Guid GUID_DEVINTERFACE_DISK = new Guid(
            0x53F56307, 0xB6BF, 0x11D0, 0x94, 0xF2, 0x00, 0xA0, 0xC9, 0x1E, 0xFB, 0x8B);

        /// <summary>
        /// class GUID for disk devices connected via usb 
        /// {D07433F0-F9C3-11D2-9F75-006008A77D99} 
        /// </summary>
        public readonly static Guid GUID_DEVINTERFACE_USBDISK = new Guid(
            0xD07433F0, 0xF9C3, 0x11D2, 0x9F, 0x75, 0x00, 0x60, 0x08, 0xA7, 0x7D, 0x99);

        /// <summary>
        /// Device interface class GUID for disk volume devices 
        /// {53F5630D-B6BF-11D0-94F2-00A0C91EFB8B} 
        /// </summary>
        public readonly static Guid GUID_DEVINTERFACE_VOLUME = new Guid(
            0x53F5630D, 0xB6BF, 0x11D0, 0x94, 0xF2, 0x00, 0xA0, 0xC9, 0x1E, 0xFB, 0x8B);

        /// <summary>
        ///  GUID_DEVINTERFACE_CDROM
        ///  interface for CD-Rom devices, have "cdrom" as Device Description
        ///  {53F56308-B6BF-11D0-94F2-00A0C91EFB8B}
        /// </summary>
        public readonly static Guid GUID_DEVINTERFACE_CDROM = new Guid(
            0x53F56308, 0xB6BF, 0x11D0, 0x94, 0xF2, 0x00, 0xA0, 0xC9, 0x1E, 0xFB, 0x8B);

        /// <summary>
        /// Device setup class {eec5ad98-8080-425f-922a-dabf3de3f69a}
        /// This group can have values for WPD devices with storage access (Samsung Galaxy Tab)
        /// This group can have values for WPD devices with no storage access (Archos Player)
        /// </summary>
        public readonly static Guid GUID_DEVINTERCLASS_WPD = new Guid(
            0xeec5ad98, 0x8080, 0x425f, 0x92, 0x2a, 0xda, 0xbf, 0x3d, 0xe3, 0xf6, 0x9a);

        /// <summary>
        /// Device interface class {6AC27878-A6FA-4155-BA85-F98F491D4F33}
        /// This group can have values for WPD devices with storage access (Samsung Galaxy Tab)
        /// This group can have values for WPD devices with no storage access (Archos Player)
        /// </summary>
        public readonly static Guid GUID_DEVINTERFACE_WPD = new Guid(
            0x6AC27878, 0xA6FA, 0x4155, 0xBA, 0x85, 0xF9, 0x8F, 0x49, 0x1D, 0x4F, 0x33);

        /// <summary>
        /// Device interface GUID for WMDP private type.
        /// This is used with RegisterDeviceInterface for making sure system breadcast is sent to clients
        /// when WPD/MTP devices are connected/disconnected.
        /// While restoring we must make sure we have a list of available MTP devices and this device interface registration helps.
        /// {F7C0039A-4762-488a-B4B3-760EF9A1BA9B}
        /// </summary>
        public readonly static Guid GUID_DEVINTERFACE_WPD_PRIVATE = new Guid(
            0xf7c0039a, 0x4762, 0x488a, 0xb4, 0xb3, 0x76, 0xe, 0xf9, 0xa1, 0xba, 0x9b);

        /// <summary>
        /// For UsbCDRom
        /// </summary>
        public readonly static Guid GUID_DEVINTERFACE_USBCDROM = new Guid(
            0xB0CE335D, 0x61E0, 0x4C46, 0xAC, 0xB4, 0x32, 0x07, 0xC2, 0x8F, 0x5B, 0x0D);

        /// <summary>
        /// The constructor takes one 32-bit part, two 16-bit parts and eight bytes. Written in hex,
        /// these read in the same order as the braced string form. For example, 0xF72FE0D4, 0xCBCB,
        /// 0x407d reads as F72FE0D4-CBCB-407D. Keep that order when adding entries.
        /// </summary>
        public readonly static Guid AndroidUSBClassId = new Guid(0xF72FE0D4, 0xCBCB, 0x407d, 0x88, 0x14, 0x9E, 0xD6, 0x73, 0xD0, 0xDD, 0x6B);

        /// <summary>
        /// For AndroidUsbDeviceClass
        /// </summary>
        public readonly static Guid AndroidWinUSBClassId = new Guid(0x3F966BD9, 0xFA04, 0x4EC5, 0x99, 0x1C, 0xD8, 0x26, 0x95, 0x5B, 0x5C, 0xD7);

        /// <summary>
        /// Like the other Android-related IDs around it, this has its own value. A device
        /// recognised through one of them won't match the others.
        /// </summary>
        public readonly static Guid LibUSBClassId = new Guid(0xEB781AAF, 0x9C70, 0x4523, 0xA5, 0xDF, 0x64, 0x2B, 0x87, 0x80, 0x80, 0x23);

        public readonly static Guid MotoAndroidUsbDeviceClassId = new Guid(0xEC5C0C24, 0xEF68, 0x40e9, 0x92, 0xC1, 0xB2, 0xE8, 0xE7, 0x17, 0x7F, 0x02);


        public readonly static Guid SonyAndroidUsbDeviceClassId = new Guid(0x21C901B0, 0xCCC4, 0x4B33, 0x9C, 0xB4, 0x4A, 0x36, 0x49, 0x3C, 0x40, 0x90);

        /// <summary>
        /// Lookups compare whole values, so one changed byte in any entry silently stops that kind
        /// of device from being recognised.
        /// </summary>
        public readonly static Guid UsbHubClassId = new Guid(0x36FC9E60, 0xC465, 0x11CF, 0x80, 0x56, 0x44, 0x45, 0x53, 0x54, 0x00, 0x00);

        /// <summary>
        /// Uses the same constructor layout as the entries above, with the last eight values as
        /// single bytes.
        /// </summary>
        public readonly static Guid GUID_DEVINTERFACE_SYMBIAN = new Guid(0x88BAE032, 0x5A81, 0x49f0, 0xBC, 0x3D, 0xA4, 0xFF, 0x13, 0x82, 0x16, 0xD6);

        /// <summary>
        /// Holds exactly the same value as GUID_DEVINTERFACE_USB_DEVICE, so a match on this field
        /// alone can't tell it apart from any other device under that interface. Check both fields
        /// before changing either value.
        /// </summary>
        public readonly static Guid IOSUSBClassId = new Guid(0xA5DCBF10, 0x6530, 0x11D2, 0x90, 0x1F, 0x00, 0xC0, 0x4F, 0xB9, 0x51, 0xED);

        /// <summary>
        /// This is separate from IOSUSBClassId, and the two hold different values, so an iOS lookup
        /// may need either one.
        /// </summary>
        public readonly static Guid IOSUSBInterfaceId = new Guid(0xF0B32BE3, 0x6678, 0x4879, 0x92, 0x30, 0xE4, 0x38, 0x45, 0xD8, 0x05, 0xEE);
    }
}
