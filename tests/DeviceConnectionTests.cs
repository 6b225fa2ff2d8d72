using System;
using System.Collections.Generic;
using System.Threading;
using App.Embedded;
using Xunit;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection;

namespace MobileTrans.Tests
{
#pragma warning disable 618 // DeviceConnectionHelper.Connect and DisConnect are marked obsolete.
    public class DeviceConnectionTests
    {
        /// <summary>
        /// A backup-like connection, as the backup parts build theirs: it says what it is asked
        /// and, when told to, waits for its device until the connect is cancelled.
        /// </summary>
        private class ArchiveConnection : VirtualDeviceConnection
        {
            public readonly List<string> Calls = new List<string>();
            public readonly ManualResetEvent Waiting = new ManualResetEvent(false);
            public bool WaitUntilCancelled;
            public WaitReadyState ExpectState;

            public ArchiveConnection()
                : base(new DeviceBaseInfo("archive", "archive", "", "", "", "Backup", PlatformKind.Backup, "", "", false), DeviceConnectionMode.Backup)
            {
            }

            public override DeviceConnectPrepareStatus ConnectPrepareCheck()
            {
                Calls.Add("prepare");
                return DeviceConnectPrepareStatus.Ready;
            }

            protected override bool DoWaitReady(IAsyncTaskExecution task, WaitReadyState expectState, ConnectionOptions options)
            {
                Calls.Add("wait " + Status);
                ExpectState = expectState;
                Waiting.Set();
                while (WaitUntilCancelled && !task.IsCancelled)
                {
                    task.Sleep(20);
                }
                return !task.IsCancelled;
            }
        }

        [Fact]
        public void ConnectGoesThroughPrepareAndWaitReadyToTheFinalConnection()
        {
            var connection = new ArchiveConnection();
            connection.FinalConnection += (sender, e) =>
            {
                connection.Calls.Add("final " + e.Status);
                e.Status = DeviceConnectionStatus.Ready;
            };
            connection.Connected += (sender, e) => connection.Calls.Add("connected");
            var disconnected = false;
            connection.DisConnected += (sender, e) => disconnected = true;

            Assert.True(DeviceConnectionHelper.Connect(connection));

            Assert.Equal(new[] { "prepare", "wait Connecting", "final Connecting", "connected" }, connection.Calls);
            Assert.Equal(WaitReadyState.Pair, connection.ExpectState);
            Assert.Equal(DeviceConnectionStatus.Connected, connection.Status);
            Assert.True(connection.IsOnline);

            Assert.True(DeviceConnectionHelper.DisConnect(connection));
            Assert.False(connection.IsOnline);
            Assert.True(disconnected);
        }

        [Fact]
        public void CancelStopsTheConnectInWaitReady()
        {
            var connection = new ArchiveConnection { WaitUntilCancelled = true };
            var ended = new ManualResetEvent(false);
            connection.EndConnected += (sender, e) => ended.Set();
            var finalRaised = false;
            connection.FinalConnection += (sender, e) => finalRaised = true;
            SyncCompletedEventArgs result = null;

            IAsyncTask task = DeviceConnectionHelper.BeginConnect(connection, (sender, e) => result = e, null);
            Assert.True(connection.Waiting.WaitOne(5000));
            Assert.Null(connection.BeginConnect(DeviceConnectionToStatus.Ready, IntPtr.Zero, ConnectionOptions.None, null, null));

            connection.CancelConnect();

            Assert.False(task.WaitDone(5000));
            Assert.True(ended.WaitOne(5000));
            Assert.False(finalRaised);
            Assert.Equal(DeviceConnectionStatus.Disconnected, connection.Status);
            Assert.Equal(DeviceConnectionTipStatus.Cancelled, connection.TipStatus);
            SpinWait.SpinUntil(() => result != null, 5000);
            Assert.Equal(SyncResult.Cancelled, result.Result);
        }
    }
#pragma warning restore 618
}
