using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using MobileTrans.UI;
using MonoMac.Foundation;
using Xunit;
using ZALRELIN.Configuration;
using ZALRELIN.Control;

namespace MobileTrans.Tests
{
    /// <summary>
    /// The restore source as the window's controller drives it, with a delegate that records what
    /// RestoreControl reports.
    /// </summary>
    public class RestoreControlTests
    {
        class RecordingDelegate : IRestoreDelegate
        {
            public readonly BlockingCollection<NSArray> Lists = new BlockingCollection<NSArray>();
            public readonly BlockingCollection<LogoinAuthResult> Logins = new BlockingCollection<LogoinAuthResult>();
            public readonly BlockingCollection<ParseBackupInfoResult> Parses = new BlockingCollection<ParseBackupInfoResult>();

            public NSArray NextList()
            {
                NSArray list;
                Assert.True(Lists.TryTake(out list, 20000), "no restore list came");
                return list;
            }

            public void iCloudLoginResult(RestoreControl ctl, LogoinAuthResult Result) { Logins.Add(Result); }
            public void iCloudDownloadProgress(RestoreControl ctl, long progress, long size) { }
            public void iCloudDownloadResult(RestoreControl ctl, DownloadBackupResult Result) { }
            public void ParseiCloudBackupInfoResult(RestoreControl ctl, ParseBackupInfoResult Result, NSArray fileinfos) { Parses.Add(Result); }
            public void decryptBackupFileResult(RestoreControl ctl, bool success) { }
            public void SelectedPlaylistItemWillChange(RestoreControl ctl) { }
            public void SelectedPlaylistItemDidChange(RestoreControl ctl, int count, long size) { }
            public void MusicStateWillReset(RestoreControl ctl) { }
            public void MusicStateDidReset(RestoreControl ctl) { }
            public void ShowBackupFileEncryptedAlert(RestoreControl ctl, BackupFileType type) { }
            public void ShowiTunesOpenedAlert(RestoreControl ctl) { }
            public void UpdateRestoreData(RestoreControl ctl, NSArray restoreData) { Lists.Add(restoreData); }
            public void ResetStatisticsInformation(RestoreControl ctl) { }
            public void ReloadStatisticsInformation(RestoreControl ctl) { }
            public void ReloadStatisticsInformation(RestoreControl ctl, bool forceReload) { }
            public void ReloadMusicStatisticsInformation(RestoreControl ctl, bool forceReload) { }
            public void GetBlackBerryPasswordWithAccount(RestoreControl ctl, string account, string password) { }
            public void BB10PasswordValidOrBackupDecryptFinished(RestoreControl ctl, int errorCode, bool pwIsValid, string key) { }
        }

        static string Value(NSArray rows, int index, string key)
        {
            return rows.GetItem<NSDictionary>(index).ObjectForKey(new NSString(key)).ToString();
        }

        static string Plist(string body)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<plist version=\"1.0\"><dict>" + body + "</dict></plist>";
        }

        [Fact]
        public void AnITunesBackupIsListedChosenAsTheSourceAndDeleted()
        {
            // The listing reads the home folder that the process started with, so the backup goes
            // there, and whatever this test made is removed again.
            string backups = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Library/Application Support/MobileSync/Backup");
            string made = backups;
            while (!Directory.Exists(Path.GetDirectoryName(made)))
                made = Path.GetDirectoryName(made);
            bool existed = Directory.Exists(backups);
            string folder = Path.Combine(backups, Guid.NewGuid().ToString("N") + "01234567");
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllText(Path.Combine(folder, "Info.plist"), Plist("<key>DisplayName</key><string>Ann's iPhone</string><key>iTunesVersion</key><string>12.1</string>"));
                File.WriteAllText(Path.Combine(folder, "Status.plist"), Plist("<key>Date</key><date>2015-03-01T12:00:00Z</date>"));
                File.WriteAllText(Path.Combine(folder, "Manifest.plist"), Plist("<key>IsEncrypted</key><false/><key>Lockdown</key><dict><key>ProductType</key><string>iPhone8,1</string><key>ProductVersion</key><string>7.1.2</string></dict>"));
                File.WriteAllBytes(Path.Combine(folder, "Manifest.mbdb"), new byte[] { 0x6d, 0x62, 0x64, 0x62, 0x05, 0x00 });
                File.WriteAllBytes(Path.Combine(folder, "3d0d7e5fb2ce288813306e4d4636395e047a3d28"), new byte[0]);
                File.WriteAllBytes(Path.Combine(folder, "31bb7ba8914766d4ba40d6dfb6113c8b614be442"), new byte[0]);

                var recorder = new RecordingDelegate();
                var restore = new RestoreControl { RestoreDelegate = recorder };
                var loaded = new ManualResetEventSlim();
                restore.DeviceLoaded += (sender, e) => loaded.Set();

                restore.restoreModeChanged(BackupFileType.iTunesBackup);
                NSArray rows = recorder.NextList();
                int index = Enumerable.Range(0, (int)rows.Count).Single(i => Value(rows, i, "ID") == folder);
                Assert.Equal("Ann's iPhone", Value(rows, index, "DisplayName"));
                NSDictionary row = rows.GetItem<NSDictionary>(index);

                restore.restoreListChanged(row);
                Assert.True(loaded.Wait(20000));
                Assert.Equal(ConnectionPageType.Info, restore.CurrentPage);
                Assert.Equal("7.1.2", restore.Device.DeviceInfo.OSVersion);

                restore.tsMenuDelete_Click(row);
                Assert.Null(restore.Device);
                Assert.False(Directory.Exists(folder));
                rows = recorder.NextList();
                Assert.DoesNotContain(folder, Enumerable.Range(0, (int)rows.Count).Select(i => Value(rows, i, "ID")));
            }
            finally
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
                if (!existed)
                    Directory.Delete(made, true);
            }
        }

        [Fact]
        public void ABlackBerryBackupFolderAddedIsSearchedFromThenOn()
        {
            if (BaseConfig.Instance == null)
                new BaseConfig(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "config.ini"));
            string before = BaseConfig.Instance.Backup.BlackBerryBackupPath;
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                var recorder = new RecordingDelegate();
                var restore = new RestoreControl { RestoreDelegate = recorder, FileType = BackupFileType.BlackBerry };

                restore.btnAddFilePath_Click(folder);

                recorder.NextList();
                Assert.Equal(folder, BaseConfig.Instance.Backup.BlackBerryBackupPath);
            }
            finally
            {
                BaseConfig.Instance.Backup.BlackBerryBackupPath = before;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ICloudRefusesTheSignInSoNoBackupIsListed()
        {
            var recorder = new RecordingDelegate();
            var restore = new RestoreControl { RestoreDelegate = recorder, FileType = BackupFileType.iCloud };

            restore.ICloudLogin("ann@example.com", "secret");
            LogoinAuthResult login;
            Assert.True(recorder.Logins.TryTake(out login, 20000));
            Assert.Equal(LogoinAuthResult.LogoinAuth_Error, login);

            restore.ParseiCloudBackupInfo();
            ParseBackupInfoResult parse;
            Assert.True(recorder.Parses.TryTake(out parse, 20000));
            Assert.Equal(ParseBackupInfoResult.ParseBackupInfo_Fail, parse);
        }
    }
}
