using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ZALRELIN.Device;

namespace DriverUpdate
{
    /// <summary>
    /// Reads USB hardware ids ("USB\VID_04E8&amp;PID_6860&amp;REV_0400", or with '#' in place of
    /// '&amp;' as the service is sent them) and finds the device instances that carry one.
    /// </summary>
    internal static class UsbIdentifierHelper
    {
        /// <summary>
        /// The hardware ids of the present USB devices whose hardware id is the given one, and of
        /// their child devices (interfaces), each with the instance id whose installed driver is
        /// exported for it. Empty when no such device is present.
        /// </summary>
        internal static Dictionary<string, string> GetDrivers(string hardwareId)
        {
            Dictionary<string, string> drivers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (DescriptorTools.DeviceEntry device in DescriptorTools.FindDeviceInstances(Guid.Empty, "USB", true))
            {
                if (string.Equals(DescriptorTools.GetDeviceHardwareId(device.InstanceId), hardwareId, StringComparison.OrdinalIgnoreCase))
                {
                    AddDriver(drivers, device.InstanceId);
                    foreach (DescriptorTools.DeviceEntry child in DescriptorTools.GetChildren(device.InstanceId, true))
                    {
                        AddDriver(drivers, child.InstanceId);
                    }
                }
            }
            return drivers;
        }

        /// <summary>The vendor id's hex digits ("04E8"), or an empty string.</summary>
        internal static string GetVendorId(string hardwareId)
        {
            return ReadField(hardwareId, "VID");
        }

        /// <summary>The product id's hex digits ("6860"), or an empty string.</summary>
        internal static string GetProductId(string hardwareId)
        {
            return ReadField(hardwareId, "PID");
        }

        /// <summary>The revision's digits ("0400"), or an empty string.</summary>
        internal static string GetRevision(string hardwareId)
        {
            return ReadField(hardwareId, "REV");
        }

        private static void AddDriver(Dictionary<string, string> drivers, string instanceId)
        {
            string id = DescriptorTools.GetDeviceHardwareId(instanceId);
            if (!string.IsNullOrEmpty(id) && !drivers.ContainsKey(id))
            {
                drivers.Add(id, instanceId);
            }
        }

        private static string ReadField(string hardwareId, string field)
        {
            if (string.IsNullOrEmpty(hardwareId))
            {
                return string.Empty;
            }
            Match match = Regex.Match(hardwareId, @"(?:^|[\\&#])" + field + @"_([0-9A-Fa-f]+)", RegexOptions.IgnoreCase);
            return match.Success ? match.Groups[1].Value : string.Empty;
        }
    }
}
