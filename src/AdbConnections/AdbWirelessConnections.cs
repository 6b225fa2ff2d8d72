/*
 * Lists ADB targets that are reached over the network and builds tasks that connect to one. Each
 * target id is wrapped in a WirelessConnectionInfo so callers receive a connection description
 * rather than a raw string.
 */
using System;
using System.Collections.Generic;

using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Interop;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.Android;
using App.Embedded;

namespace AdbConnections
{
    static class AdbWirelessConnections
    {
        public static void AddWirelessDevices(IAsyncTaskExecution parentTask, IList<IWirelessConnectionInfo> results)
        {
            // 使用ADB查看非USB连接的Android设备
            string[] devicesList = AdbHelper.GetDevices(parentTask);
            foreach (string target in devicesList)
            {
                // Only entries that contain a colon (host:port form) count as network targets, so
                // plain USB serials are skipped.
                if (target.IndexOf(':') >= 0)
                {
                    WirelessConnectionInfo wirelessDevice = new WirelessConnectionInfo(target);
                    results.Add(wirelessDevice);
                }
            }
        }

        public static IAsyncTask CreateConnectTask(PlatformKind connectionType, string deviceID, string deviceRemark, 
            SyncCompletedHandler onSyncCompleted, object state)
        {
            if (!string.IsNullOrEmpty(deviceID))
            {
                if (connectionType == PlatformKind.Android)
                {
                    // Example: "phone" becomes "phone:5555", while "phone:7000" is left as it is.
                    if (!deviceID.Contains(":")) // 补足端口号
                        deviceID += ":5555";

                    WirelessConnectionInfo wifiDeviceInfo = new WirelessConnectionInfo(deviceID);
                    // The task's Result is preset to the connection info so the completion handler
                    // can tell which target was connected. A non-Android kind or an empty id
                    // returns null instead.
                    AsyncTask task = AdbHelper.GetExecuteTask(string.Format("connect {0}", deviceID), string.Empty, onSyncCompleted, state);
                    task.Result = wifiDeviceInfo;
                    return task;
                }
            }
            return null;
        }
    }
}
