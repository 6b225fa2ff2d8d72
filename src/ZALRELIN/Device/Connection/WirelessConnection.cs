using App.Embedded;

namespace ZALRELIN.Device.Connection
{
    /// <summary>
    /// A connection to a device over the network.
    /// </summary>
    public class WirelessConnection : DeviceConnection
    {
        public WirelessConnection(DeviceBaseInfo deviceInfo, DeviceConnectionMode mode)
            : base(deviceInfo, mode)
        {
        }
    }

    /// <summary>
    /// A device known to be reachable over the network, and the connection that reaches it.
    /// </summary>
    public interface IWirelessConnectionInfo
    {
        string Id { get; }

        PlatformKind OSPlatform { get; }

        DeviceConnectionMode Mode { get; }

        bool IsEqual(IDeviceConnection connection);

        IDeviceConnection CreateConnection();
    }
}
