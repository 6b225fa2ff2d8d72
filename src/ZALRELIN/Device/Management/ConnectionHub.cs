using System.Collections.Generic;

namespace ZALRELIN.Device.Management
{
    /// <summary>
    /// The USB phones that arrived and that no connection of this program serves (a classic BlackBerry,
    /// say), kept by DeviceManager.
    /// </summary>
    public static class ConnectionHub
    {
        static readonly List<IUSBDeviceBaseInfo> unsupportDevices = new List<IUSBDeviceBaseInfo>();

        /// <summary>A copy of the list, as arrivals and removals come on other threads.</summary>
        public static IUSBDeviceBaseInfo[] UnsupportDevices
        {
            get
            {
                lock (unsupportDevices)
                {
                    return unsupportDevices.ToArray();
                }
            }
        }

        internal static void AddUnsupportDevice(IUSBDeviceBaseInfo info)
        {
            lock (unsupportDevices)
            {
                unsupportDevices.Add(info);
            }
        }

        internal static IUSBDeviceBaseInfo FindUnsupportDevice(string id)
        {
            lock (unsupportDevices)
            {
                return unsupportDevices.Find(info => info.Id == id);
            }
        }

        internal static void RemoveUnsupportDevice(IUSBDeviceBaseInfo info)
        {
            lock (unsupportDevices)
            {
                unsupportDevices.Remove(info);
            }
        }
    }
}
