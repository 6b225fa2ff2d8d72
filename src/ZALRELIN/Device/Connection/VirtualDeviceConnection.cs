namespace ZALRELIN.Device.Connection
{
    /// <summary>
    /// A connection to something that stands for a device, a backup archive or folder say: there
    /// is no driver to prepare and no device to wait for.
    /// </summary>
    public class VirtualDeviceConnection : DeviceConnection
    {
        public VirtualDeviceConnection(DeviceBaseInfo deviceInfo, DeviceConnectionMode mode)
            : base(deviceInfo, mode)
        {
        }
    }
}
