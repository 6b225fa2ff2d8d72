using System;
using System.Collections.Generic;
using System.IO;
using AdbConnections;
using App.Embedded;
using Xunit;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection;

namespace MobileTrans.Tests
{
    /// <summary>
    /// AdbConnections' adb connections against the adb stand-in (stubs/AdbStandIn). This machine's USB device layer is a
    /// stand-in that sees no device node, so a USB phone's node has no serial and no interfaces: the connection
    /// finds the phone in adb's list by the rules for that case. A connect that waits for the phone to be ready
    /// (not only attached) stops at AdbConnections' hidden string table once adb says the phone is there.
    /// </summary>
    [Collection("AdbStandIn")]
    public class AdbConnectionTests : IDisposable
    {
        private readonly string phone = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public AdbConnectionTests()
        {
            if (BaseConfig.Instance == null)
            {
                new BaseConfig(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "config.ini"));
            }
            BaseConfig.Instance.Drivers.WriteValue("ADBPath", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "adb.exe"));
            Directory.CreateDirectory(phone);
            Environment.SetEnvironmentVariable("ADB_STANDIN_PHONE", phone);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ADB_STANDIN_PHONE", null);
            Directory.Delete(phone, true);
        }

        private void StandInPhone(string serial, string state)
        {
            File.WriteAllLines(Path.Combine(phone, "device.prop"), new[] { "ro.serialno=" + serial, "ro.product.model=Stand-in One" });
            File.WriteAllText(Path.Combine(phone, "state"), state);
        }

        /// <summary>
        /// The phone as DeviceManager makes it from a USB arrival: its node's path, and the serial the USB
        /// device reported.
        /// </summary>
        private static AdbUsbConnection UsbPhone(string usbSerial)
        {
            var info = new USBDeviceBaseInfo("IOService:/AppleUSBHostController/Stand-in@14100000", "Stand-in", "Stand-in", "Stand-in", "One", PlatformKind.Android, string.Empty, string.Empty, false);
            if (usbSerial != null)
            {
                info.PSN = usbSerial;
            }
            return new AdbUsbConnection(info);
        }

        private static bool Attach(AdbUsbConnection connection, List<string> events)
        {
            connection.Connected += (sender, e) => events.Add("connected");
            IAsyncTask task = connection.BeginConnect(DeviceConnectionToStatus.Attached, IntPtr.Zero, ConnectionOptions.None, null, null);
            return task.WaitDone(60000);
        }

        [Fact]
        public void ConnectFindsTheUsbPhoneInAdbsListAndAttachesIt()
        {
            StandInPhone("STANDIN-01", "device");
            AdbUsbConnection connection = UsbPhone("STANDIN-01");
            var events = new List<string>();

            // No USB interface is seen here, so the prepare check finds nothing ready; the connect goes on.
            Assert.Equal(DeviceConnectPrepareStatus.NotReady, connection.ConnectPrepareCheck());
            Assert.True(Attach(connection, events));

            // The node (re-read while preparing) has no serial: adb's phone is matched by asking it for its
            // serial number, which is the one the USB device first reported.
            Assert.Equal("STANDIN-01", connection.DeviceInfo.PSN);
            Assert.Equal(DeviceConnectionStatus.Connected, connection.Status);
            Assert.Equal(new[] { "connected" }, events);
        }

        [Fact]
        public void APhoneWithoutAUsbSerialIsMatchedOnlyByAdbsRules()
        {
            // Without a serial, adb's generic serial is taken as this phone.
            StandInPhone("0123456789ABCDEF", "device");
            AdbUsbConnection generic = UsbPhone(null);
            Assert.True(Attach(generic, new List<string>()));
            Assert.Equal("0123456789ABCDEF", generic.DeviceInfo.PSN);

            // A lone phone that adb lists but cannot use yet is taken as this one, and attaching needs only
            // adb to see it.
            StandInPhone("STANDIN-02", "unauthorized");
            AdbUsbConnection unauthorized = UsbPhone(null);
            Assert.True(Attach(unauthorized, new List<string>()));
            Assert.Equal("STANDIN-02", unauthorized.DeviceInfo.PSN);

            // A lone online phone with another serial may be another phone: it is not taken.
            StandInPhone("STANDIN-03", "device");
            AdbUsbConnection other = UsbPhone(null);
            Assert.True(Attach(other, new List<string>()));
            Assert.Equal(string.Empty, other.DeviceInfo.PSN);
        }

        [Fact]
        public void APhoneAdbReachesOverTheNetworkIsListedWithItsConnection()
        {
            StandInPhone("192.168.7.20:5555", "device");
            var found = new List<IWirelessConnectionInfo>();
            AdbWirelessConnections.AddWirelessDevices(null, found);

            IWirelessConnectionInfo wireless = Assert.Single(found);
            Assert.Equal("192.168.7.20:5555", wireless.Id);
            IDeviceConnection connection = wireless.CreateConnection();
            Assert.IsType<AdbDeviceConnection>(connection);
            Assert.Equal("192.168.7.20", connection.DeviceInfo.Address);
            Assert.True(wireless.IsEqual(connection));

            // A USB serial is not a network phone.
            StandInPhone("STANDIN-01", "device");
            found.Clear();
            AdbWirelessConnections.AddWirelessDevices(null, found);
            Assert.Empty(found);
        }
    }
}
