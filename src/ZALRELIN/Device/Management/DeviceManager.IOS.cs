using App.DeviceLink;

namespace ZALRELIN.Device.Management
{
    public static partial class DeviceManager
    {
        /// <summary>
        /// An iPhone, iPad or iPod: App.Media's MobileDevice over App.DeviceLink's AppleMobileConnection through Apple's mobile-device framework.
        /// </summary>
        static partial void CreateIOSDevice(USBDeviceBaseInfo info, ref IMobileDevice device)
        {
            device = new App.Media.MobileDevice(new AppleMobileConnection(info));
        }
    }
}
