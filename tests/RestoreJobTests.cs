using System;
using System.IO;
using System.Linq;
using Syromex.iTunes;
using Xunit;
using ZALRELIN.Configuration;
using ZALRELIN.Device;

namespace MobileTrans.Tests
{
    /// <summary>
    /// Restore jobs from the program's start with typed commands. Restoring to a phone stops before its
    /// transfer here: the test phones take nothing that the restore sources that run offer (README).
    /// </summary>
    [Collection("Console")]
    public class RestoreJobTests : IDisposable
    {
        /// <summary>
        /// An iTunes backup of Ann's iPhone (its information, an empty manifest, the message and contact
        /// databases) where the program lists them: the home folder the process started with.
        /// </summary>
        internal class HomeBackup : IDisposable
        {
            private static readonly string Backups = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Library/Application Support/MobileSync/Backup");
            private readonly string made;
            public readonly string Folder = Path.Combine(Backups, Guid.NewGuid().ToString("N") + "01234567");

            public HomeBackup()
            {
                made = Backups;
                while (!Directory.Exists(Path.GetDirectoryName(made)))
                {
                    made = Path.GetDirectoryName(made);
                }
                made = Directory.Exists(Backups) ? Folder : made;
                Directory.CreateDirectory(Folder);
                File.WriteAllText(Path.Combine(Folder, "Info.plist"), Plist("<key>DisplayName</key><string>Ann's iPhone</string><key>IMEI</key><string>013977000123456</string><key>iTunesVersion</key><string>12.1</string>"));
                File.WriteAllText(Path.Combine(Folder, "Status.plist"), Plist("<key>Date</key><date>2015-03-01T12:00:00Z</date>"));
                File.WriteAllText(Path.Combine(Folder, "Manifest.plist"), Plist("<key>IsEncrypted</key><false/><key>Lockdown</key><dict><key>ProductType</key><string>iPhone8,1</string><key>ProductVersion</key><string>7.1.2</string></dict>"));
                File.WriteAllBytes(Path.Combine(Folder, "Manifest.mbdb"), new byte[] { 0x6d, 0x62, 0x64, 0x62, 0x05, 0x00 });
                File.WriteAllBytes(Path.Combine(Folder, "3d0d7e5fb2ce288813306e4d4636395e047a3d28"), new byte[0]);
                File.WriteAllBytes(Path.Combine(Folder, "31bb7ba8914766d4ba40d6dfb6113c8b614be442"), new byte[0]);
            }

            private static string Plist(string body)
            {
                return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<plist version=\"1.0\"><dict>" + body + "</dict></plist>";
            }

            /// <summary>The backup's row, as the window hands it back.</summary>
            public string Row
            {
                get { return "\"ID=" + Folder + "\""; }
            }

            /// <summary>The program on its restore page with the iTunes backups listed, then the commands.</summary>
            public string Restore(IMobileDevice[] phones, params string[] commands)
            {
                var start = new[] { "changeWorkMode: kTransMode_Restore", "changeRestoreMode: kRestoreMode_FromiTunesBackup", "wait " + Folder };
                return MainControllerTests.Run(phones, start.Concat(commands).ToArray());
            }

            public void Dispose()
            {
                if (Directory.Exists(made))
                {
                    Directory.Delete(made, true);
                }
            }
        }

        private readonly HomeBackup backup = new HomeBackup();

        public void Dispose()
        {
            backup.Dispose();
        }

        [Fact]
        public void TheChosenKindsBackupsAreListed()
        {
            string printed = backup.Restore(new IMobileDevice[0]);

            Assert.Contains("{\"ID\" = \"" + backup.Folder + "\"; \"DisplayName\" = \"Ann's iPhone\"; \"Date\" = \"2015-03-01 12:00:00\"}", printed);
        }

        [Fact]
        public void AnOpenedBackupsContentsAreCounted()
        {
            string printed = backup.Restore(new IMobileDevice[0], "changeSelectRestore: " + backup.Row, "wait content:didChangeState: 64 3", "wait content:didChangeState: 16 3");

            // An iTunes backup offers its photos (16) and videos (64), none here; the rest it does not hold (4).
            string opened = printed.Substring(printed.IndexOf("-> TransfaceHandler: changeSelectRestore:", StringComparison.Ordinal));
            Assert.Contains("content:didChangeState: 16 3", opened);
            Assert.Contains("content:didChangeState: 64 3", opened);
            Assert.Contains("content:didChangeState: 1 4", opened);
            Assert.Contains("content:didChangeState: 4 4", opened);
        }

        [Fact]
        public void ADeletedBackupLeavesTheListAndTheDisk()
        {
            string printed = backup.Restore(new IMobileDevice[0], "deleteBackupFile: " + backup.Row, "wait setRestoreData: ()");

            Assert.False(Directory.Exists(backup.Folder));
            string deleted = printed.Substring(printed.IndexOf("-> TransfaceHandler: deleteBackupFile:", StringComparison.Ordinal));
            Assert.Contains("setRestoreData: ()", deleted);
        }

        [Fact]
        public void AnAddedBlackBerryFolderIsKeptAndSearched()
        {
            if (BaseConfig.Instance == null)
            {
                new BaseConfig(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "config.ini"));
            }
            string before = BaseConfig.Instance.Backup.BlackBerryBackupPath;
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                string printed = MainControllerTests.Run(new IMobileDevice[0], "changeWorkMode: kTransMode_Restore",
                    "changeRestoreMode: kRestoreMode_FromBlackBerry", "addBlackBerryBackupSearchPath: " + folder, "wait setRestoreData:");

                Assert.Equal(folder, BaseConfig.Instance.Backup.BlackBerryBackupPath);
                Assert.Contains("setRestoreData: ()", printed.Substring(printed.IndexOf("addBlackBerryBackupSearchPath:", StringComparison.Ordinal)));
            }
            finally
            {
                BaseConfig.Instance.Backup.BlackBerryBackupPath = before;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void TheChosenPlaylistsGiveTheSizeOfTheirSongs()
        {
            // The iTunes library as the program reads it from the Music folder: one song, in the library
            // (the built-in Music list) and in the playlist Road.
            string itl = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), @"iTunes\iTunes Music Library.itl");
            string song = Path.Combine(backup.Folder, "pajaro.mp3");
            File.WriteAllBytes(song, new byte[4096]);
            var library = iTunesLibrary.FromStream(new MemoryStream(ITunesLibraryTests.EmptyLibrary(Endian.Big)));
            Track track = library.Tracks.Add("Pajaro", song, 4096, 183000, 256, 44100, 2019, 1);
            EndianAwareBinaryWriter.WriteInt(((NodeContainer)library.Playlists.Add("Music").Data).Header, 20, (int)Syromex.iTunes.PlaylistKind.Music, Endian.Big);
            Playlist road = library.Playlists.Add("Road");
            ((NodeContainer)road.Data).Children.Add(new PlaylistItem(1, 7UL, track.Id, 0, "", Endian.Big).Data);
            bool existed = Directory.Exists(Path.GetDirectoryName(itl));
            Directory.CreateDirectory(Path.GetDirectoryName(itl));
            try
            {
                using (Stream file = File.Create(itl))
                {
                    library.Save(file);
                }

                string printed = MainControllerTests.Run(new IMobileDevice[0], "changeWorkMode: kTransMode_Restore",
                    "changeRestoreMode: kRestoreMode_FromiTunesMusic", "wait Road", "changeiTunesMusicSelects: ,", "changeiTunesMusicSelects: 1",
                    "wait setiTunesMusicSelectSize: \"4.1 KB\"", "wait content:didChangeItemCount: 32 1");

                Assert.Contains("{\"ID\" = \"1\"; \"DisplayName\" = \"Road\"; \"Count\" = \"1\"; \"Size\" = \"4096\"}", printed);
                int none = printed.IndexOf("changeiTunesMusicSelects: ()", StringComparison.Ordinal);
                int road1 = printed.IndexOf("changeiTunesMusicSelects: (\"1\")", StringComparison.Ordinal);
                Assert.Contains("setiTunesMusicSelectSize: \"0 B\"", printed.Substring(none, road1 - none));
                Assert.Contains("setiTunesMusicSelectSize: \"4.1 KB\"", printed.Substring(road1));
                // The library offers music (32): the chosen playlist's one song is counted.
                Assert.Contains("content:didChangeItemCount: 32 1", printed.Substring(road1));
            }
            finally
            {
                File.Delete(itl);
                if (!existed)
                {
                    Directory.Delete(Path.GetDirectoryName(itl));
                }
            }
        }

        [Fact]
        public void ICloudRefusesTheSignIn()
        {
            string printed = MainControllerTests.Run(new IMobileDevice[0], "changeWorkMode: kTransMode_Restore",
                "changeRestoreMode: kRestoreMode_FromiCloud", "iCloudLogin:password: ann@example.com secret", "wait iCloudLoginResult:");

            // LogoinAuth_Error.
            Assert.Contains("Transface: iCloudLoginResult: 1", printed);
        }
    }
}
