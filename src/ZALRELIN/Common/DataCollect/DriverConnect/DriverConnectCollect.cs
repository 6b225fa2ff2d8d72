using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Connection;

namespace ZALRELIN.Common.DataCollect.DriverConnect
{
    /// <summary>
    /// The stage at which an Android connect first failed.
    /// </summary>
    internal enum StageCode
    {
        None,
        CodeEndToLinkToDaemon
    }

    /// <summary>
    /// Records how an Android phone's connect to its agent went, through the connection's data collector.
    /// </summary>
    internal static class DriverConnectCollect
    {
        private static StageCode firstFailStageCode;

        /// <summary>
        /// The first stage that failed since the last success; a later failure does not replace it.
        /// </summary>
        public static StageCode FirstFailStageCode
        {
            get { return firstFailStageCode; }
            set
            {
                if (firstFailStageCode == StageCode.None)
                {
                    firstFailStageCode = value;
                }
            }
        }

        public static void ConnectSuccess(AndroidDevice device)
        {
            firstFailStageCode = StageCode.None;
            ConnectionDataCollector.LogInfo(device.Connection, "Daemon connected");
        }

        public static void DaemonInstallFail(AndroidDevice device, string errorCode, string errorText)
        {
            ConnectionDataCollector.SetDataValue(device.Connection, ConnectionDataCollectorKeys.DaemonDeployResult, errorCode + " " + errorText);
        }
    }
}
