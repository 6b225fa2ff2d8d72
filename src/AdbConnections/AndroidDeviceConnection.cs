/*
 * Manages an Android phone attached over USB through ADB and fastboot. AdbUsbConnection overrides
 * the base USB connection's prepare, wait, shutdown, auth-retry, eject, port-forward and
 * TCP-listen steps by issuing ADB or fastboot commands addressed by the device's PSN.
 * AdbDeviceDetectTask matches the USB device to an entry in the ADB device list and rewrites the
 * PSN, so later commands reach the right device. That detection runs after a successful driver
 * install and before waiting for readiness. The PSN and the recorded remote address are the state
 * these methods share.
 */
using System;
using System.Globalization;
using System.Net;

using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.Interop;

namespace AdbConnections
{
    /// <summary>
    /// Android 手机连接管理类
    /// </summary>
    internal class AdbUsbConnection : USBDeviceConnection, IAndroidDeviceConnection
    {
        private string m_RemoteAddress = null;
        /// <summary>
        /// Retry-auth tasks are queued on this single-task scheduler and are also executed by the
        /// calling task.
        /// </summary>
        private readonly IAsyncTaskScheduler retryAuthScheduler = new SingleAsyncTaskScheduler();

        public AdbUsbConnection(USBDeviceBaseInfo deviceInfo)
            : base(deviceInfo)
        {
        }

        #region IUSBDeviceConnection 成员

        /// <summary>
        /// 是否支持 ADB
        /// </summary>
        public bool IsSupportADB { get { return true; } }
        #endregion

        /// <summary>
        /// Builds a flag set: ExpectDevice when the expected interface is found or only an expert
        /// interface is present, plus Prepared when the interface is usable. The result is also
        /// written as a string to the connection statistics.
        /// </summary>
        public override DeviceConnectPrepareStatus ConnectPrepareCheck()
        {
            DeviceConnectPrepareStatus flags = DeviceConnectPrepareStatus.NotReady;

            IDeviceNodeInfo expectInterface = this.UsbDeviceInfo.FindExpectInterface();

            if (expectInterface != null)
            {
                IDeviceNodeInfo deviceNode = this.UsbDeviceInfo.DeviceNode;
                flags |= DeviceConnectPrepareStatus.ExpectDevice;
                // On Windows, readiness needs the device node to be OK and the interface to be
                // found by class, not bound to the LibUSB class, and either running or failed in
                // the tolerated way. Other systems are Prepared as soon as the interface is found.
                if (OSUtils.IsWindows)
                {
                    expectInterface = this.UsbDeviceInfo.FindExpectInterfaceByClass();
                    if (deviceNode.Status == DeviceNodeStatus.OK && expectInterface != null)
                    {
                        if (expectInterface.ClassGuid != DeviceClassGuids.LibUSBClassId)
                        {
                            // A DriverFailedLoad is still accepted when capability bit 0x2 is set
                            // and bit 0x400 is clear. For example, 0x002 passes, while 0x402 and
                            // 0x400 do not.
                            if (expectInterface.Status == DeviceNodeStatus.OK
                                || ((expectInterface.Status == DeviceNodeStatus.DriverFailedLoad) && ((int)expectInterface.Capacility & 0x402) == 0x2))
                            {
                                flags |= DeviceConnectPrepareStatus.Prepared;
                            }
                        }
                    }
                }
                else
                {
                    flags |= DeviceConnectPrepareStatus.Prepared;
                }
            }
            else if (this.UsbDeviceInfo.ContainsExpertInterface())
            {
                flags |= DeviceConnectPrepareStatus.ExpectDevice;
            }

            // 设置统计数据
            ConnectionDataCollector.SetDataValue(this,
                ConnectionDataCollectorKeys.DeviceConnectPrepareStatus,
                flags.ToString());

            return flags;
        }

        #region IDeviceConnection 成员

        /// <summary>
        /// Runs the detect task as a child of parentTask and returns its result, which is true only
        /// when an ADB serial was matched and written to the PSN.
        /// </summary>
        internal bool RunAdbDetect(IAsyncTaskExecution parentTask)
        {
            AdbDeviceDetectTask task = new AdbDeviceDetectTask(this);
            return parentTask.ExecuteTask(task);
        }

        public override bool DriverInitialize(IAsyncTaskExecution parentTask, bool installSuccess)
        {
            // Detection follows a successful driver install so the PSN lines up with the ADB list.
            // Its result is ignored, and the base method decides the return value.
            if (installSuccess)
            {
                RunAdbDetect(parentTask);
            }
            return base.DriverInitialize(parentTask, installSuccess);
        }

        protected override bool DoWaitReady(IAsyncTaskExecution task, WaitReadyState expectState, ConnectionOptions options)
        {
            USBDeviceBaseInfo devInfo = this.UsbDeviceInfo;
            // In ProgramOS or Recovery mode the status becomes WaitingConnect and the wait fails
            // without running any task.
            switch (devInfo.WorkingMode)
            {
                case DeviceWorkingMode.ProgramOS:
                case DeviceWorkingMode.Recovery:
                    this.Status = DeviceConnectionStatus.WaitingConnect;
                    return false;
                default:
                    break;
            }
            // SystemIdle only waits for the USB interface to appear. Other states first refresh
            // the PSN through ADB detection and then run WaitReadyTask.
            if (expectState == WaitReadyState.SystemIdle)
            {
                WaitForInterfaceTask idleWait = new WaitForInterfaceTask(this);
                return task.ExecuteTask(idleWait, Resources.Label_WaitDeviceSystemIdle, TaskStep.EnsureConnection, 1d);
            }

            RunAdbDetect(task);
            // A cancel during detection stops here, before the ready wait begins.
            if (task.IsCancelled)
                return false;

            WaitReadyTask readyWait = new WaitReadyTask(this, expectState);
            return task.ExecuteTask(readyWait);
        }

        protected override bool DoDisConnect(IAsyncTaskExecution task, object userState)
        {
            return base.DoDisConnect(task, userState);
        }

        protected override bool DoShutdown(IAsyncTaskExecution task, DeviceShutdownKind kind)
        {
            string command;

            // Returns false early when CheckAndRecordRebootNotPreventing rejects this kind.
            if (!CheckAndRecordRebootNotPreventing(kind))
                return false;

            command = string.Empty;
            // Maps the kind to a command: Reboot gives "reboot", Recovery gives "reboot recovery",
            // and any other kind gives an empty command.
            switch (kind)
            {
                case DeviceShutdownKind.Reboot:
                    command = "reboot";
                    break;
                case DeviceShutdownKind.Recovery:
                    command = "reboot recovery";
                    break;
                default:
                    break;
            }

            // The working mode picks the tool: ADB for Normal and ProgramOS, fastboot for
            // Bootloader and Recovery. Each path runs only if OnShutdowning(kind) returns true,
            // and any other mode returns false.
            switch (this.UsbDeviceInfo.WorkingMode)
            {
                case DeviceWorkingMode.Normal:
                case DeviceWorkingMode.ProgramOS:
                    if (this.OnShutdowning(kind))
                    {
                        // PowerOff only gets a command on the ADB path, where it becomes "reboot
                        // -p".
                        if (kind == DeviceShutdownKind.PowerOff)
                            command = "reboot -p";

                        return task.ExecuteTask(AdbHelper.GetExecuteTask(command, this.UsbDeviceInfo.PSN));
                    }
                    break;
                case DeviceWorkingMode.Bootloader:
                case DeviceWorkingMode.Recovery:
                    if (this.OnShutdowning(kind))
                        return string.IsNullOrEmpty(FastbootHelper.Execute(task, command, this.UsbDeviceInfo.PSN));
                    break;
                default:
                    break;
            }
            return false;
        }

        protected override bool DoRetryAuth(IAsyncTaskExecution task, object userState)
        {
            // The task is handed to retryAuthScheduler and also run under the caller's task, and
            // the caller's outcome is returned.
            AsyncTask retryAuthTask = AdbHelper.GetRetryAuthTask(this.UsbDeviceInfo.PSN);
            this.retryAuthScheduler.Add(retryAuthTask);
            return task.ExecuteTask(retryAuthTask);
        }

        protected override bool DoEject(IAsyncTaskExecution task, EjectDeviceOptions options)
        {
            // Stops the ADB server first, then defers to the base eject.
            AdbHelper.KillADBServer(task);
            return base.DoEject(task, options);
        }

        /// <summary>
        /// localPort is passed by ref so the helper can write a port back to the caller. Both
        /// forwarding calls target this device's PSN.
        /// </summary>
        public bool Forward(IAsyncTaskExecution task, ref int localPort, int remotePort)
        {
            return AdbHelper.Forward(task, ref localPort, remotePort, this.UsbDeviceInfo.PSN);
        }

        public bool UnForward(IAsyncTaskExecution task, int localPort)
        {
            return AdbHelper.UnForward(task, localPort, this.UsbDeviceInfo.PSN);
        }

        /// <summary>
        /// Puts the device into TCP mode with "tcpip &lt;port&gt;" and then runs "connect
        /// &lt;address&gt;:&lt;port&gt;". The port defaults to 5555 when host is null or its port
        /// is 0.
        /// </summary>
        protected override bool DoStartTcpListen(IAsyncTaskExecution task, IPEndPoint host)
        {
            int portNumber = 5555;
            IPAddress address = null;
            if (host != null)
            {
                if (host.Port != 0)
                    portNumber = host.Port;
                address = host.Address;
            }
            if (portNumber == 0)
                portNumber = 5555;
            // IPAddress.None is treated as no address, so the device's wlan0 DHCP property is read
            // instead.
            if (address == IPAddress.None)
                address = null;
            string psn = this.UsbDeviceInfo.PSN;
            string output = null, ipText = null;
            bool success = false;
            if (address == null)
            {
                if (AdbHelper.GetDeviceProp(task, this.UsbDeviceInfo.PSN, "dhcp.wlan0.ipaddress", -1, out ipText) && !string.IsNullOrEmpty(ipText))
                {
                    // IPAddress.Parse throws FormatException on text that is not an address.
                    address = IPAddress.Parse(ipText);
                }
            }

            // connect is tried only when tcpip succeeded and an address is known. Without an
            // address the method returns false even though tcpip already ran.
            if (AdbHelper.Execute(task, 
                string.Format("tcpip {0}", portNumber.ToString(NumberFormatInfo.InvariantInfo)), psn, out output)
                && address != null)
            {
                success = AdbHelper.Execute(task, 
                    string.Format("connect {0}:{1}", address, portNumber.ToString(NumberFormatInfo.InvariantInfo)), string.Empty, out output);
            }

            if (success)
            {
                // On success the address and "address:port" are stored, and DoStopTcpListen uses
                // m_RemoteAddress to disconnect. Example: a host with port 0 and address A gives
                // "tcpip 5555" and then "connect A:5555".
                this.UsbDeviceInfo.Address = address.ToString();
                this.m_RemoteAddress = string.Format("{0}:{1}", address, portNumber.ToString());
                OnTcpListenChanged(EventArgs.Empty);
            }

            return success;
        }

        protected override bool DoStopTcpListen(IAsyncTaskExecution task)
        {
            string output = null;

            // The disconnect only runs if an earlier start recorded a remote address, and its
            // outcome is ignored.
            if (!string.IsNullOrEmpty(m_RemoteAddress))
                AdbHelper.Execute(task, string.Format("disconnect {0}", this.m_RemoteAddress), string.Empty, out output); // 禁止监听端口

            var switchedToUsb =
                AdbHelper.Execute(task, "usb", this.UsbDeviceInfo.PSN, out output); // 重新监听USB端口

            // The event fires whether or not "usb" succeeded, and only that command's result is
            // returned.
            OnTcpListenChanged(EventArgs.Empty);
            return switchedToUsb;
        }

        protected override bool DoFixOffline(IAsyncTaskExecution task, bool blockEvents)
        {
            return base.DoFixOffline(task, blockEvents);
        }

        #endregion

        #region IAndroidDeviceConnection 成员

        public USBDeviceBaseInfo UsbDeviceInfo
        {
            // Casts the base DeviceInfo, so an instance that is not a USBDeviceBaseInfo throws
            // InvalidCastException.
            get { return (USBDeviceBaseInfo)this.DeviceInfo; }
        }

        #endregion
    }

    /// <summary>
    /// Reconciles the USB device's PSN with the serials reported by ADB in two passes, and returns
    /// true when it assigns one.
    /// </summary>
    class AdbDeviceDetectTask : AsyncTask
    {
        private AdbUsbConnection connection;
        /// <summary>
        /// Shared by all instances: while one detect is running, any other detect returns false at
        /// once and leaves the PSN unchanged.
        /// </summary>
        private static bool isRunning = false;
        public AdbDeviceDetectTask(AdbUsbConnection connection)
        {
            this.connection = connection;
        }

        protected override bool OnWork(object workUserState)
        {
            string serialNo = default(string);

            bool success = false;

            // SN补充动作只在ADB模式下进行，且不允许平行执行（这里采用通行的静态变量处理）
            USBDeviceBaseInfo deviceInfo = this.connection.UsbDeviceInfo;
            if (this.connection.IsSupportADB && !AdbDeviceDetectTask.isRunning)
            {
                AdbDeviceDetectTask.isRunning = true;
                try
                {
                    IDeviceNodeInfo node = deviceInfo.DeviceNode;
                    string originalPSN = deviceInfo.PSN;
                    int psnLength = (originalPSN == null) ? 0 : originalPSN.Length;

                    bool found = false;
                    string[] devicesList = AdbHelper.GetDevices(this);
                    // 1. 首先查找忽略大小写全等于原PSN的
                    foreach (string target in devicesList)
                    {
                        if (!string.IsNullOrEmpty(target))
                        {
                            // First pass: an exact match ignoring case, or the PSN followed by
                            // ":VID&PID", or, when the PSN is empty, the specific literal serial.
                            if (string.Compare(target, originalPSN, true) == 0
                                || string.Compare(target, originalPSN + (":" + node.VID + "&" + node.PID), true) == 0
                                || (psnLength == 0 && target == "0123456789ABCDEF"))
                            {
                                found = true;
                                success = true;
                                deviceInfo.PSN = target;
                                break;
                            }
                            else if (psnLength > 2 && target.Length >= psnLength && string.Compare(target.Substring(0, psnLength), originalPSN.Substring(0, psnLength), true) == 0)
                            {
                                found = true;
                                success = true;
                                deviceInfo.PSN = target;
                                break;
                            }

                        }
                    }

                    // 2. 没有找到，那么逐个获取设备Serial NO相比较
                    if (!found)
                    {
                        // The second pass asks each target for its serial with a 10000 timeout and
                        // compares it with OriginalPSN, not the current PSN.
                        bool allOnline = true;
                        foreach (string target in devicesList)
                        {
                            if (string.IsNullOrEmpty(target))
                                continue;

                            if (AdbHelper.GetDeviceSerialNo(this, target, 10000, ref serialNo))
                            {
                                if (string.Equals(serialNo, deviceInfo.OriginalPSN, StringComparison.OrdinalIgnoreCase))
                                {
                                    deviceInfo.PSN = target;
                                    success = true;
                                    break;
                                }
                            }

                            // Once one target is seen not Online, state queries stop for the rest
                            // of the loop.
                            if (allOnline)
                            {
                                AndroidDeviceStatus adbStatus = AdbHelper.GetDeviceState(this, target);
                                if (adbStatus != AndroidDeviceStatus.Online)
                                    allOnline = false;
                            }
                        }

                        // Fallback: when there is exactly one ADB entry, its serial did not match,
                        // and it is not Online, that entry is adopted as the PSN.
                        if (!allOnline && devicesList.Length == 1)
                        {
                            deviceInfo.PSN = devicesList[0];
                            success = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and leave success as it stood. The finally block clears
                    // the running flag so later detects can proceed.
                    Loger.Write("detect proc with error", ex);
                }
                finally
                {
                    AdbDeviceDetectTask.isRunning = false;
                }
            }

            return success;
        }
    }
}
