/*
 * Declares three result enums, each with its success or OK case at 0 and its failure cases after
 * it as 1 and 2.
 */
namespace MobileTrans.UI
{
    public enum LogoinAuthResult
    {
            LogoinAuth_OK=0,
            LogoinAuth_Error,
            LogoinAuth_RequestTimeout,
    };

    public enum ParseBackupInfoResult
    {
        ParseBackupInfo_Success = 0,
        ParseBackupInfo_Fail,
        ParseBackupInfo_NoBackup,
    };

    public enum DownloadBackupResult
    {
        DownloadBackup_Success = 0,
        DownloadBackup_Fail,
        DownloadBackup_Abort,
    };
}
