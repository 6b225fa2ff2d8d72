using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using App.Embedded;
using Xunit;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.Management;

namespace MobileTrans.Tests
{
    /// <summary>
    /// The device jobs of MainController as the start joins it: the program's Main, with typed commands
    /// for the native window, and phones handed to DeviceManager as their USB arrival would.
    /// </summary>
    [Collection("Console")]
    public class MainControllerTests
    {
        /// <summary>A phone's USB connection: it connects at once, or when HoldFirst waits in its first connect until cancelled.</summary>
        internal class PhoneConnection : VirtualDeviceConnection
        {
            public bool HoldFirst;
            public readonly List<DeviceShutdownKind> Shutdowns = new List<DeviceShutdownKind>();

            public PhoneConnection(string id, PlatformKind platform)
                : base(new DeviceBaseInfo(id, id, string.Empty, "Acme", string.Empty, id.ToUpperInvariant(), platform, string.Empty, string.Empty, false), DeviceConnectionMode.USB)
            {
            }

            protected override bool DoWaitReady(IAsyncTaskExecution task, WaitReadyState expectState, ConnectionOptions options)
            {
                if (HoldFirst)
                {
                    Console.WriteLine("{0} waits", DeviceInfo.Id);
                }
                while (HoldFirst && !task.IsCancelled)
                {
                    task.Sleep(10);
                }
                HoldFirst = false;
                return !task.IsCancelled;
            }

            protected override bool DoShutdown(IAsyncTaskExecution task, DeviceShutdownKind kind)
            {
                lock (Shutdowns)
                {
                    Shutdowns.Add(kind);
                }
                return OnShutdowning(kind);
            }
        }

        /// <summary>A phone; with Contents, it holds that device's call log and messages.</summary>
        internal class Phone : IMobileDevice
        {
            readonly PhoneConnection connection;
            readonly DeviceInfo info;
            public IMobileDevice Contents;

            public Phone(string id, PlatformKind platform)
            {
                connection = new PhoneConnection(id, platform);
                info = new DeviceInfo(connection.DeviceInfo);
            }

            public PhoneConnection PhoneConnection { get { return connection; } }
            public IDeviceConnection Connection { get { return connection; } }
            public DeviceInfo DeviceInfo { get { return info; } }
            IDeviceInfo IMobileDevice.DeviceInfo { get { return info; } }
            public DeviceCapacitabilities Capacitabilities { get { return Contents == null ? default(DeviceCapacitabilities) : DeviceCapacitabilities.CallLog | DeviceCapacitabilities.Sms; } }
            public IDaemonManager DaemonManager { get { return null; } }
            public Bitmap GetScreenshot() { return null; }
            public IDeviceSettings Settings { get { return null; } }
            public IDataStatistics Statistics { get { return null; } }
            public bool IsStorageExists { get { return true; } }
            public IStorageSpaceInfos StorageInfos { get { return null; } }
            public IFileManager FileManager { get { return null; } }
            public IContactManager ContactManager { get { return null; } }
            public ISmsManager SmsManager { get { return Contents == null ? null : Contents.SmsManager; } }
            public IPhotoManager PhotoManager { get { return null; } }
            public IMusicManager MusicManager { get { return null; } }
            public IVideoManager VideoManager { get { return null; } }
            public IAppManager AppManager { get { return null; } }
            public IMediaLibManager MediaManager { get { return null; } }
            public ICallManager CallManager { get { return Contents == null ? null : Contents.CallManager; } }
            public ICalendarManager CalendarManager { get { return null; } }
            public void Dispose() { }
        }

        /// <summary>The typed commands; "wait X" holds the next command back until the program has printed X.</summary>
        class Script : TextReader
        {
            readonly Queue<string> lines;
            readonly System.Func<string> printed;

            public Script(System.Func<string> printed, string[] lines)
            {
                this.printed = printed;
                this.lines = new Queue<string>(lines);
            }

            public override string ReadLine()
            {
                while (lines.Count > 0)
                {
                    string line = lines.Dequeue();
                    if (!line.StartsWith("wait ", StringComparison.Ordinal))
                    {
                        return line;
                    }
                    SpinWait.SpinUntil(() => printed().Contains(line.Substring(5)), 10000);
                }
                return null;
            }
        }

        /// <summary>DeviceManager's arrival or removal of a USB device (internal), as DeviceSupport's USB arrival calls it.</summary>
        static void Usb(string method, params object[] args)
        {
            typeof(DeviceManager).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        /// <summary>Runs the program with the phones connected and the commands typed; what it printed.</summary>
        internal static string Run(IMobileDevice[] phones, params string[] commands)
        {
            var output = new StringWriter();
            TextWriter synchronized = TextWriter.Synchronized(output);
            System.Func<string> printed = () => { lock (synchronized) { return output.ToString(); } };
            var input = Console.In;
            var console = Console.Out;
            for (int i = 0; i < phones.Length; i++)
            {
                Usb("Insert", "usb" + i, phones[i]);
            }
            Console.SetIn(new Script(printed, commands.Concat(new[] { "exitTranferPage" }).ToArray()));
            Console.SetOut(synchronized);
            try
            {
                typeof(AppDelegate).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                Console.SetIn(input);
                Console.SetOut(console);
                for (int i = 0; i < phones.Length; i++)
                {
                    Usb("Remove", "usb" + i);
                }
            }
            return printed();
        }

        [Fact]
        public void AModeIsCountedAndLeavingItEndsTheList()
        {
            string printed = Run(new Phone[0], "changeWorkMode: kTransMode_Backup", "getOtherDevice", "exitTranferPage", "getOtherDevice");

            // The start shows the connect window and hands the typed commands to the program.
            Assert.Contains("connectWindow: makeKeyAndOrderFront:", printed);
            Assert.Contains("\"HomeSelect\" \"Use_Backup\"", printed);
            // In a mode the other phones are listed (none here); after leaving it there is no list.
            int left = printed.IndexOf("-> TransfaceHandler: exitTranferPage", StringComparison.Ordinal);
            Assert.Contains("Transface <- ()", printed.Substring(0, left));
            Assert.Contains("Transface <- nil", printed.Substring(left));
        }

        [Fact]
        public void ConnectedPhonesFillTheDestinationThenTheSource()
        {
            var phones = new[] { new Phone("a", PlatformKind.Android), new Phone("b", PlatformKind.iOS) };

            string printed = Run(phones, "changeWorkMode: kTransMode_Phone",
                "wait mobile:didChangeState: 1 3", "wait mobile:didChangeState: 0 3");

            Assert.Contains("mobileDidChangeConnectCount: 2", printed);
            Assert.Contains("setFlipEnabled: True", printed);
            Assert.Contains("mobile:didChangeName: 1 \"Acme-A\"", printed);
            Assert.Contains("mobile:didChangeName: 0 \"Acme-B\"", printed);
            Assert.Equal(DeviceConnectionTipStatus.NormalUSBConnected, phones[0].Connection.TipStatus);
        }

        [Fact]
        public void ACancelledConnectFailsAndReconnectingConnects()
        {
            var phone = new Phone("a", PlatformKind.Android);
            phone.PhoneConnection.HoldFirst = true;

            string printed = Run(new[] { phone }, "changeWorkMode: kTransMode_Phone", "wait a waits",
                "cancelConnectDevice: kMobileIdentifier_Target", "wait mobile:didChangeState: 1 2",
                "reConnectDevice: kMobileIdentifier_Target", "wait mobile:didChangeState: 1 3");

            int cancel = printed.IndexOf("cancelConnectDevice:", StringComparison.Ordinal);
            int reconnect = printed.IndexOf("reConnectDevice:", StringComparison.Ordinal);
            Assert.Contains("mobile:didChangeState: 1 2", printed.Substring(cancel, reconnect - cancel));
            Assert.DoesNotContain("mobile:didChangeState: 1 3", printed.Substring(0, reconnect));
            Assert.Contains("mobile:didChangeName: 1 \"Acme-A\"", printed.Substring(reconnect));
        }

        [Fact]
        public void APhoneInNeitherSlotIsOfferedAndTakesTheSlotItIsPickedFor()
        {
            var phones = new[] { new Phone("a", PlatformKind.Android), new Phone("b", PlatformKind.Android), new Phone("c", PlatformKind.iOS) };

            string printed = Run(phones, "changeWorkMode: kTransMode_Phone", "wait mobile:didChangeState: 0 3",
                "getOtherDevice", "deviceSelectChanged:mobile: ID=c kMobileIdentifier_Source", "wait mobile:didChangeName: 0 \"Acme-C\"");

            Assert.Contains("Transface <- ({\"DisplayName\" = \"Acme-C\"; \"ID\" = \"c\"})", printed);
            Assert.Contains("mobile:didChangeName: 0 \"Acme-C\"", printed);
        }

        [Fact]
        public void FlippingShowsEachPhoneInTheOtherSlot()
        {
            var phones = new[] { new Phone("a", PlatformKind.Android), new Phone("b", PlatformKind.Android) };

            string printed = Run(phones, "changeWorkMode: kTransMode_Phone", "wait mobile:didChangeState: 0 3", "wait mobile:didChangeState: 1 3",
                "exchangeClicked", "wait mobile:didChangeName: 0 \"Acme-A\"", "wait mobile:didChangeName: 1 \"Acme-B\"");

            int flip = printed.IndexOf("ExchangeDevice...", StringComparison.Ordinal);
            Assert.True(flip > 0);
            Assert.Contains("mobile:didChangeName: 0 \"Acme-A\"", printed.Substring(flip));
            Assert.Contains("mobile:didChangeName: 1 \"Acme-B\"", printed.Substring(flip));
        }

        [Fact]
        public void RebootRestartsThePhonesConnectedOverUsb()
        {
            var phones = new[] { new Phone("a", PlatformKind.iOS), new Phone("b", PlatformKind.iOS) };

            Run(phones, "changeWorkMode: kTransMode_Phone", "wait mobile:didChangeState: 0 3", "wait mobile:didChangeState: 1 3",
                "rebootiOSdevice");

            Assert.Equal(DeviceShutdownKind.Reboot, Assert.Single(phones[0].PhoneConnection.Shutdowns));
            Assert.Equal(DeviceShutdownKind.Reboot, Assert.Single(phones[1].PhoneConnection.Shutdowns));
        }

        [Fact]
        public void PhonesAdbReachesOverTheNetworkFillEachSlotOnce()
        {
            if (BaseConfig.Instance == null)
            {
                new BaseConfig(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "config.ini"));
            }
            BaseConfig.Instance.Drivers.WriteValue("ADBPath", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "adb.exe"));
            string[] serials = { "192.168.7.20:5555", "192.168.7.21:5555" };
            string[] phones = serials.Select(serial =>
            {
                string phone = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                Directory.CreateDirectory(phone);
                File.WriteAllLines(Path.Combine(phone, "device.prop"), new[] { "ro.serialno=" + serial, "ro.product.model=Stand-in One" });
                return phone;
            }).ToArray();
            Environment.SetEnvironmentVariable("ADB_STANDIN_PHONE", string.Join(Path.PathSeparator.ToString(), phones));
            try
            {
                string printed = Run(new Phone[0], "changeWorkMode: kTransMode_Phone", "wait mobile:didChangeState: 1 2", "wait mobile:didChangeState: 0 2");

                // adb's phones are Android phones over adb's network connection.
                Assert.Equal(serials, DeviceManager.Devices.Select(device => device.Connection.DeviceInfo.Id).OrderBy(id => id));
                Assert.All(DeviceManager.Devices, device => Assert.IsType<AndroidDevice>(device));
                // Each reaches the program once, as an arrival: the destination slot (1), then the source (0), is
                // filled and connects (1) once, until its connect stops at AdbConnections' hidden strings (2).
                Assert.Contains("mobileDidChangeConnectCount: 2", printed);
                Assert.Single(printed.Split('\n'), line => line.Contains("mobile:didChangeState: 1 1"));
                Assert.Single(printed.Split('\n'), line => line.Contains("mobile:didChangeState: 0 1"));
                Assert.Contains("mobile:didChangeState: 1 2", printed);
                Assert.Contains("mobile:didChangeState: 0 2", printed);
            }
            finally
            {
                Environment.SetEnvironmentVariable("ADB_STANDIN_PHONE", null);
                foreach (string phone in phones)
                {
                    Directory.Delete(phone, true);
                }
            }
            // Once adb no longer lists them, the phones leave.
            Assert.Empty(DeviceManager.Devices);
        }
    }
}
