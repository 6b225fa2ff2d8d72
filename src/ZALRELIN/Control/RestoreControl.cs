using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using MonoMac.Foundation;
using MobileTrans.UI;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.BlackBerry;
using ZALRELIN.Device.iCloud;
using ZALRELIN.Device.iTunesBackup;
using ZALRELIN.Device.WinPhone;

namespace ZALRELIN.Control
{
    /// <summary>
    /// The source slot of a restore: its Device is the chosen backup opened as a phone. It lists the
    /// backups of the chosen kind (FileType) for the window, opens or deletes the one the window
    /// names, and holds the iTunes music selection, the BlackBerry 10 decrypt, the OneDrive backup
    /// and the iCloud account. Results go to RestoreDelegate.
    /// </summary>
    /// <remarks>
    /// The window's rows are dictionaries of strings: "ID" (a backup's path, a playlist's id or an
    /// iCloud backup's id), "DisplayName", "Date" (yyyy-MM-dd HH:mm:ss); a playlist adds "Count" and
    /// "Size" (bytes), an iCloud backup "Size" and a downloaded iCloud package "Encrypted" (1 or 0).
    /// The window hands a row back to name the backup it means.
    /// </remarks>
    public class RestoreControl : IConnectControl
    {
        const string KeyID = "ID";

        private IMobileDevice device;
        private List<IBackupFileInfo> backups = new List<IBackupFileInfo>();
        private MusicDevice musicDevice;
        private IBBBackupFileInfo pendingPacket;
        private IAsyncTask decryptTask;
        private string iCloudSession;
        private IAsyncTask iCloudDownloadTask;
        private List<BackupDiretoryInfo> iCloudPackages = new List<BackupDiretoryInfo>();

        public event EventHandler DeviceChanged;
        public event EventHandler DeviceLoaded;
        public event EventHandler DeviceDisConnected;

        public IRestoreDelegate RestoreDelegate { get; set; }

        public BackupFileType FileType { get; set; }

        public ConnectionPageType CurrentPage { get; set; }

        /// <summary>
        /// The restore source. A new one is connected; once it is, the page shows its information
        /// and DeviceLoaded is raised, and a failed connect raises DeviceDisConnected.
        /// </summary>
        public IMobileDevice Device
        {
            get { return device; }
            set
            {
                if (device == value)
                {
                    return;
                }
                device = value;
                CurrentPage = ConnectionPageType.Welcome;
                Raise(DeviceChanged);
                if (value != null)
                {
                    value.Connection.BeginConnect(OnDeviceConnected, value);
                }
            }
        }

        void OnDeviceConnected(object sender, SyncCompletedEventArgs e)
        {
            // A source chosen in the meantime has replaced this one.
            if (e.UserState != device)
            {
                return;
            }
            if (e.IsSuccessCompleted)
            {
                CurrentPage = ConnectionPageType.Info;
                Raise(DeviceLoaded);
            }
            else
            {
                Raise(DeviceDisConnected);
            }
        }

        void Raise(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Entering the restore mode lists the backups of the current kind; leaving it lets the
        /// source go.
        /// </summary>
        public void ActionWorkModeChange(TransMode workMode)
        {
            if (workMode == TransMode.kTransMode_Restore)
            {
                restoreModeChanged(FileType);
            }
            else
            {
                Device = null;
            }
        }

        /// <summary>
        /// Another kind of backup: the source is let go and that kind's backups are listed.
        /// </summary>
        public void restoreModeChanged(BackupFileType fileType)
        {
            FileType = fileType;
            Device = null;
            pendingPacket = null;
            backups = new List<IBackupFileInfo>();
            RestoreDelegate.ResetStatisticsInformation(this);
            switch (fileType)
            {
                case BackupFileType.SyroMex:
                    ListBackups(fileType, () => ZALRELIN.Device.Backup.Archive.BackupFileManager.GetFiles());
                    break;
                case BackupFileType.BlackBerry:
                    BB10BackupManager.Instance.GetBackupPackets(OnBlackBerryPacketsLoaded, null);
                    break;
                case BackupFileType.iTunesBackup:
                    ListBackups(fileType, BackupDiretoryManager.GetAllBackupDiretoryInfo);
                    break;
                case BackupFileType.iTunesMusic:
                    LoadMusicLibrary();
                    break;
            }
        }

        void ListBackups(BackupFileType fileType, System.Func<IBackupFileInfo[]> list)
        {
            new AsyncTask(delegate(AsyncTask task, object state)
            {
                IBackupFileInfo[] found = list();
                if (FileType == fileType)
                {
                    ShowBackups(found);
                }
                return true;
            }, null).Start();
        }

        void OnBlackBerryPacketsLoaded(object sender, SyncCompletedEventArgs e)
        {
            if (FileType == BackupFileType.BlackBerry)
            {
                ShowBackups(BB10BackupManager.Instance.BackupFileArray);
            }
        }

        void ShowBackups(IEnumerable<IBackupFileInfo> found)
        {
            backups = new List<IBackupFileInfo>(found);
            RestoreDelegate.UpdateRestoreData(this, BackupRows(backups));
        }

        static NSArray BackupRows(IEnumerable<IBackupFileInfo> list)
        {
            NSMutableArray rows = new NSMutableArray();
            foreach (IBackupFileInfo backup in list)
            {
                rows.Add(Row(KeyID, backup.FilePath, "DisplayName", backup.Name, "Date", DateText(backup.CreationTime)));
            }
            return rows;
        }

        static string DateText(DateTime time)
        {
            return time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A row from its keys and values, in turn.
        /// </summary>
        static NSDictionary Row(params string[] keysAndValues)
        {
            NSObject[] keys = new NSObject[keysAndValues.Length / 2];
            NSObject[] values = new NSObject[keys.Length];
            for (int i = 0; i < keys.Length; i++)
            {
                keys[i] = new NSString(keysAndValues[2 * i]);
                values[i] = new NSString(keysAndValues[2 * i + 1] ?? string.Empty);
            }
            return NSDictionary.FromObjectsAndKeys(values, keys);
        }

        static string RowID(NSDictionary row)
        {
            NSObject id = row == null ? null : row.ObjectForKey(new NSString(KeyID));
            return id == null ? null : id.ToString();
        }

        static T Find<T>(List<T> list, NSDictionary row) where T : IBackupFileInfo
        {
            string id = RowID(row);
            return list.Find(backup => backup.FilePath == id);
        }

        /// <summary>
        /// The window chose a backup from the list. A BlackBerry 10 backup that is not unpacked yet
        /// needs its BlackBerry ID password first; an encrypted iTunes or BlackBerry backup is not
        /// opened.
        /// </summary>
        public void restoreListChanged(NSDictionary restoreInfo)
        {
            IBackupFileInfo backup = Find(backups, restoreInfo);
            pendingPacket = null;
            if (backup == null)
            {
                Device = null;
                return;
            }
            IBBBackupFileInfo packet = backup as IBBBackupFileInfo;
            if (packet != null && packet.IsBB10Packet && !packet.Decompressed)
            {
                Device = null;
                pendingPacket = packet;
                RestoreDelegate.GetBlackBerryPasswordWithAccount(this, packet.BlackBerryId, packet.DevicePin);
                return;
            }
            // Opened first: a classic BlackBerry backup knows whether it is encrypted only then.
            IMobileDevice opened = backup.Device;
            if ((FileType == BackupFileType.iTunesBackup || FileType == BackupFileType.BlackBerry) && backup.IsEncryption)
            {
                Device = null;
                RestoreDelegate.ShowBackupFileEncryptedAlert(this, FileType);
                return;
            }
            Device = opened;
        }

        /// <summary>
        /// Deletes the backup the window names, letting it go first if it is the source.
        /// </summary>
        public void DeleteBackupFile(NSDictionary deleteFile)
        {
            IBackupFileInfo backup = Find(backups, deleteFile);
            if (backup == null)
            {
                return;
            }
            if (backup.Device == device)
            {
                Device = null;
                RestoreDelegate.ResetStatisticsInformation(this);
            }
            backup.Delete();
            List<IBackupFileInfo> left = new List<IBackupFileInfo>(backups);
            left.Remove(backup);
            ShowBackups(left);
        }

        #region BlackBerry

        /// <summary>
        /// Adds where BlackBerry backups are: a folder becomes the configured BlackBerry backup
        /// folder and the backups are searched again; a backup file is added to the list.
        /// </summary>
        public void AddBlackBerryBackupSearchPath(string searchPath)
        {
            if (Directory.Exists(searchPath))
            {
                BaseConfig.Instance.Backup.BlackBerryBackupPath = searchPath;
                BB10BackupManager.Instance.GetBackupPackets(OnBlackBerryPacketsLoaded, null);
            }
            else
            {
                BB10BackupManager.Instance.AddPacket(searchPath);
                ShowBackups(BB10BackupManager.Instance.BackupFileArray);
            }
        }

        /// <summary>
        /// The window's answer to GetBlackBerryPasswordWithAccount: the BlackBerry ID password, or the
        /// backup's key saved from an earlier decrypt.
        /// </summary>
        public void SendBlackBerry10KeyWithAccount(string account, string password, string orSecrectKey)
        {
            IBBBackupFileInfo packet = pendingPacket;
            if (packet == null)
            {
                return;
            }
            if (!string.IsNullOrEmpty(orSecrectKey))
            {
                decryptTask = BB10BackupManager.Instance.StartDecrypt(packet, orSecrectKey, OnBB10Decrypted, packet);
            }
            else
            {
                decryptTask = BB10BackupManager.Instance.StartDecrypt(password, packet, OnBB10SecretKeyGot, OnBB10Decrypted, packet);
            }
        }

        void OnBB10SecretKeyGot(object sender, EventArgs e)
        {
            // BlackBerry ID accepted the password; the decrypt goes on.
            RestoreDelegate.BB10PasswordValidOrBackupDecryptFinished(this, 0, true, string.Empty);
        }

        void OnBB10Decrypted(object sender, SyncCompletedEventArgs e)
        {
            IBBBackupFileInfo packet = (IBBBackupFileInfo)e.UserState;
            bool passwordValid = e.ErrorCode != (int)BBDecryptErrorCode.UserNameOrPswError;
            RestoreDelegate.BB10PasswordValidOrBackupDecryptFinished(this, e.ErrorCode, passwordValid, e.SyncResult as string);
            if (e.IsSuccessCompleted && pendingPacket == packet)
            {
                pendingPacket = null;
                Device = packet.Device;
            }
        }

        public void CancelBB10BackupDecrypt()
        {
            IAsyncTask task = decryptTask;
            if (task != null)
            {
                task.Cancel();
            }
        }

        #endregion

        #region iTunes music

        /// <summary>
        /// The iTunes library as the source, every playlist chosen.
        /// </summary>
        void LoadMusicLibrary()
        {
            if (Process.GetProcessesByName("iTunes").Length > 0)
            {
                RestoreDelegate.ShowiTunesOpenedAlert(this);
            }
            new AsyncTask(delegate(AsyncTask task, object state)
            {
                RestoreDelegate.MusicStateWillReset(this);
                MusicDevice music = BackupDiretoryManager.GetMusicDevice();
                BackupDiretoryManager.SetTransferMusics(null);
                NSMutableArray rows = new NSMutableArray();
                foreach (PlayListInfo playlist in music.PlayLists)
                {
                    BackupDiretoryManager.ResetPlaylist(true, playlist.ID);
                    rows.Add(Row(KeyID, playlist.ID.ToString(CultureInfo.InvariantCulture), "DisplayName", playlist.Name,
                        "Count", playlist.MusicCount.ToString(CultureInfo.InvariantCulture), "Size", playlist.Size.ToString(CultureInfo.InvariantCulture)));
                }
                musicDevice = music;
                RestoreDelegate.MusicStateDidReset(this);
                if (FileType != BackupFileType.iTunesMusic)
                {
                    return true;
                }
                RestoreDelegate.UpdateRestoreData(this, rows);
                Device = music.Device;
                ReportMusicSelection(new HashSet<MusicDetail>(AllMusics(music)));
                return true;
            }, null).Start();
        }

        static IEnumerable<MusicDetail> AllMusics(MusicDevice music)
        {
            foreach (PlayListInfo playlist in music.PlayLists)
            {
                foreach (MusicDetail detail in playlist.Musics)
                {
                    yield return detail;
                }
            }
        }

        void ReportMusicSelection(HashSet<MusicDetail> chosen)
        {
            long size = 0;
            foreach (MusicDetail detail in chosen)
            {
                size += detail.Size;
            }
            RestoreDelegate.SelectedPlaylistItemDidChange(this, chosen.Count, size);
        }

        /// <summary>
        /// The playlists the window has checked (their ids): their songs are the ones restored.
        /// </summary>
        public void ChangeiTunesMusicSelects(NSArray selects)
        {
            MusicDevice music = musicDevice;
            if (music == null)
            {
                return;
            }
            HashSet<string> checkedIds = new HashSet<string>();
            for (int i = 0; i < selects.Count; i++)
            {
                checkedIds.Add(selects.GetItem<NSObject>(i).ToString());
            }
            RestoreDelegate.SelectedPlaylistItemWillChange(this);
            HashSet<MusicDetail> chosen = new HashSet<MusicDetail>();
            foreach (PlayListInfo playlist in music.PlayLists)
            {
                bool isChecked = checkedIds.Contains(playlist.ID.ToString(CultureInfo.InvariantCulture));
                BackupDiretoryManager.ResetPlaylist(isChecked, playlist.ID);
                if (isChecked)
                {
                    chosen.UnionWith(playlist.Musics);
                }
            }
            Dictionary<MusicDetail, bool> musics = new Dictionary<MusicDetail, bool>();
            foreach (MusicDetail detail in AllMusics(music))
            {
                musics[detail] = chosen.Contains(detail);
            }
            BackupDiretoryManager.SetTransferMusics(musics);
            ReportMusicSelection(chosen);
            RestoreDelegate.ReloadMusicStatisticsInformation(this, false);
        }

        #endregion

        #region OneDrive

        /// <summary>
        /// The window signed in to OneDrive: its code is exchanged for a token, and the phone's backup
        /// behind it becomes the source.
        /// </summary>
        public void ChangeOnedriveBackup(string strToken)
        {
            if (string.IsNullOrEmpty(strToken))
            {
                Device = null;
                return;
            }
            string token = WinphoneManager.getAcessToken(strToken);
            Device = new WinphoneManager().CreatDeviceByToken(token);
        }

        #endregion

        #region iCloud

        /// <summary>
        /// Signs in to iCloud; the result goes to iCloudLoginResult.
        /// </summary>
        public void ICloudLogin(string appleID, string password)
        {
            new AsyncTask(delegate(AsyncTask task, object state)
            {
                iCloudSession = ICloudService.SignIn(appleID, password);
                return true;
            }, null, OnICloudSignedIn, null).Start();
        }

        void OnICloudSignedIn(object sender, SyncCompletedEventArgs e)
        {
            LogoinAuthResult result = LogoinAuthResult.LogoinAuth_OK;
            if (!e.IsSuccessCompleted)
            {
                result = e.Error is WebException || e.Error is TimeoutException ? LogoinAuthResult.LogoinAuth_RequestTimeout : LogoinAuthResult.LogoinAuth_Error;
            }
            RestoreDelegate.iCloudLoginResult(this, result);
        }

        public void iCloudSignOut()
        {
            canceliCloudDownload(null);
            iCloudSession = null;
        }

        /// <summary>
        /// Lists the signed-in account's backups; the result goes to ParseiCloudBackupInfoResult.
        /// </summary>
        public void ParseiCloudBackupInfo()
        {
            NSMutableArray rows = new NSMutableArray();
            new AsyncTask(delegate(AsyncTask task, object state)
            {
                foreach (ICloudBackup backup in ICloudService.GetBackups(iCloudSession))
                {
                    rows.Add(Row(KeyID, backup.Id, "DisplayName", backup.DeviceName, "Date", DateText(backup.Date),
                        "Size", backup.Size.ToString(CultureInfo.InvariantCulture)));
                }
                return true;
            }, null, delegate(object sender, SyncCompletedEventArgs e)
            {
                ParseBackupInfoResult result = !e.IsSuccessCompleted ? ParseBackupInfoResult.ParseBackupInfo_Fail
                    : rows.Count == 0 ? ParseBackupInfoResult.ParseBackupInfo_NoBackup : ParseBackupInfoResult.ParseBackupInfo_Success;
                RestoreDelegate.ParseiCloudBackupInfoResult(this, result, rows);
            }, null).Start();
        }

        /// <summary>
        /// Downloads an iCloud backup into the iCloud backup folder, as a package that
        /// perDownloadedICloudBackupInfos lists; progress and result go to the delegate.
        /// </summary>
        public void iCloudBackupDownload(NSDictionary backupfileinfo)
        {
            string backupId = RowID(backupfileinfo);
            string folder = BaseConfig.Instance.Backup.iCloudLastestDirectory;
            AsyncTask download = null;
            download = new AsyncTask(delegate(AsyncTask task, object state)
            {
                ICloudService.DownloadBackup(iCloudSession, backupId, folder,
                    (done, total) => RestoreDelegate.iCloudDownloadProgress(this, done, total), () => task.IsCancelled);
                return true;
            }, null, delegate(object sender, SyncCompletedEventArgs e)
            {
                DownloadBackupResult result = e.IsSuccessCompleted ? DownloadBackupResult.DownloadBackup_Success
                    : e.Cancelled ? DownloadBackupResult.DownloadBackup_Abort : DownloadBackupResult.DownloadBackup_Fail;
                RestoreDelegate.iCloudDownloadResult(this, result);
            }, null);
            iCloudDownloadTask = download;
            download.Start();
        }

        public void canceliCloudDownload(NSDictionary backupfileinfo)
        {
            IAsyncTask task = iCloudDownloadTask;
            if (task != null)
            {
                task.Cancel();
            }
        }

        /// <summary>
        /// The iCloud backups downloaded before: the packages in the iCloud backup folders that read
        /// as iTunes backup folders. The window's rows name one of these.
        /// </summary>
        public NSArray perDownloadedICloudBackupInfos()
        {
            NSMutableArray rows = new NSMutableArray();
            foreach (BackupDiretoryInfo package in LoadLocaliCloudPackages())
            {
                rows.Add(Row(KeyID, package.FilePath, "DisplayName", package.Name, "Date", DateText(package.CreationTime),
                    "Encrypted", package.IsEncryption ? "1" : "0"));
            }
            return rows;
        }

        public bool checkLocaliCloudPackage()
        {
            return LoadLocaliCloudPackages().Count > 0;
        }

        List<BackupDiretoryInfo> LoadLocaliCloudPackages()
        {
            List<BackupDiretoryInfo> packages = new List<BackupDiretoryInfo>();
            foreach (string folder in BaseConfig.Instance.Backup.iCloudBackupDirectories)
            {
                if (!Directory.Exists(folder))
                {
                    continue;
                }
                foreach (string path in Directory.GetDirectories(folder))
                {
                    BackupDiretoryInfo package = new BackupDiretoryInfo(path);
                    if (package.ParseBackupInfo())
                    {
                        packages.Add(package);
                    }
                }
            }
            iCloudPackages = packages;
            return packages;
        }

        /// <summary>
        /// A downloaded package becomes the source; an encrypted one waits for decryptBackupFile.
        /// </summary>
        public void selectiCloudBackup(NSDictionary backupfileinfo)
        {
            BackupDiretoryInfo package = Find(iCloudPackages, backupfileinfo);
            Device = package == null || package.IsEncryption ? null : package.Device;
        }

        /// <summary>
        /// Decrypts a downloaded package with the signed-in account's keys; the result goes to
        /// decryptBackupFileResult.
        /// </summary>
        public void decryptBackupFile(NSDictionary backupfileinfo)
        {
            BackupDiretoryInfo package = Find(iCloudPackages, backupfileinfo);
            bool decrypted = false;
            new AsyncTask(delegate(AsyncTask task, object state)
            {
                decrypted = package != null && ICloudService.DecryptBackup(iCloudSession, package.FilePath);
                return true;
            }, null, delegate(object sender, SyncCompletedEventArgs e)
            {
                RestoreDelegate.decryptBackupFileResult(this, e.IsSuccessCompleted && decrypted);
            }, null).Start();
        }

        /// <summary>
        /// Deletes a downloaded package, letting it go first if it is the source.
        /// </summary>
        public void deleteiCloudBackup(NSDictionary backupfileinfo)
        {
            BackupDiretoryInfo package = Find(iCloudPackages, backupfileinfo);
            if (package == null)
            {
                return;
            }
            if (package.Device == device)
            {
                Device = null;
                RestoreDelegate.ResetStatisticsInformation(this);
            }
            package.Delete();
            iCloudPackages.Remove(package);
        }

        #endregion
    }
}
