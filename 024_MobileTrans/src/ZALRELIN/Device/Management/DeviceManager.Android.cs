using AdbConnections;
using ZALRELIN.Device.Android;

namespace ZALRELIN.Device.Management
{
    public static partial class DeviceManager
    {
        /// <summary>
        /// An Android phone: 010's AndroidDevice over adb through 009's USB connection.
        /// </summary>
        static partial void CreateAndroidDevice(USBDeviceBaseInfo info, ref IMobileDevice device)
        {
            device = new AndroidDevice(new AdbUsbConnection(info));
        }
    }
}
