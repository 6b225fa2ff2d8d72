using App.Embedded;
using ZALRELIN.Device;

namespace DeviceSync
{
    /// <summary>
    /// The identity of a backup file as a device: the file's path is its id and the platform is Backup.
    /// </summary>
    internal class BackupDeviceBaseInfo : DeviceBaseInfo
    {
        public BackupDeviceBaseInfo(string path)
            : base(path, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, PlatformKind.Backup, string.Empty, string.Empty, false)
        {
        }
    }
}
