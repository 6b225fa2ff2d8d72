/*
 * Lists three modes; None comes first, so it is the enum's default value.
 */
namespace ZALRELIN.Device.Backup
{
    public enum BackupRestoreMode
    {
        None,
        Backup,
        Restore
    }
}
