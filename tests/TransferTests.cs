using System;
using System.IO;
using System.Linq;
using System.Threading;
using MonoMac.AppKit;
using MonoMac.Foundation;
using App.Embedded;
using MobileTrans.UI;
using Xunit;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Control;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup.Archive;
using BB = MobileTrans.Tests.BlackBerryBackupTests;

namespace MobileTrans.Tests
{
    /// <summary>
    /// Copying phone to phone and backing a phone up (ZALRELIN.Control's TransferItemController and TransferController),
    /// as MainController calls them, on the native window's stand-in: a classic BlackBerry backup (ZALRELIN.Device.BlackBerry.Archive) as
    /// the source, whose call log and messages are read, and the program's backup archive (MobileSync) as the
    /// destination. The copy itself stops at hidden strings (the BlackBerry backup's connect, the archive's
    /// list writer), so these tests hold the controllers' own rules.
    /// </summary>
    [Collection("Console")]
    public class TransferTests : IDisposable
    {
        private readonly string directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public TransferTests()
        {
            if (BaseConfig.Instance == null)
            {
                new BaseConfig(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "config.ini"));
            }
            Directory.CreateDirectory(directory);
            BaseConfig.Instance.Backup.LastestDiretory = directory;
        }

        public void Dispose()
        {
            Directory.Delete(directory, true);
        }

        /// <summary>Standard input that never ends, so the window layer's reader never quits the application.</summary>
        private class Silent : TextReader
        {
            public override string ReadLine()
            {
                Thread.Sleep(Timeout.Infinite);
                return null;
            }
        }

        /// <summary>What the program prints, line by line.</summary>
        private class Output : StringWriter
        {
            public override void WriteLine(string value)
            {
                lock (this)
                {
                    base.WriteLine(value);
                }
            }

            public string[] Lines
            {
                get { lock (this) return ToString().Split('\n').Select(line => line.Trim()).ToArray(); }
            }
        }

        private class Launcher : NSApplicationDelegate
        {
            private readonly Action action;

            public Launcher(Action action)
            {
                this.action = action;
            }

            public override void FinishedLaunching(NSObject notification)
            {
                try
                {
                    action();
                }
                finally
                {
                    NSApplication.SharedApplication.Terminate(null);
                }
            }
        }

        /// <summary>The native window layer, as the program's AppDelegate makes it.</summary>
        private static Transface Window()
        {
            TextReader input = Console.In;
            Console.SetIn(new Silent());
            try
            {
                return (Transface)typeof(Transface).Assembly.GetType("MobileTrans.UI.TransfaceBinding").GetMethod("Create").Invoke(null, null);
            }
            finally
            {
                Console.SetIn(input);
            }
        }

        /// <summary>Runs the action on the application's main loop, as a native callback runs.</summary>
        private static void OnMainLoop(Output output, Action action)
        {
            TextWriter printed = Console.Out;
            NSApplicationDelegate saved = NSApplication.SharedApplication.Delegate;
            Console.SetOut(output);
            try
            {
                NSApplication.SharedApplication.Delegate = new Launcher(action);
                NSApplication.Main(new string[0]);
            }
            finally
            {
                NSApplication.SharedApplication.Delegate = saved;
                Console.SetOut(printed);
            }
        }

        /// <summary>A classic BlackBerry backup with two calls and one message, read as the statistics read them.</summary>
        internal static IMobileDevice BlackBerrySource(string directory)
        {
            var ipd = new BB.Ipd("Phone Call Logs", "SMS Messages");
            ipd.Record("Phone Call Logs", BB.Field(0x03, BitConverter.GetBytes(95)), BB.Field(0x0c, BB.Text("+15550001111")));
            ipd.Record("Phone Call Logs", BB.Field(0x03, BitConverter.GetBytes(12)), BB.Field(0x0c, BB.Text("+15550003333")));
            ipd.Record("SMS Messages", BB.Sms(true, new DateTime(2012, 4, 1, 12, 0, 0, DateTimeKind.Utc), false, "Meet at noon", 7, "+15550002222"));
            IMobileDevice source = BB.WriteBackup(Path.Combine(directory, Path.GetRandomFileName()), ipd).Device;
            source.CallManager.CallLog.Load(null, null).WaitDone();
            source.SmsManager.Threads.Load(null, null).WaitDone();
            return source;
        }

        /// <summary>A transfer as MainController's copy button starts it; answers StartTransfer's result.</summary>
        private int Transfer(Output output, TransferParam param, int contactLimit, TransMode mode, IMobileDevice source = null)
        {
            source = source ?? BlackBerrySource(directory);
            IMobileDevice dest = BackupFileManager.CreateDevice("Test Phone");
            Transface ui = Window();
            TransferController controller = new TransferController(dest, source, param, contactLimit, ui);
            controller.currentMode = mode;
            int result = -1;
            try
            {
                OnMainLoop(output, () => result = controller.StartTransfer());
            }
            finally
            {
                dest.Connection.DisConnect(null, null).WaitDone(10000);
            }
            Assert.Equal(TransferWorkState.Completed, controller.CurrentState);
            return result;
        }

        [Fact]
        public void AGroupWhoseListSaveFailsEndsFailed()
        {
            var output = new Output();
            var phone = new MainControllerTests.Phone("s", PlatformKind.Android) { Contents = BlackBerrySource(directory) };
            Assert.True(phone.Connection.BeginConnect(DeviceConnectionToStatus.Ready, IntPtr.Zero, ConnectionOptions.None, null, null).WaitDone(10000));

            int result = Transfer(output, new TransferParam { CallLogNeedTransfer = true }, int.MaxValue, TransMode.kTransMode_Backup, source: phone);

            // The archive saves its call log as a list, which stops at App.BinaryPlist's hidden strings (Calllogs.list): the
            // group ends failed (6), not finished (2), and so does the backup.
            string[] states = output.Lines.Where(l => l.StartsWith("Transface: group:didChangeState:")).ToArray();
            Assert.Equal("Transface: group:didChangeState: 1 6", states.Last());
            Assert.DoesNotContain("Transface: group:didChangeState: 1 2", states);
            Assert.Equal(0, result);
        }

        [Fact]
        public void TheTrialsContactCapLeavesTheContactsOutWhenItOffersNone()
        {
            var param = new TransferParam { ContactNeedTransfer = true, CallLogNeedTransfer = true, CalendarNeedTransfer = true };

            var none = new Output();
            Transfer(none, param, 0, TransMode.kTransMode_Phone);
            var some = new Output();
            Transfer(some, param, 5, TransMode.kTransMode_Phone);

            // Contacts are content 1, the call log 4; the BlackBerry backup has no calendar, so the chosen
            // calendar makes no group.
            Assert.Equal(new[] { "1 4 2" }, none.Lines.Where(l => l.StartsWith("Transface: addTransferGroup:")).Select(l => l.Substring(l.Length - 5)));
            Assert.Equal(new[] { "1 1 0", "2 4 2" }, some.Lines.Where(l => l.StartsWith("Transface: addTransferGroup:")).Select(l => l.Substring(l.Length - 5)));
            // The BlackBerry backup's connect stops at a hidden string, so the source is offline: the
            // transfer reports the disconnection and its groups fail.
            Assert.Contains("Transface: transferStateDidChanged: 1", none.Lines);
            Assert.Equal(new[] { "1 6" }, none.Lines.Where(l => l.StartsWith("Transface: group:didChangeState:")).Select(l => l.Substring(l.Length - 3)));
        }

        [Fact]
        public void ContentsTheSourceDoesNotHandleAreShownUnsupportedAndNothingCanBeCopied()
        {
            IMobileDevice source = BlackBerrySource(directory);
            IMobileDevice dest = BackupFileManager.CreateDevice("Test Phone");
            var output = new Output();
            var items = new TransferItemController();
            items.transUI = Window();
            bool loaded = false;
            items.DeviceStateLoaded += (sender, e) => loaded = true;
            try
            {
                OnMainLoop(output, () =>
                {
                    items.Device = source;
                    items.OppositeDevice = dest;
                    items.LoadStatisticsInfo(dest, false);
                    items.SetTransferContentChecked(TransferContent.kTransferContent_Calllog, true);
                });
            }
            finally
            {
                dest.Connection.DisConnect(null, null).WaitDone(10000);
            }

            // The classic backup reports none of the contents among its capacities: each is shown as not
            // supported (state 4), disabled and unchecked; the statistics count as loaded, and the copy stays off.
            string[] states = output.Lines.Where(l => l.StartsWith("Transface: content:didChangeState:")).ToArray();
            Assert.Equal(8, states.Length);
            Assert.All(states, l => Assert.EndsWith(" 4", l));
            Assert.True(items.StatLoaded);
            Assert.True(loaded);
            Assert.False(items.HaveCopy);
            Assert.False(items.CanCopyContacts);
            Assert.False(items.GetTransferParam().CallLogNeedTransfer);
        }

        [Fact]
        public void ABackupFolderThatCantBeWrittenIsRefused()
        {
            string file = Path.Combine(directory, "file");
            File.WriteAllText(file, "");

            Assert.True(TransferUtils.CheckDiretoryCanWrite(Path.Combine(directory, "Backups")));
            Assert.True(Directory.Exists(Path.Combine(directory, "Backups")));
            Assert.False(TransferUtils.CheckDiretoryCanWrite(Path.Combine(file, "Backups")));
        }
    }
}
