using System;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup;
using ZALRELIN.Device.Backup.Archive;

namespace MobileTrans.Tests
{
    /// <summary>
    /// The program's own backup archive (MobileSync), as MainController uses it: BackupFileManager makes
    /// the destination for a phone, the transfer writes into it through the device's file manager,
    /// and the archive is opened again as a device and deleted through its BackupFileInfo. Listing
    /// (BackupFileManager.GetFiles), the archive's lists (contacts, messages, DeviceInfo.list…) and
    /// the restore connect stop at hidden strings before any result; the README lists them.
    /// </summary>
    public class BackupArchiveTests : IDisposable
    {
        private readonly string directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public BackupArchiveTests()
        {
            if (BaseConfig.Instance == null)
            {
                new BaseConfig(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "config.ini"));
            }
            Directory.CreateDirectory(directory);
        }

        public void Dispose()
        {
            Directory.Delete(directory, true);
        }

        /// <summary>
        /// Answers the members a test names and leaves every other at its default.
        /// </summary>
        private class Fake : RealProxy
        {
            private readonly System.Func<string, object> answer;

            public Fake(Type type, System.Func<string, object> answer)
                : base(type)
            {
                this.answer = answer;
            }

            public override IMessage Invoke(IMessage message)
            {
                IMethodCallMessage call = (IMethodCallMessage)message;
                return new ReturnMessage(answer(call.MethodName), null, 0, call.LogicalCallContext, call);
            }
        }

        private static IMobileDevice Phone(string displayName)
        {
            object info = new Fake(typeof(IDeviceInfo), name => name == "get_DisplayName" ? displayName : null).GetTransparentProxy();
            return (IMobileDevice)new Fake(typeof(IMobileDevice), name => name == "get_DeviceInfo" ? info : null).GetTransparentProxy();
        }

        /// <summary>
        /// A backup of the phone as MainController starts one, with a file written into it.
        /// </summary>
        private string Backup(string displayName, string fileName, string text)
        {
            BaseConfig.Instance.Backup.LastestDiretory = directory;
            BaseConfig.Instance.Backup.IsEncryptBackupFile = true;
            IMobileDevice destination = BackupFileManager.CreateDevice(Phone(displayName));
            Assert.True(destination.Connection.IsOnline);
            Assert.Equal(DeviceConnectionMode.Backup, destination.Connection.Mode);

            Assert.True(destination.FileManager.CreateDirectory("Files"));
            using (Stream stream = destination.FileManager.Open("Files/" + fileName, FileStreamAccess.Write, FileOptions.None))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                stream.Write(bytes, 0, bytes.Length);
            }
            Assert.True(destination.Connection.DisConnect(null, null).WaitDone(10000));
            Assert.False(destination.Connection.IsOnline);
            return destination.Connection.DeviceInfo.Id;
        }

        [Fact]
        public void CreateDeviceMakesAnEncryptedArchiveNamedAfterThePhoneThatTheTransferWritesInto()
        {
            string path = Backup("Test Phone", "note.txt", "hello archive");

            Assert.Equal(directory, Path.GetDirectoryName(path));
            Assert.StartsWith("Test Phone+BackupGuid", Path.GetFileName(path));
            Assert.EndsWith(".GPSBMS", path);
            using (ZipFile zip = new ZipFile(path))
            {
                zip.Password = BaseConfig.Instance.System.DefaultEncryptKey;
                ZipEntry entry = zip.GetEntry("Files/note.txt");
                Assert.True(entry.IsCrypted);
                // The device archive is written at level 0: its entries are stored, not deflated.
                Assert.Equal(CompressionMethod.Stored, entry.CompressionMethod);
                using (StreamReader reader = new StreamReader(zip.GetInputStream(entry)))
                {
                    Assert.Equal("hello archive", reader.ReadToEnd());
                }
                Assert.NotNull(zip.GetEntry("Files/"));
            }
        }

        [Fact]
        public void ABackupOpensAgainAsADeviceThatReadsItsFilesAndItsFileInfoDeletesIt()
        {
            string path = Backup("Other Phone", "song.txt", "la la");

            BackupFileInfo info = new BackupFileInfo(path, BackupRestoreMode.Restore);
            Assert.Equal(Path.GetFileName(path), info.Name);
            IMobileDevice device = info.Device;
            Assert.Equal(DeviceConnectionMode.Restore, device.Connection.Mode);
            Assert.True(device.FileManager.Exists("Files/song.txt"));
            Assert.False(device.FileManager.Exists("Files/other.txt"));
            IDeviceFileInfo[] files = device.FileManager.GetFiles("Files");
            Assert.Equal(new[] { "song.txt" }, Array.ConvertAll(files, f => f.Name));
            using (StreamReader reader = new StreamReader(device.FileManager.Open("Files/song.txt", FileStreamAccess.Read, FileOptions.None)))
            {
                Assert.Equal("la la", reader.ReadToEnd());
            }

            info.Delete();
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void ABackupStartedAgainOnAnExistingArchiveDoesNotConnect()
        {
            string path = Backup("Same Phone", "a.txt", "first");
            long length = new FileInfo(path).Length;

            IMobileDevice again = BackupFileManager.CreateDevice(path, string.Empty, BackupRestoreMode.Backup);
            IAsyncTask connect = again.Connection.BeginConnect(DeviceConnectionToStatus.Attached, IntPtr.Zero, ConnectionOptions.None, null, null);
            Assert.Equal(TaskCompletedStatus.Failure, connect.WaitResult(10000).Status);
            Assert.False(again.Connection.IsOnline);
            Assert.Equal(length, new FileInfo(path).Length);
        }

        [Fact]
        public void AnArchiveSplitIntoVolumesReadsBackWholeAndDeleteRemovesEveryVolume()
        {
            string path = Path.Combine(directory, "split.GPSBMS");
            byte[] data = new byte[5000];
            new Random(7).NextBytes(data);
            using (ArchiveInfo archive = new ArchiveInfo(path, FileAccess.ReadWrite, "secret", 0, 1024))
            {
                using (Stream stream = archive.Create("big.bin"))
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            Assert.True(File.Exists(Path.Combine(directory, "split.G001")));
            Assert.Equal(1024, new FileInfo(path).Length);

            using (ArchiveInfo archive = new ArchiveInfo(path, FileAccess.Read, "secret"))
            {
                Assert.Equal(new[] { "big.bin" }, Array.ConvertAll(archive.GetFiles(SearchOption.TopDirectoryOnly), f => f.Name));
                using (Stream stream = archive.OpenRead("big.bin"))
                using (MemoryStream copy = new MemoryStream())
                {
                    stream.CopyTo(copy);
                    Assert.Equal(data, copy.ToArray());
                }
                archive.Delete();
            }
            Assert.Empty(Directory.GetFiles(directory));
        }

        [Fact]
        public void AnItemAddedToAnUnchangedPlaylistOfTheArchiveMarksThePlaylistModified()
        {
            MobileSync.PlaylistCollection playlists = new MobileSync.PlaylistCollection(null);
            IPlaylist playlist = playlists.Add("Mix");
            playlists.AcceptChanges();
            Assert.Equal(DataItemState.Unchanged, ((IDataItem)playlist).ItemState);

            playlist.Items.Add(5L);
            Assert.Equal(DataItemState.Modified, ((IDataItem)playlist).ItemState);
            playlist.Items.Add(6L);
            Assert.Equal(2, playlist.Items.Count);
        }
    }
}
