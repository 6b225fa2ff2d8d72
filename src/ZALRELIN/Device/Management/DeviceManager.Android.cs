using System.Collections.Generic;
using AdbConnections;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Connection;

namespace ZALRELIN.Device.Management
{
    public static partial class DeviceManager
    {
        // The phones adb reaches over the network, by their "host:port" serials.
        static readonly HashSet<string> networkSerials = new HashSet<string>();

        /// <summary>
        /// An Android phone: an AndroidDevice over adb through AdbConnections' AdbUsbConnection.
        /// </summary>
        static partial void CreateAndroidDevice(USBDeviceBaseInfo info, ref IMobileDevice device)
        {
            device = new AndroidDevice(new AdbUsbConnection(info));
        }

        /// <summary>
        /// The phones adb lists over the network (AdbConnections.AdbWirelessConnections): a new one is an AndroidDevice
        /// over its connection, arrived under its serial for Devices to insert; one that adb no longer lists leaves.
        /// </summary>
        static partial void ListNetworkDevices(Dictionary<string, IMobileDevice> arrived)
        {
            var found = new List<IWirelessConnectionInfo>();
            AdbWirelessConnections.AddWirelessDevices(null, found);
            var added = new List<IWirelessConnectionInfo>();
            var gone = new List<string>();
            lock (syncRoot)
            {
                gone.AddRange(networkSerials);
                foreach (IWirelessConnectionInfo info in found)
                {
                    if (!gone.Remove(info.Id) && networkSerials.Add(info.Id))
                    {
                        added.Add(info);
                    }
                }
                networkSerials.ExceptWith(gone);
            }
            foreach (IWirelessConnectionInfo info in added)
            {
                arrived[info.Id] = new AndroidDevice((IAndroidDeviceConnection)info.CreateConnection());
            }
            foreach (string serial in gone)
            {
                Remove(serial);
            }
        }
    }
}
