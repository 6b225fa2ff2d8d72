using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using AdbConnections;
using App.Embedded;
using MobileTrans.UI;
using Xunit;
using ZALRELIN.Configuration;
using ZALRELIN.Control.SE;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Connection;

namespace MobileTrans.Tests
{
    /// <summary>
    /// The erase (ZALRELIN.Device.SEAndroid's wipe under SEControl), reached here as MainController reaches it behind its registration
    /// check. The Android wipe's steps ask the phone's agent app, whose requests stop at ZALRELIN.Device.Android's hidden string
    /// table, so on the stand-in phone the wipe fails at its first step.
    /// </summary>
    [Collection("AdbStandIn")]
    public class WipeTests : IDisposable
    {
        private readonly string phone = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public WipeTests()
        {
            if (BaseConfig.Instance == null)
            {
                new BaseConfig(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "config.ini"));
            }
            BaseConfig.Instance.Drivers.WriteValue("ADBPath", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "adb.exe"));
            Directory.CreateDirectory(phone);
            File.WriteAllLines(Path.Combine(phone, "device.prop"), new[] { "ro.serialno=STANDIN-01" });
            Environment.SetEnvironmentVariable("ADB_STANDIN_PHONE", phone);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ADB_STANDIN_PHONE", null);
            Directory.Delete(phone, true);
        }

        /// <summary>
        /// Records what it is told, and answers the members a test names (the rest with their defaults).
        /// </summary>
        private class Fake : RealProxy
        {
            private readonly List<string> calls = new List<string>();
            private readonly System.Func<string, object> answer;

            public Fake(Type type, System.Func<string, object> answer = null)
                : base(type)
            {
                this.answer = answer ?? (name => null);
            }

            public override IMessage Invoke(IMessage message)
            {
                IMethodCallMessage call = (IMethodCallMessage)message;
                lock (calls)
                {
                    calls.Add(call.MethodName + (call.ArgCount > 0 ? " " + string.Join(" ", call.Args) : string.Empty));
                }
                return new ReturnMessage(answer(call.MethodName), null, 0, call.LogicalCallContext, call);
            }

            public string[] Said()
            {
                lock (calls)
                {
                    return calls.ToArray();
                }
            }
        }

        /// <summary>
        /// A phone of another kind, whose connection serves no wipe.
        /// </summary>
        private static IMobileDevice OtherPhone(out DeviceConnection connection)
        {
            DeviceConnection phoneConnection = new VirtualDeviceConnection(new DeviceBaseInfo("other", "OTHER-1", "", "", "", "Other", PlatformKind.iOS, "", "", false), DeviceConnectionMode.USB);
            connection = phoneConnection;
            return (IMobileDevice)new Fake(typeof(IMobileDevice), name => name == "get_Connection" ? phoneConnection : null).GetTransparentProxy();
        }

        private static SEControl Prepare(IMobileDevice device, Fake window)
        {
            var erase = new SEControl();
            erase.eraseTaskID = 7;
            erase.SEControl_setPara(device, (Transface)window.GetTransparentProxy(), WipeLevel.LEVEL_MIDDLE);
            erase.prepareWipeData();
            return erase;
        }

        [Fact]
        public void TheAndroidWipeReportsItsFirstStepAndFailsWhereTheAgentsRequestsStop()
        {
            var info = new USBDeviceBaseInfo("IOService:/AppleUSBHostController/Stand-in@14100000", "Stand-in", "Stand-in", "Stand-in", "One", PlatformKind.Android, string.Empty, string.Empty, false);
            var device = new AndroidDevice(new AdbUsbConnection(info));
            var window = new Fake(typeof(Transface));

            SEControl erase = Prepare(device, window);
            erase.SEControl_WipeData(null, EventArgs.Empty);
            Assert.True(SpinWait.SpinUntil(() => !erase.getDeviceisWipeState(), 30000));

            // The windows, the apps' step begun (and its progress), then failed.
            string[] said = window.Said();
            Assert.Equal(new[] { "openConfirmWipeWindow", "openWipeWindowforSE", "transferTaskForSE 0 kWipeStatus_Wiping 0 7" }, said.Take(3));
            Assert.All(said.Skip(3).Take(said.Length - 4), call => Assert.StartsWith("transferTaskForSE 0 kWipeStatus_Wiping ", call));
            Assert.Equal("transferTaskForSE 0 kWipeStatus_Failed 0 7", said.Last());
            // The phone's connection serves the wipe until the erase is disposed.
            Assert.NotNull(device.Connection.GetService(typeof(IWipeManager)));
            erase.Dispose();
            Assert.Null(device.Connection.GetService(typeof(IWipeManager)));
        }

        [Fact]
        public void APhoneWithoutAWipeIsNotErased()
        {
            DeviceConnection connection;
            var window = new Fake(typeof(Transface));
            SEControl erase = Prepare(OtherPhone(out connection), window);
            erase.SEControl_WipeData(null, EventArgs.Empty);

            Assert.False(erase.getDeviceisWipeState());
            Assert.Equal(new[] { "openConfirmWipeWindow", "openWipeWindowforSE", "transferTaskForSE 0 kWipeStatus_Failed 0 7" }, window.Said());
        }

        [Fact]
        public void TheErasesPhoneLeavingEndsTheErase()
        {
            DeviceConnection connection;
            var window = new Fake(typeof(Transface));
            IMobileDevice device = OtherPhone(out connection);
            Assert.True(connection.BeginConnect(DeviceConnectionToStatus.Ready, IntPtr.Zero, ConnectionOptions.None, null, null).WaitDone(10000));
            SEControl erase = Prepare(device, window);

            // Another phone left: the erase's phone is still there.
            erase.deviceDisConnectWhenWipe();
            Assert.True(connection.DisConnect(null, null).WaitDone(10000));
            erase.deviceDisConnectWhenWipe();
            erase.deviceDisConnectWhenWipe();

            Assert.Equal(new[] { "openConfirmWipeWindow", "deviceDisConnectForSE" }, window.Said());
        }
    }
}
