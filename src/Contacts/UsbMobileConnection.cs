/*
 * USB connection for the device, backed by a RapiSession agent that is created and initialized on
 * demand. Before connecting, ConnectPrepareCheck reports which driver and protocol prerequisites
 * are met. Driver initialization and the readiness wait both first make sure the agent is up. The
 * wait runs a task that completes when the agent finds the device file at once or when a matching
 * trace message arrives. Disconnecting clears the device name on the agent before the base
 * disconnect runs.
 */
using System;
using System.IO;
using System.Diagnostics;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection;


namespace Contacts
{
    class UsbMobileConnection : USBDeviceConnection
    {
        RapiSession DevPort;

        public UsbMobileConnection(USBDeviceBaseInfo devInfo) : base(devInfo)
        {
        }
        public override DeviceConnectPrepareStatus ConnectPrepareCheck()
        {
            // Only USB mode is inspected; any other mode reports AllOK without any checks.
            if (Mode == (DeviceConnectionMode.USB))
            {
                DeviceConnectPrepareStatus prepareSta = 0;
                var di = DeviceInfo.FindExpectInterface();
                // DriverStarted needs both the device node and the found interface to be OK. When
                // the interface cannot be found but is listed, only DriverInstalled is set.
                if (di != null)
                {
                    prepareSta |= DeviceConnectPrepareStatus.DriverInstalled;
                    if (DeviceInfo.DeviceNode.Status == DeviceNodeStatus.OK)
                    {
                        if (di.Status == DeviceNodeStatus.OK)
                        {
                            prepareSta |= DeviceConnectPrepareStatus.DriverStarted;
                        }
                    }
                }
                else if (DeviceInfo.ContainsExpertInterface())
                {
                    prepareSta |= DeviceConnectPrepareStatus.DriverInstalled;
                }

                string Directory = RapiSession.InstallPath;

                // With an install path, ProtocolAvailable and MainBinaryExnsts are set only if the
                // main binary exists there. With no path, only DriverInstalled is added.
                if (!String.IsNullOrEmpty(Directory))
                {
                    if (File.Exists(Path.Combine(RapiSession.InstallPath, ResStringTable.SymbianMainBinary)))
                    {
                        prepareSta |= DeviceConnectPrepareStatus.ProtocolAvailable | DeviceConnectPrepareStatus.MainBinaryExnsts;
                    }
                }
                else
                {
                    prepareSta |= DeviceConnectPrepareStatus.DriverInstalled;
                }

                return prepareSta;
            }
            return DeviceConnectPrepareStatus.AllOK;
        }
        public override bool DriverInitialize(IAsyncTaskExecution parentTask, bool installSuccess)
        {
            EnsureAgentReady();

            return base.DriverInitialize(parentTask, installSuccess);
        }

        internal bool EnsureAgentReady()
        {
            // The session object is created once and reused, and Initialize runs whenever the
            // session is not connected. Any exception is traced and swallowed, so the caller
            // learns of a failure only through the false result.
            if (DevPort == null || !RapiSession.IsConnected)
            {
                try
                {
                    if (DevPort == null)
                    {
                        DevPort = new RapiSession();
                    }
                    RapiSession.Initialize();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ResStringTable.DllNotFound + ex.Message);
                }
            }
            return DevPort != null && RapiSession.IsConnected;
        }

        public bool TryFindFile(string binaryFile, ref string comPort)
        {
            return DevPort.FindFileOnDevice(binaryFile, ref comPort);
        }

        protected override bool DoWaitReady(IAsyncTaskExecution task, WaitReadyState expectState, ConnectionOptions options)
        {
            WaitDriverInstallDone(task);
            EnsureAgentReady();
            if (expectState == WaitReadyState.WaitDriverReady ||
                expectState == WaitReadyState.WaitAllControlReady ||
                expectState == WaitReadyState.WaitAllSettingSpaceReady)
            {
                // The device's PSN is passed as the port name the task waits for. Other wait
                // states return false without waiting.
                WaitForFileTask connTask = new WaitForFileTask(DevPort, DeviceInfo.Id, DeviceInfo.PSN, null, null);
                return task.ExecuteTask(connTask);
            }

            return false;
        }


        private class WaitForFileTask : AsyncTask
        {
            RapiSession devPort;
            string devId;
            string comPort;

            public WaitForFileTask(RapiSession devPort, string devId, string comPort,
                SyncCompletedHandler taskCompHandler, object taskUserState)
                : base(taskCompHandler, taskUserState)
            {
                this.devPort = devPort;
                this.devId = devId;
                this.comPort = comPort;
                // Subscribes to the static trace event so that a message arriving during the wait
                // can finish the task.
                RapiSession.TraceMessage += RapiSession_TraceMessage;
            }

            void RapiSession_TraceMessage(object sender, MessageEventArgs e)
            {
                //如果连接成功
                if (e.Enabled == true)
                {
                    // Completes the task only for an enabled message whose text equals the port
                    // name, ignoring case.
                    if (string.Equals(e.Message, comPort, StringComparison.OrdinalIgnoreCase))
                    {
                        DoComplete();
                    }
                }
            }


            protected override bool OnWork(object workUserState)
            {
                // A direct find returns true at once and may replace comPort through the ref
                // argument. Otherwise the task blocks in WaitDone until it is completed.
                if (devPort.TryFindFile(devId, ref comPort))
                {
                    return true;
                }

                return WaitDone();
            }
        }

        protected override bool DoDisConnect(IAsyncTaskExecution task, object userState)
        {
            // Because of the &&, the base disconnect runs only after the device name has been
            // cleared successfully.
            return DevPort.ClearDeviceName() && base.DoDisConnect(task, userState);
        }

        internal RapiSession Agent { get { return DevPort; } }
    }
}
