using MonoMac.Foundation;
using MobileTrans.UI;

namespace ZALRELIN.Control
{
    /// <summary>
    /// What RestoreControl reports to the window's controller (MainController): the restore list,
    /// the iTunes music selection, the iCloud and BlackBerry 10 results, and when the statistics of
    /// the restore source change. Callbacks may arrive on worker threads.
    /// </summary>
    public interface IRestoreDelegate
    {
        void iCloudLoginResult(RestoreControl ctl, LogoinAuthResult Result);

        void iCloudDownloadProgress(RestoreControl ctl, long progress, long size);

        void iCloudDownloadResult(RestoreControl ctl, DownloadBackupResult Result);

        void ParseiCloudBackupInfoResult(RestoreControl ctl, ParseBackupInfoResult Result, NSArray fileinfos);

        void decryptBackupFileResult(RestoreControl ctl, bool success);

        void SelectedPlaylistItemWillChange(RestoreControl ctl);

        void SelectedPlaylistItemDidChange(RestoreControl ctl, int count, long size);

        void MusicStateWillReset(RestoreControl ctl);

        void MusicStateDidReset(RestoreControl ctl);

        void ShowBackupFileEncryptedAlert(RestoreControl ctl, BackupFileType type);

        void ShowiTunesOpenedAlert(RestoreControl ctl);

        void UpdateRestoreData(RestoreControl ctl, NSArray restoreData);

        void ResetStatisticsInformation(RestoreControl ctl);

        void ReloadStatisticsInformation(RestoreControl ctl);

        void ReloadStatisticsInformation(RestoreControl ctl, bool forceReload);

        void ReloadMusicStatisticsInformation(RestoreControl ctl, bool forceReload);

        void GetBlackBerryPasswordWithAccount(RestoreControl ctl, string account, string password);

        void BB10PasswordValidOrBackupDecryptFinished(RestoreControl ctl, int errorCode, bool pwIsValid, string key);
    }
}
