// Stand-in for the two device-name readers that 004's USBDeviceBaseInfo calls: Windows Portable
// Devices (015's PortableDeviceHelper over the WPD COM API) and MTP (025's MtpDeviceManager over
// libmtp). Neither 015 nor 025 is in the build yet; this machine has no portable or MTP device, so
// both answer that the device can't be opened (null). 015 and 025 replace this file when they join.
namespace System.Windows.WPD
{
    public class WpdDevice
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string FriendlyName { get; set; }
        public string FirmwareVersion { get; set; }
    }

    public class WpdObject
    {
        public WpdDevice Device { get; set; }
    }

    public static class PortableDeviceHelper
    {
        public static WpdObject CreateDevice(string deviceId, string psn)
        {
            return null;
        }
    }
}

namespace ZALRELIN.Device.MtpPlatform
{
    public class MtpDevice
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string FriendlyName { get; set; }
    }

    public class MtpDeviceManager
    {
        public static MtpDevice GetTmpMtpDeviceByID(string strDeviceId, int tryCount)
        {
            return null;
        }
    }
}
