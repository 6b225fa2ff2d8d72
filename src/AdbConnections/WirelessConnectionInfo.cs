/*
 * Describes one Android target reachable over wireless ADB by its id string, and creates a device
 * connection for it whose display name ends in "-WiFi".
 */
using System;

using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection;
using App.Embedded;

namespace AdbConnections
{
    class WirelessConnectionInfo : IWirelessConnectionInfo
    {
        private string m_Id;

        public WirelessConnectionInfo(string id)
        {
            this.m_Id = id;
        }

        #region IWirelessConnectionInfo 成员

        public string Id { get { return m_Id; } }

        public PlatformKind OSPlatform { get { return PlatformKind.Android; } }

        public bool IsEqual(IDeviceConnection connection)
        {
            IDeviceBaseInfo deviceInfo = connection.DeviceInfo;
            // Equal only when the id matches exactly (case-sensitive) and the connection is
            // Android in AndroidWirelessADB mode.
            return string.Equals(m_Id, deviceInfo.Id) && deviceInfo.OSPlatform == this.OSPlatform && connection.Mode == this.Mode;
        }

        public DeviceConnectionMode Mode { get { return DeviceConnectionMode.AndroidWirelessADB; } }

        public ZALRELIN.Device.IDeviceConnection CreateConnection()
        {
            var info = new DeviceBaseInfo(m_Id, m_Id, string.Empty, string.Empty, string.Empty, $"{m_Id}-WiFi", OSPlatform, string.Empty, string.Empty, false);

            // The part before the first colon becomes Address. Example: "host:5555" gives "host",
            // and an id without a colon skips the assignment.
            string[] parts = m_Id.Split(':');
            if (parts.Length >= 2)
            {
                info.Address = parts[0];
            }

            return new AdbDeviceConnection(info);
        }

        #endregion
    }
}
