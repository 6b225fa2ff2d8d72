using System;
using System.IO;
using System.Linq;
using App.Embedded;
using Xunit;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using Phone = MobileTrans.Tests.MainControllerTests.Phone;

namespace MobileTrans.Tests
{
    /// <summary>
    /// Transfer jobs from the program's start with typed commands: phones holding a classic BlackBerry
    /// backup's call log (2 calls) and messages (1), handed to DeviceManager as USB arrival would. A copy
    /// from phone to phone stops at MobileSync's hidden strings before its trial sheet (README), so the copies
    /// here are backups into the program's archive.
    /// </summary>
    [Collection("Console")]
    public class TransferJobTests : IDisposable
    {
        private readonly string directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public TransferJobTests()
        {
            if (BaseConfig.Instance == null)
            {
                new BaseConfig(Path.Combine(directory, "config.ini"));
            }
            Directory.CreateDirectory(directory);
            BaseConfig.Instance.Backup.LastestDiretory = directory;
        }

        public void Dispose()
        {
            Directory.Delete(directory, true);
        }

        private Phone Holding(string id)
        {
            return new Phone(id, PlatformKind.Android) { Contents = TransferTests.BlackBerrySource(directory) };
        }

        /// <summary>A backup of a phone, then the commands; a copy is waited for until the archive is let go after it.</summary>
        private string Backup(params string[] commands)
        {
            var start = new[] { "changeWorkMode: kTransMode_Backup", "wait content:didChangeItemCount: 4 2", "wait content:didChangeItemCount: 2 1" };
            return MainControllerTests.Run(new IMobileDevice[] { Holding("s") }, start.Concat(commands).ToArray());
        }

        [Fact]
        public void TheSourcesContentsAreCountedAndTheCopyIsOfferedWhileOneIsChosen()
        {
            string printed = MainControllerTests.Run(new IMobileDevice[] { Holding("d"), Holding("s") }, "changeWorkMode: kTransMode_Phone",
                "wait content:didChangeItemCount: 4 2", "wait content:didChangeItemCount: 2 1", "wait setTransferEnabled: True",
                "setTransContent:enabled: kTransferContent_Calllog no", "setTransContent:enabled: kTransferContent_SMS no",
                "setTransContent:enabled: kTransferContent_SMS yes");

            // Messages (2) and calls (4) are counted and offered; contacts (1), which neither phone holds, are not.
            Assert.Contains("content:didChangeItemCount: 4 2", printed);
            Assert.Contains("content:didChangeItemCount: 2 1", printed);
            Assert.Contains("content:didChangeEnable: 4 True", printed);
            Assert.Contains("content:didChangeEnable: 1 False", printed);
            // The copy is on while a counted content is chosen.
            Assert.Equal("Transface: setTransferEnabled: False", Next(printed, "setTransContent:enabled: 2 False"));
            Assert.Equal("Transface: setTransferEnabled: True", Next(printed, "setTransContent:enabled: 2 True"));
        }

        /// <summary>What the program printed next after the command typed.</summary>
        private static string Next(string printed, string command)
        {
            return printed.Substring(printed.IndexOf("-> TransfaceHandler: " + command, StringComparison.Ordinal)).Split('\n')[1].Trim();
        }

        [Fact]
        public void ABackupRunsIntoAnArchiveInTheBackupFolderWithoutTheTrialSheet()
        {
            string printed = Backup("setTransContent:enabled: kTransferContent_SMS no", "getBackupDirPath", "copyClicked", "wait group:didChangeState: 1 1",
                "wait mobile:didChangeState: 1 2");

            Assert.Contains("Transface <- \"" + directory + "\"", printed);
            Assert.Contains("\"BackupContent\" \"call logs\"", printed);
            // The archive destination counts as a trial copy: it asks no trial sheet.
            Assert.DoesNotContain("trialLimitWindow", printed);
            Assert.Contains("transferWillStart: 2", printed);
            Assert.Contains("addTransferGroup:forContent:itemCount: 1 4 2", printed);
            Assert.Contains("group:didChangeState: 1 1", printed);
        }

        [Fact]
        public void StoppingARunningCopyAsksAndCancelsIt()
        {
            string printed = Backup("copyClicked", "stopTransfer", "answer 1", "wait mobile:didChangeState: 1 2");

            string stop = printed.Substring(printed.IndexOf("-> TransfaceHandler: stopTransfer", StringComparison.Ordinal));
            // Canceling (5) while the confirmation (alert 1) is up, then cancelled (6); both groups fail.
            Assert.Equal("Transface: transferStateDidChanged: 5", Next(printed, "stopTransfer"));
            Assert.Contains("Transface: commonAlert: 1", stop);
            Assert.Contains("transferStateDidChanged: 6", stop);
            Assert.Contains("group:didChangeState: 1 6", stop);
        }
    }
}
