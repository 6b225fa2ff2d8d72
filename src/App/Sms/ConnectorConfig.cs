/*
 * Holds fixed connector constants plus a port and two directory values copied once from
 * DaemonManager.settings on first use of the class; later changes to those settings are not seen
 * here.
 */
namespace App.Sms
{
    internal static class ConnectorConfig
    {
        public const string HostAddress = "127.0.0.1";
        public const int RetryCount = 3;
        public const string ConnectorPackageName = "com.syromex.mobilego.connector";
        public const string AppPackageName = "com.syromex.mobilego";
        public static readonly int ServicePort = DaemonManager.settings.Port;
        public static readonly string DataDirectory = DaemonManager.settings.DaemonName;
        public static readonly string CacheDirectory = DaemonManager.settings.DaemonFileName;
    }
}
