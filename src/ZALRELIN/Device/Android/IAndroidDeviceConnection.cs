using System;

namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// A connection to an Android phone: over USB or Wi-Fi through adb (the agent's port reached by an adb
    /// forward), or straight to the agent on the phone's address, where forwarding does nothing.
    /// </summary>
    public interface IAndroidDeviceConnection : IDeviceConnection, IDeviceConnectionEvents
    {
        bool IsSupportADB { get; }

        bool Forward(IAsyncTaskExecution task, ref int localPort, int remotePort);

        bool UnForward(IAsyncTaskExecution task, int localPort);
    }

    /// <summary>
    /// adb does not list the phone.
    /// </summary>
    public class DeviceNotFoundException : Exception
    {
        public DeviceNotFoundException()
            : base("The device is not found.")
        {
        }
    }

    /// <summary>
    /// adb lists the phone as offline.
    /// </summary>
    public class AdbDeviceOfflineException : Exception
    {
        public AdbDeviceOfflineException()
            : base("The device is offline.")
        {
        }
    }

    /// <summary>
    /// The phone has not authorized this computer's adb key.
    /// </summary>
    public class DeviceNeedAuthException : Exception
    {
        public DeviceNeedAuthException()
            : base("The device is unauthorized.")
        {
        }
    }

    /// <summary>
    /// A request needs the agent app, and the phone does not have it installed.
    /// </summary>
    public class DaemonNotExistsException : Exception
    {
        public DaemonNotExistsException()
            : base("The agent is not installed on the device.")
        {
        }
    }
}
