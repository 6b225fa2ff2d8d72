/*
 * Lets an iOS connection expose the AMDevice it is built on.
 */
namespace ZALRELIN.Device.IOS
{
    public interface IIOSDeviceConnection
    {
        ZALRELIN.Device.IOS.Protocols.AMDevice BaseDevice { get; }
    }
}
