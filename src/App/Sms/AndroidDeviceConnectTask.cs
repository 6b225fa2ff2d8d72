/*
 * Connects to an Android device's daemon as a cancellable background task, retrying and repairing
 * along the way. OnWork drives the sequence: forward a port, open a daemon session keyed by the
 * device PSN, check the protocol through DaemonManager.Load, then have PullDevicesInfo load device
 * and storage info. Failed attempts feed a loop of at most three counted attempts, which may
 * refresh the daemon, uninstall and reinstall it through InstallDaemonApp, or repair an offline
 * USB link. The status field is what ConnectionStatus reports, and isReLauch, once a reinstall has
 * started, makes DoPortForward retry. Stage results go to ConnectionDataCollector mostly through
 * guarded calls that run only when the connection is a USB one.
 */
using System;
using System.Diagnostics;

using ZALRELIN;
using ZALRELIN.Common;
using ZALRELIN.Common.DataCollect.DriverConnect;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Connection;

namespace App.Sms
{
    #region 类：AndroidDeviceConnectTask

    /// <summary>
    /// 用于连接Android设备的异步操作任务
    /// </summary>
    internal class AndroidDeviceConnectTask : AsyncTask
    {
        /// <summary>
        /// 设备连接状态。
        /// </summary>
        private DeviceConnectionStatus status;
        /// <summary>
        /// Supplies the DaemonManager, SessionMgr, DeviceInfo and StorageInfos that every
        /// connection stage below works through.
        /// </summary>
        private AndroidDevice myDevice = null;
        /// <summary>
        /// Source of Status, Mode and DeviceInfo. myConnection is the same object viewed as
        /// IUSBDeviceConnection and stays null for other connection kinds.
        /// </summary>
        private IAndroidDeviceConnection em_Connection = null;
        /// <summary>
        /// When null, the USB-only steps are skipped: the guarded collector calls and the offline
        /// repair in OnWork.
        /// </summary>
        private IUSBDeviceConnection myConnection = null;
        /// <summary>
        /// Set to true by InstallDaemonApp and never cleared in this class. From then on,
        /// DoPortForward retries a failed forward.
        /// </summary>
        bool isReLauch = false;
        /// <summary>
        /// 使用一个指定的连接实例初始化 AndroidDeviceConnectTask 类的新实例
        /// </summary>
        /// <param name="device">Android设备</param>
        /// <param name="connection">设备连接实例</param>
        public AndroidDeviceConnectTask(AndroidDevice device, IAndroidDeviceConnection connection)
        {
            myDevice = device;
            em_Connection = connection;
            // The status starts as the connection's status at construction time. OnWork overwrites
            // it only for Offline, DeviceNeedAuth, Ready or the final ModeChanged case.
            status = this.em_Connection.Status;
            myConnection = connection as IUSBDeviceConnection; ;

        }

        /// <summary>
        /// 获取设备连接状态。
        /// </summary>
        public DeviceConnectionStatus ConnectionStatus
        {
            get
            {
                return this.status;
            }
        }

        /// <summary>
        /// 任务的工作处理。
        /// </summary>
        /// <param name="workUserState">An object containing information to be used by the background operation. This parameter comes from the BackgroundTask.WorkUserState property.</param>
        /// <returns>True if the work was executed successfully; otherwise, false.</returns>
        protected override bool OnWork(object workUserState)
        {
            // A task cancelled before it starts returns false without touching the status or the
            // collector.
            if (this.IsCancelled)
            {
                return false;
            }

            bool isReconnect = false;

            // Counts attempts for the inner loop. The AdbDeviceOfflineException handler also reads
            // it, and repairs only while it is still 0.
            int retry = 0;

            // The wait before opening the session. It is 500 ms on the first try, becomes 2000 ms
            // after a failed attempt, and is forced to 0 for any mode other than Plugin.
            int sleepTime = 500;

            // Set after the first failed session or protocol attempt, so that the next pass first
            // runs CheckUpdateDaemon and then clears the flag.
            bool isNeedExecuteRefreshApp = false;

            // Makes sure the uninstall-and-reinstall after a failed port forward happens at most
            // once per run.
            bool hasLoggedRefreshAppMsg = false;
            IDeviceBaseInfo deviceInfo = this.em_Connection.DeviceInfo;
            if (myConnection != null)
            {
                // The OS version is recorded only for USB connections, although the call is keyed
                // by em_Connection.
                ZALRELIN.Device.Connection.ConnectionDataCollector.SetDataValue(this.em_Connection, ConnectionDataCollectorKeys.DeviceOSVersion, deviceInfo.OSVersion.ToString());
            }

            // Runs once, ending at the break below, unless the offline repair succeeds and
            // continues for a fresh pass with retry already at 1.
            while (true)
            {
                try
                {
                    ZALRELIN.Device.Connection.ConnectionDataCollector.LogInfo(myConnection, "准备连接Daemon，包名：" + this.myDevice.DaemonManager.PackageName);
                    ZALRELIN.Device.Connection.ConnectionDataCollector.SetDataValue(myConnection, ConnectionDataCollectorKeys.PackageName, this.myDevice.DaemonManager.PackageName);
                    // Each pass can raise retry twice. For example, a failed session sets retry to
                    // 1 and continues to a refresh; a second failure moves it 1 to 2 and then 2 to
                    // 3, so the loop ends.
                    while (retry < 3 && !this.IsCancelled)
                    {
                        LogMessage("尝试第" + retry, LogLevel.Debug);

                        if (retry > 0 && myConnection != null)
                        {
                            ZALRELIN.Device.Connection.ConnectionDataCollector.LogInfo(myConnection, "客户端发起第" + retry.ToString() + "次重试建立连接");
                        }

                        try
                        {
                            if (isNeedExecuteRefreshApp)
                            {
                                LogMessage("客户端发起Daemon报文通道连接已超时，投递刷新Daemon安装包请求", LogLevel.Debug);
                                //执行刷新Daemon操作
                                this.OnStepChanging("Message_StepPeparingDaemon", TaskStep.Step50);
                                this.myDevice.DaemonManager.CheckUpdateDaemon(null, null);
                                isNeedExecuteRefreshApp = false;
                            }
                            if (this.IsCancelled)
                            {
                                break;
                            }

                            // The forward result decides the path. On success the code goes on to
                            // the session; on failure it may reinstall, and the attempt is counted
                            // only at the shared increment further down.
                            bool portForwardSuccess = DoPortForward(myConnection);

                            if (portForwardSuccess)
                            {
                                this.OnStepChanged(0, 0.2);

                                if (this.IsCancelled)
                                {
                                    break;
                                }
                                // Only Plugin connections wait before the session attempt. This is
                                // re-evaluated on every pass, so non-Plugin modes never sleep
                                // here.
                                if (this.em_Connection.Mode != DeviceConnectionMode.Plugin)
                                {
                                    sleepTime = 0;
                                }

                                this.Sleep(sleepTime);
                                this.OnStepChanged(20, 0.2);
                                if (this.IsCancelled)
                                {
                                    break;
                                }
                                // Reached only after a successful forward. A false result skips
                                // the protocol and info steps and falls through to the retry
                                // handling.
                                bool isConnected = TryConnectDaemon(myConnection, deviceInfo);

                                if (isConnected)
                                {
                                    this.OnStepChanged(40, 0.2);
                                    DriverConnectCollect.ConnectSuccess(this.myDevice);
                                    if (this.IsCancelled)
                                    {
                                        break;
                                    }

                                    //获取和设备通讯协议版本
                                    bool protocolAccord = this.ExecuteTask(this.myDevice.DaemonManager.Load(null, null), 0.0);

                                    // Records the daemon version reported after the protocol query.
                                    ZALRELIN.Device.Connection.ConnectionDataCollector.SetDataValue(myConnection, ConnectionDataCollectorKeys.DaemonVersionResultInfo.ToString(), this.myDevice.DaemonManager.Version);

                                    if (this.IsCancelled)
                                    {
                                        break;
                                    }
                                    // The info pull runs when the protocol matched or the device
                                    // is flagged IsXPDevice. Only a fully successful pull sets
                                    // isReconnect and leaves the loop.
                                    if (protocolAccord || this.myDevice.SessionMgr.force_fail_notifier.IsXPDevice)
                                    {
                                        if (PullDevicesInfo(myConnection))
                                        {
                                            isReconnect = true;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        if (myConnection != null)
                                        {
                                            ZALRELIN.Device.Connection.ConnectionDataCollector.SetDaemonConnect(myConnection, 6, "协议沟通结果校验失败：客户端与设备端协议不一致");
                                        }
                                        DriverConnectCollect.FirstFailStageCode = StageCode.CodeEndToLinkToDaemon;
                                    }
                                }
                                // Reached when the session, protocol or info step failed. The
                                // first such failure schedules a daemon refresh and continues at
                                // once, skipping the shared increment and the 2000 ms sleep.
                                retry++;

                                sleepTime = 2000;
                                if (retry == 1)
                                {
                                    isNeedExecuteRefreshApp = true;
                                    continue;
                                }
                            }
                            else
                            {
                                // After the first counted attempt, a failed forward triggers a
                                // single uninstall followed by InstallDaemonApp. An install
                                // failure ends the attempts.
                                if (!this.IsCancelled && retry > 0 && !hasLoggedRefreshAppMsg)
                                {
                                    LogMessage("客户端发起Daemon报文通道连接已超时，投递卸载Daemon安装包请求", LogLevel.Warn);
                                    hasLoggedRefreshAppMsg = true;
                                    ExecuteTask(this.myDevice.DaemonManager.CreateUninstallTask(AppUninstallOptions.Default,null,null), 0.0);
                                    if (!InstallDaemonApp())
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        catch (DeviceNotFoundException)
                        {
                            // This exception is swallowed here, so the attempt is simply counted
                            // and retried after the sleep.
                            if (myConnection != null)
                            {
                                ZALRELIN.Device.Connection.ConnectionDataCollector.LogError(myConnection, "子任务发生异常：DeviceNotFoundException");
                            }
                        }
                        catch (DaemonNotExistsException)
                        {
                            if (myConnection != null)
                            {
                                ZALRELIN.Device.Connection.ConnectionDataCollector.LogInfo(myConnection, "客户端发起涉及Daemon包的请求，但是服务端报告未安装Daemon安装包");
                            }
                            // A missing daemon leads to an immediate install. If the install
                            // fails, retrying stops.
                            if (!InstallDaemonApp())
                            {
                                break;
                            }
                        }

                        // The shared increment for every path that did not continue, followed by a
                        // 2000 ms pause unless the task was cancelled.
                        retry++;

                        if (this.IsCancelled)
                        {
                            break;
                        }

                        this.Sleep(2000);
                    }
                }
                catch (AdbDeviceOfflineException)
                {
                    LogMessage("发生AdbDeviceOfflineException", LogLevel.Error);
                    // The offline repair is tried only on a USB connection, and only when no attempt
                    // has been counted yet. The retry++ below then makes a second
                    // AdbDeviceOfflineException fall through to Offline instead of repairing again
                    // and looping forever. Other connections are reported Offline at once.
                    if (!this.IsCancelled && retry == 0 && myConnection != null)
                    {
                        if (this.ExecuteTask(myConnection.FixOffline(true), 0.0))
                        {
                            retry++;
                            continue;
                        }
                    }
                    this.status = DeviceConnectionStatus.Offline;
                }
                catch (DeviceNeedAuthException)
                {
                    LogMessage("发生DeviceNeedAuthException", LogLevel.Error);
                    // The loop is abandoned and DeviceNeedAuth is reported through
                    // ConnectionStatus; OnWork returns false.
                    this.status = DeviceConnectionStatus.DeviceNeedAuth;
                }
                catch (DeviceNotFoundException)
                {
                    LogMessage("发生DeviceNotFoundException", LogLevel.Error);
                }
                catch (Exception ex)
                {
                    // Any other exception is logged and rethrown, so the final status and
                    // collector steps below do not run.
                    LogMessage(ex.ToString(), LogLevel.Error);
                    throw;
                }

                // Every path except the offline-repair continue leaves the outer loop here.
                break;
            }

            // If the underlying connection still reports Connected, ModeChanged overrides any
            // earlier value, including Ready set by PullDevicesInfo.
            if (this.em_Connection.Status == DeviceConnectionStatus.Connected)
            {
                this.status = DeviceConnectionStatus.ModeChanged;
            }
            // The final status is recorded for every outcome that was not rethrown.
            ZALRELIN.Device.Connection.ConnectionDataCollector.SetDataValue(this.em_Connection, ConnectionDataCollectorKeys.ConnectStatus, this.status.ToString());
            // This is true only when device info and storage info both loaded after the protocol
            // check matched, or on the IsXPDevice path. Every other outcome returns false,
            // including a cancel.
            return isReconnect;
        }

        /// <summary>
        /// Installs the daemon package and returns the result of the last install task. It is used
        /// when the daemon is missing or after the uninstall following a failed port forward.
        /// </summary>
        public bool InstallDaemonApp()
        {
            //用来处理重新安装后连接被拒绝
            isReLauch = true;
            // The install always uses an empty path with the Default and Daemon options. The step
            // is shown as Step30.
            AsyncTask asyncTask = this.myDevice.DaemonManager.CreateInstallTask(string.Empty, AppInstallOptions.Default | AppInstallOptions.Daemon, null, null);
            bool success = this.ExecuteTask(asyncTask, "Message_StepPeparingDaemon", TaskStep.Step30, 0.0);

            IDeviceNodeInfo nodeInfoMsg = null;
            // The deploy result is recorded only in Plugin mode, where DeviceInfo is cast to
            // IUSBDeviceBaseInfo to reach its DeviceNode.
            if (this.myDevice.Connection.Mode == DeviceConnectionMode.Plugin)
            {
                nodeInfoMsg = ((IUSBDeviceBaseInfo)this.myDevice.Connection.DeviceInfo).DeviceNode;
                ZALRELIN.Device.Connection.ConnectionDataCollector.SetStepInfo(nodeInfoMsg, ConnectionDataCollectorKeys.DaemonDeployResult.ToString(), asyncTask.ErrorCode, this.myDevice.DaemonManager.PackageName + "  "+ asyncTask.ErrorText);
            }
            //说明已经安装
            if (asyncTask.ErrorCode == 8)
            {
                // When the first task reports error code 8, the code waits 3000 ms and runs one
                // fresh install task. Its result replaces the first one.
                Sleep(3000);
                asyncTask = this.myDevice.DaemonManager.CreateInstallTask(string.Empty, AppInstallOptions.Default | AppInstallOptions.Daemon, null, null);
                success = this.ExecuteTask(asyncTask, "Message_StepPeparingDaemon", TaskStep.Step30, 0.0);
                if (nodeInfoMsg != null)
                {
                    ZALRELIN.Device.Connection.ConnectionDataCollector.SetStepInfo(nodeInfoMsg, ConnectionDataCollectorKeys.DaemonDeployResult.ToString(), asyncTask.ErrorCode, this.myDevice.DaemonManager.PackageName + "  " + asyncTask.ErrorText);
                }
            }
            // The result reflects only the last task that ran. The error-code check never changes
            // it on its own.
            return success;
        }

        /// <summary>
        /// Writes to the local log every time, and also to the connection collector when the
        /// connection is USB.
        /// </summary>
        public void LogMessage(string info, LogLevel level)
        {
            Loger.WriteLine(info, level);
            if (myConnection != null)
            {
                ZALRELIN.Device.Connection.ConnectionDataCollector.Log(myConnection, level, info);
            }
        }

        /// <summary>
        /// 执行端口转发
        /// </summary>
        private bool DoPortForward(IUSBDeviceConnection myConnection)
        {
            // Returns the DaemonManager forward result. After a reinstall has started, a failure
            // gets up to two more tries.
            this.LogMessage("开始端口转发...", LogLevel.Debug);

            this.OnStepChanging("Message_StepPortForward", TaskStep.Step40);

            bool isPortForwardSuccess = this.myDevice.DaemonManager.forwardPort(this);
            if (myConnection != null)
            {
                ZALRELIN.Device.Connection.ConnectionDataCollector.SetDaemonConnect(myConnection, isPortForwardSuccess ? 0 : 1, "客户端发起端口转发结果");
            }
            // Before any reinstall, a single failed forward is returned at once and left to the
            // caller's retry loop.
            if (isReLauch)
            {
                if (!isPortForwardSuccess)
                {
                    // count takes the values 0 and 1, giving at most two extra forwards 1000 ms
                    // apart, stopped early once CanContinue is false.
                    int count = 0;
                    while (count <= 1 && CanContinue)
                    {
                        Sleep(1000);
                        isPortForwardSuccess = this.myDevice.DaemonManager.forwardPort(this);
                        if (isPortForwardSuccess)
                        {
                            if (myConnection != null)
                            {
                                ZALRELIN.Device.Connection.ConnectionDataCollector.SetDaemonConnect(myConnection, 0, "客户端发起端口转发结果：失败并进行重试，重试后成功");
                            }
                            break;
                        }
                        count++;
                    }
                }
            }
            return isPortForwardSuccess;
        }

        private bool TryConnectDaemon(IUSBDeviceConnection myConnection, IDeviceBaseInfo devinceInfo)
        {
            // Opens the daemon session with the device PSN. After an initial failure it tries up
            // to three more times, 1000 ms apart, while the task is not cancelled.
            this.OnStepChanging("Message_StepConnectDaemonAsync", TaskStep.Step60);
            bool isAccept = myDevice.SessionMgr.ForwardWithId(this,devinceInfo.PSN);//连接Daemon服务

            if (myConnection != null)
            {
                ZALRELIN.Device.Connection.ConnectionDataCollector.SetDaemonConnect(myConnection, isAccept ? 0 : 2, "客户端发起建立Daemon会话连接结果");
            }
            if (!isAccept)
            {
                // Only a retry that succeeds is recorded. A final failure leaves the earlier code
                // 2 as the collector's value.
                for (int i = 0; i <= 2 && !this.IsCancelled; i++)
                {
                    Sleep(1000);
                    isAccept = myDevice.SessionMgr.ForwardWithId(this,devinceInfo.PSN);//连接Daemon服务
                    if (isAccept)
                    {
                        if (myConnection != null)
                        {
                            ZALRELIN.Device.Connection.ConnectionDataCollector.SetDaemonConnect(myConnection, 0, "客户端发起建立Daemon会话连接结果：失败并进行重试，重试后成功");
                        }
                        break;
                    }
                }
            }

            return isAccept;
        }

        private bool PullDevicesInfo(IUSBDeviceConnection myConnection)
        {
            bool isReady = false;
            // The value returned by OnStepChanging is stored but does not affect the outcome here.
            bool isCancelled = this.OnStepChanging("Message_StepQueryDeviceInfo", TaskStep.Step100);

            //获取设备详细信息
            bool isInfoLoaded = this.ExecuteTask(myDevice.DeviceInfo.Load(null, null), 0.0);
            if (myConnection != null)
            {
                ZALRELIN.Device.Connection.ConnectionDataCollector.SetDaemonConnect(myConnection, isInfoLoaded ? 0 : 4, "Message_StepQueryDeviceInfo");
            }
            // Storage info is loaded only after device info loads. Collector code 4 marks a
            // device-info failure and code 5 a storage failure.
            if (isInfoLoaded)
            {
                this.OnStepChanged(60, 0.2);
                bool success = this.ExecuteTask(myDevice.StorageInfos.Load(null, null), 0.0);
                // A storage failure resets the daemon channel through force_fail_notifier, and the
                // method returns false, so OnWork counts the attempt as failed.
                if (!success)
                {
                    if (myConnection != null)
                    {
                        ZALRELIN.Device.Connection.ConnectionDataCollector.SetDaemonConnect(myConnection, 5, "客户端发起获取磁盘分区信息结果：失败");
                    }
                    //客户端xp获取磁盘分区信息失败时，签出信道复位
                    myDevice.SessionMgr.force_fail_notifier.daemon_CheckOutChannel();
                }
                else
                {
                    this.OnStepChanged(80, 0.2);

                    // Reached only when both loads succeed. Agent support follows IsDaemonReady,
                    // and status becomes Ready before the final refresh step.
                    myDevice.SessionMgr.allowAgentSupported = myDevice.IsDaemonReady;
                    this.status = DeviceConnectionStatus.Ready;
                    isCancelled = this.OnStepChanging("Message_StepRefreshDevice", TaskStep.Step200);
                    isReady = true;
                    if (myConnection != null)
                    {
                        ZALRELIN.Device.Connection.ConnectionDataCollector.SetDaemonConnect(myConnection, 0, "DaemonManager.QueryDaemonPackageProtectSupportAsync结果：成功");
                    }
                }
            }
            // True only on the path where both device info and storage info loaded.
            return isReady;
        }
    }

    #endregion
}
