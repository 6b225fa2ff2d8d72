using System;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Connection
{
    /// <summary>
    /// What the connection collector records about a connect.
    /// </summary>
    public enum ConnectionDataCollectorKeys
    {
        DeviceConnectPrepareStatus,
        IOSDeviceConnectPrepareStatus,
        AdbState,
        ConnectStatus,
        DeviceOSVersion,
        PackageName,
        DaemonDeployResult,
        DaemonVersionResultInfo,
    }

    /// <summary>
    /// Records how connects go, device by device, in the program's log (level Devices).
    /// </summary>
    public static class ConnectionDataCollector
    {
        public static void Log(IDeviceConnection connection, LogLevel level, string text)
        {
            Write(IdOf(connection), level, text);
        }

        public static void Log(IDeviceNodeInfo node, LogLevel level, string text)
        {
            Write(node == null ? null : node.Id, level, text);
        }

        public static void LogInfo(IDeviceConnection connection, string text)
        {
            Log(connection, LogLevel.Info, text);
        }

        public static void LogError(IDeviceConnection connection, string text)
        {
            Log(connection, LogLevel.Error, text);
        }

        public static void SetDataValue(IDeviceConnection connection, ConnectionDataCollectorKeys key, string value)
        {
            SetDataValue(connection, key.ToString(), value);
        }

        public static void SetDataValue(IDeviceConnection connection, string key, string value)
        {
            Write(IdOf(connection), LogLevel.Devices, key + "=" + value);
        }

        /// <summary>
        /// The outcome of one step of connecting to the agent on the device; 0 is success.
        /// </summary>
        public static void SetDaemonConnect(IDeviceConnection connection, int result, string text)
        {
            Write(IdOf(connection), result == 0 ? LogLevel.Devices : LogLevel.Error, "daemon " + result + ": " + text);
        }

        public static void SetStepInfo(IDeviceNodeInfo node, string key, int errorCode, string text)
        {
            Log(node, errorCode == 0 ? LogLevel.Devices : LogLevel.Error, key + "=" + errorCode + " " + text);
        }

        private static string IdOf(IDeviceConnection connection)
        {
            IDeviceBaseInfo info = connection == null ? null : connection.DeviceInfo;
            return info == null ? null : info.Id;
        }

        private static void Write(string deviceId, LogLevel level, string text)
        {
            Loger.WriteLine("[" + deviceId + "] " + text, level);
        }
    }
}
