/*
 * Manages the USB connection to an Apple mobile device: it classifies the working mode from the
 * USB product id, keeps the Apple device service and a device listener running, and then waits for
 * the device to arrive and finish pairing. DoWaitReady is the main path. It calls
 * EnsureAppleService, which starts the listener, the Apple service or a fallback service and may
 * run GetFixOfflineTask. It then waits on an arrival wait and, for the pair states, loops through
 * TryPairDevice, WaitDeviceUnlock and WaitPairAccepted. The fields serviceAvailable,
 * prepareCheckPassed, pairRecordFixed and the two service names are shared state that these calls
 * read and update. Status and tip changes on the task tell the user when to trust or unlock the
 * device.
 */
using System;
using System.Linq;
using System.ServiceProcess;

using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.IOS.Interop;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.Interop;

namespace App.DeviceLink
{
    /// <summary>
    /// The USB connection to an Apple mobile device.
    /// </summary>
    internal partial class AppleMobileConnection : USBDeviceConnection, ZALRELIN.Device.IOS.IIOSDeviceConnection
    {
        /// <summary>
        /// Created from the serial in the constructor; its Arrived event drives plug handling, and
        /// it is disposed together with the connection.
        /// </summary>
        private ZALRELIN.Device.IOS.Protocols.AMDevice device;
        /// <summary>
        /// Set true by a successful IsServiceAvailable and overwritten by EnsureAppleService with
        /// the listener's restart result; DoWaitReady requires it before a forced offline pass.
        /// </summary>
        private bool serviceAvailable;
        /// <summary>
        /// Holds the service kind reported by DeviceListener or chosen in EnsureAppleService
        /// (ServiceAMDS or ServiceMyAMD); a freshly started ServiceAMDS triggers the offline task.
        /// </summary>
        private ZALRELIN.Device.IOS.Protocols.AppleMobileServiceType runningServiceType;
        /// <summary>
        /// True only when the last ConnectPrepareCheck inside EnsureAppleService returned all four
        /// low flag bits.
        /// </summary>
        private bool prepareCheckPassed;
        /// <summary>
        /// Limits DoFixOffline and GetFixOfflineTask to one successful run; DoWaitReady clears it
        /// when a pair wait begins.
        /// </summary>
        private bool pairRecordFixed = false;
        private const string AppleMobileDeviceName = "Apple Mobile Device";
        private const string AppleMobileDeviceServiceName = "Apple Mobile Device Service";
        /// <summary>
        /// Initial order of the two service names; ConnectPrepareCheck may reorder them on each
        /// call.
        /// </summary>
        private string defaultServiceName = "Apple Mobile Device Service";
        private string alternateServiceName = "Apple Mobile Device";


        #region Public or Internal Methods
        /// <summary>
        /// Initializes a new instance of the <see cref="AppleMobileConnection"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        public AppleMobileConnection(ZALRELIN.Device.USBDeviceBaseInfo info)
            : base(info)
        {
            // Working mode and ECID are set on the info before the device object exists, so
            // arrival handling already sees the right mode.
            UpdateWorkingMode(info);
            device = new AMDevice(info.PSN);
            // deal device plug & unplug
            device.Arrived += new DeviceArriveEventHandler(OnDeviceArrived);
        }

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="AppleMobileConnection"/> is reclaimed by garbage collection.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                device.Dispose();
            }

            base.Dispose(disposing);
        }
        /// <summary>
        /// Derives the working mode from the USB product id: 0x1222 and 0x1227 map to Recovery,
        /// 0x1280 through 0x1283 map to Restore, and any other id maps to Normal; with no device
        /// node the existing mode is kept.
        /// </summary>
        private void UpdateWorkingMode(ZALRELIN.Device.USBDeviceBaseInfo info)
        {
            var nodeInfo = info.DeviceNode;
            if (nodeInfo != null)
            {
                var productId = nodeInfo.PID;
                switch (productId)
                {
                    case 0x1222:
                    case 0x1227:
                        info.WorkingMode = ZALRELIN.Device.DeviceWorkingMode.Recovery;
                        break;
                    case 0x1280:
                    case 0x1281:
                    case 0x1282:
                    case 0x1283:
                        info.WorkingMode = ZALRELIN.Device.DeviceWorkingMode.Restore;
                        break;
                    default:
                        info.WorkingMode = ZALRELIN.Device.DeviceWorkingMode.Normal;
                        break;
                }
            }

            // Only recovery and restore devices get their ECID parsed from the USB serial string.
            if (info.WorkingMode != ZALRELIN.Device.DeviceWorkingMode.Normal)
            {
                ulong ecid;
                string serialTag;
                ParseSerialNumber(nodeInfo.SerialNumber, out ecid, out serialTag);
                info.ECID = ecid;
            }
        }
        /// <summary>
        /// Splits the serial on spaces and reads tagged parts; for example "SRNM:1F SRTG:[ab]"
        /// yields ecid 31 (hex) and serialTag "ab". If a tag repeats, the last one wins, and
        /// untagged parts are ignored.
        /// </summary>
        private void ParseSerialNumber(string serialNumber, out ulong ecid, out string serialTag)
        {
            ecid = 0UL;
            serialTag = string.Empty;

            var parts = serialNumber.Split(' ');
            foreach (var part in parts)
            {
                if (part.StartsWith("SRNM:", StringComparison.InvariantCultureIgnoreCase))
                {
                    // A value that is not valid hex makes TryParse set ecid to 0.
                    ulong.TryParse(part.Substring("SRNM:".Length), System.Globalization.NumberStyles.HexNumber, global::System.Globalization.CultureInfo.InvariantCulture, out ecid);
                }
                else if (part.StartsWith("SRTG:", StringComparison.InvariantCultureIgnoreCase))
                {
                    serialTag = part.Substring("SRTG:".Length).TrimStart('[').TrimEnd(']');
                }
            }
        }
        /// <summary>
        /// Devices the plug state change.
        /// </summary>
        private void OnDeviceArrived(object sender, ZALRELIN.Device.IOS.Protocols.DeviceArriveEventArgs e)
        {
            // On arrival the plug handler runs first, and device details are loaded only in normal
            // mode; the null task passed to UpdateDeviceInfo skips the cancellation check there.
            if (e.IsArrived)
            {
                this.OnPlugged();

                var deviceInfo = device.Info;
                if (UsbDeviceInfo.WorkingMode == ZALRELIN.Device.DeviceWorkingMode.Normal)
                {
                    if (deviceInfo.LoadInfo())
                    {
                        UpdateDeviceInfo(null);
                    }
                }
            }
            else
            {
                // The guard lets one removal switch an online connection to Offline and raise the
                // disconnect event once.
                if (this.IsOnline)
                {
                    this.Status = ZALRELIN.Device.DeviceConnectionStatus.Offline;
                    this.OnDisConnected(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Returns true unconditionally, so the pair path's final readiness depends only on the
        /// earlier steps.
        /// </summary>
        private bool IsReady()
        {
            bool result = true;

            return result;
        }



        /// <summary>
        /// 连接前检查
        /// </summary>
        /// <returns></returns>
        public override ZALRELIN.Device.DeviceConnectPrepareStatus ConnectPrepareCheck()
        {
            // The real check runs only while waiting to connect; in any other mode all four flags
            // are returned at once.
            if (this.Mode == ZALRELIN.Device.DeviceConnectionMode.WaitConnect)
            {
                ZALRELIN.Device.DeviceConnectPrepareStatus prepareStatus = ZALRELIN.Device.DeviceConnectPrepareStatus.License;

                // Off Windows no driver check is made and the Driver flag is always set.
                if (OSUtils.IsWindows)
                {
                    var expectInterface = UsbDeviceInfo.FindExpectInterface();
                    if (expectInterface != null)
                    {
                        var nodeStatus = expectInterface.Status;
                        // Driver is granted when the expected interface exists and its status is
                        // none of the five failure states.
                        if (nodeStatus != ZALRELIN.Device.DeviceNodeStatus.ReInstall
                            && nodeStatus != ZALRELIN.Device.DeviceNodeStatus.NotConfured
                            && nodeStatus != ZALRELIN.Device.DeviceNodeStatus.FailedInstall
                            && nodeStatus != ZALRELIN.Device.DeviceNodeStatus.UnsignedDriver
                            && nodeStatus != ZALRELIN.Device.DeviceNodeStatus.DriverFailedLoad)
                        {
                            prepareStatus |= ZALRELIN.Device.DeviceConnectPrepareStatus.Driver;
                        }
                    }
                    else if (UsbDeviceInfo.WorkingMode != ZALRELIN.Device.DeviceWorkingMode.Normal)
                    {
                        var deviceNode = UsbDeviceInfo.DeviceNode;
                        if (deviceNode != null)
                        {
                            var nodeStatus = UsbDeviceInfo.DeviceNode.Status;
                            if (nodeStatus != ZALRELIN.Device.DeviceNodeStatus.ReInstall
                                && nodeStatus != ZALRELIN.Device.DeviceNodeStatus.NotConfured
                                && nodeStatus != ZALRELIN.Device.DeviceNodeStatus.FailedInstall
                                && nodeStatus != ZALRELIN.Device.DeviceNodeStatus.UnsignedDriver
                                && nodeStatus != ZALRELIN.Device.DeviceNodeStatus.DriverFailedLoad)
                            {
                                prepareStatus |= ZALRELIN.Device.DeviceConnectPrepareStatus.Driver;
                            }
                        }
                    }
                }
                else
                {
                    prepareStatus |= ZALRELIN.Device.DeviceConnectPrepareStatus.Driver;
                }

                // tip for apple mobile device service
                //service will be disabled when iTunes is uninstalled
                //service name updated by itunes 12.1
                if (AppleMobileDevice.iTunesVersion.CompareTo(new Version(12, 1)) >= 0)
                {
                    defaultServiceName = "Apple Mobile Device";
                    alternateServiceName = "Apple Mobile Device Service";
                }

                // The Service flag is set before any check, so the checks below mainly decide
                // which service name becomes the default.
                prepareStatus |= ZALRELIN.Device.DeviceConnectPrepareStatus.Service;
                // first check this service is running. 
                if (DeviceListener.CheckServiceRunning(null, ref runningServiceType) == false)
                {
                    // first check default service .
                    if (IsServiceAvailable(defaultServiceName, ref prepareStatus) == false)
                    {
                        // then check the other service 
                        if (IsServiceAvailable(alternateServiceName, ref prepareStatus))
                        {
                            // swap it with default .
                            var previousDefault = defaultServiceName;
                            defaultServiceName = alternateServiceName;
                            alternateServiceName = previousDefault;
                        }
                    }
                }

                // IOService is added without any check.
                prepareStatus |= ZALRELIN.Device.DeviceConnectPrepareStatus.IOService;//IO not need

                // The combined flags are recorded as text for the connection's collected data.
                ZALRELIN.Device.Connection.ConnectionDataCollector.SetDataValue(this, ZALRELIN.Device.Connection.ConnectionDataCollectorKeys.IOSDeviceConnectPrepareStatus, prepareStatus.ToString());
                return prepareStatus;
            }

            return ZALRELIN.Device.DeviceConnectPrepareStatus.License | ZALRELIN.Device.DeviceConnectPrepareStatus.Driver | ZALRELIN.Device.DeviceConnectPrepareStatus.Service | ZALRELIN.Device.DeviceConnectPrepareStatus.IOService;
        }
        /// <summary>
        /// Overload for callers that need only the yes/no answer and discard the flag update.
        /// </summary>
        private bool IsServiceAvailable(string serviceName)
        {
            ZALRELIN.Device.DeviceConnectPrepareStatus prepareStatus = default(ZALRELIN.Device.DeviceConnectPrepareStatus);
            return IsServiceAvailable(serviceName, ref prepareStatus);
        }
        /// <summary>
        /// On Windows a service counts as usable when its start type is neither Disabled nor
        /// Unavailable and its ServiceController status can be read; reading Status throws for an
        /// unknown service, and any exception ends in false. Off Windows the result is always
        /// false.
        /// </summary>
        private bool IsServiceAvailable(string serviceName, ref ZALRELIN.Device.DeviceConnectPrepareStatus prepareStatus)
        {
            if (OSUtils.IsWindows)
            {
                try
                {
                    var startType = ServiceHelper.GetStartType(serviceName);
                    if (startType != ServiceStartType.Disabled
                        && startType != ZALRELIN.Device.Interop.ServiceStartType.Unavailable)
                    {
                        var controller = new ServiceController(serviceName);
                        var serviceStatus = controller.Status;
                        prepareStatus |= ZALRELIN.Device.DeviceConnectPrepareStatus.Service;
                        serviceAvailable = true;
                        return true;
                    }
                }
                catch (System.Exception)
                {
                }
            }
            return false;
        }
        /// <summary>
        /// The base initialization runs first; afterwards the service setup result is returned
        /// without forcing an offline pass.
        /// </summary>
        public override bool DriverInitialize(ZALRELIN.Device.IAsyncTaskExecution parentTask, bool installSuccess)
        {
            base.DriverInitialize(parentTask, installSuccess);

            // Failure is tolerant
            return EnsureAppleService(parentTask, false);
        }

        /// <summary>
        /// Brings a device service up in order: first the listener alone, then the Apple service
        /// with a running check, then the fallback from DeviceListener.StartMyAppleService after
        /// stopping the Apple service. When one is running, the prepare check may run
        /// GetFixOfflineTask, and the listener is then started again.
        /// </summary>
        private bool EnsureAppleService(ZALRELIN.Device.IAsyncTaskExecution task, bool forceFixOffline)
        {
            bool startedNow = false;

            //check running mode
            bool running = DeviceListener.Start();
            // Records which service kind the listener found running, so later decisions compare
            // against the real state.
            runningServiceType = DeviceListener.RunningServiceType;

            if (running == false)
            {
                // Start Apple Device Service
                running = StartAppleService(task, out startedNow);
                if (running == true)
                {
                    runningServiceType = AppleMobileServiceType.ServiceAMDS;

                    // check in thread
                    running = DeviceListener.CheckServiceRunning(task, ref runningServiceType);
                }
            }

            // Start My Apple Device Service
            if (running == false)
            {
                // stop start first
                StopAppleService(task);

                running = DeviceListener.StartMyAppleService(task, ref startedNow);
                if (running == true)
                {
                    runningServiceType = AppleMobileServiceType.ServiceMyAMD;
                }
            }

            if (running)
            {
                // if all service is okay, should stop previous service to unlock file after dirver install
                prepareCheckPassed = ((int)this.ConnectPrepareCheck() & 15) == 15;
                if (!task.IsCancelled && prepareCheckPassed)
                {
                    // GetFixOfflineTask runs only when ServiceAMDS was just started by this call
                    // or when the caller forces it, and the listener is stopped first; a
                    // successful run marks the pair record as handled.
                    if ((startedNow && runningServiceType == AppleMobileServiceType.ServiceAMDS) || forceFixOffline)
                    {
                        DeviceListener.Stop();
                        if (task.ExecuteTask(GetFixOfflineTask(true), 0))
                        {
                            pairRecordFixed = true;
                        }
                    }
                }


                // The listener is restarted after the optional offline pass, and its result
                // becomes both the return value and serviceAvailable.
                running = DeviceListener.Start();
                serviceAvailable = running;
            }
            return running ;
        }

        /// <summary>
        /// Waits the ready.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <param name="expectState">The expected state.</param>
        /// <param name="options">ConnectionOptions options</param>
        /// <returns>
        ///   <c>true</c> if [is ready] [the specified task]; otherwise, <c>false</c>.
        /// </returns>
        override protected bool DoWaitReady(ZALRELIN.Device.IAsyncTaskExecution task, ZALRELIN.Device.WaitReadyState expectState, ZALRELIN.Device.ConnectionOptions options)
        {
            // Cancellation is checked before and after the driver wait and the service setup, so a
            // cancelled task returns false without waiting for arrival.
            if (task.IsCancelled)
            {
                return false;
            }

            //wait sync installing task complete
            base.WaitDriverInstallDone(task);


            // ensure LockdownDService is running
            if (task.IsCancelled) return false;
            EnsureAppleService(task, false);
            if (task.IsCancelled)
            {
                return false;
            }

            bool ready = false;
            // A device in recovery or restore mode is marked Abnormal and never waited on here.
            switch (UsbDeviceInfo.WorkingMode)
            {
                case ZALRELIN.Device.DeviceWorkingMode.Recovery:
                case ZALRELIN.Device.DeviceWorkingMode.Restore:
                    this.Status = ZALRELIN.Device.DeviceConnectionStatus.Abnormal;
                    return false;
                default:
                    break;
            }

            // wait normal 30 Seconds
            int timeout = 30 * 1000;
            // The expected interface is looked up once, and its status is later one of the
            // conditions for forcing the offline pass in the arrival loop.
            var expectInterface = UsbDeviceInfo.FindExpectInterfaceByClass();
            if (expectInterface != null && expectInterface.Status == ZALRELIN.Device.DeviceNodeStatus.OK)
            {
                timeout = 30 * 1000;
            }

            // must subscribe arrive event first to avoid device not arrived but receiving countdown.
            var arriveWait = DeviceListener.AddWait(device.UDID, null, null);
            // Inside the loop, each 30 second timeout without an arrival calls EnsureAppleService
            // again, this time allowing the offline fix. ready is true when the device did arrive.
            while (task.IsCancelled == false && (ready = task.WaitTaskDone(arriveWait, timeout)) == false)
            {
                // check post status that false means post driver will complete noty
                bool checkPostDriver = !task.IsCancelled
                     && pairRecordFixed == false
                     && expectInterface != null
                     && expectInterface.Status == ZALRELIN.Device.DeviceNodeStatus.OK
                     && serviceAvailable
                     && prepareCheckPassed
                     && this.Status != ZALRELIN.Device.DeviceConnectionStatus.Aborting;//PostUI期间，设备被移除，状态变Unknown时，too slow, don't wait
                // trigger post driver if device isn't arrived
                EnsureAppleService(task, checkPostDriver);
            }

            // From this point ready means success: the device arrived and, for the pair states,
            // pairing finished.
            if (task.IsCancelled == false && ready)
            {
                // Connect and Connect_AskingPair finish as soon as the device has arrived; any
                // state not listed here also keeps ready true.
                switch (expectState)
                {
                    case ZALRELIN.Device.WaitReadyState.Connect:
                    case ZALRELIN.Device.WaitReadyState.Connect_AskingPair://pairing must show delay after connect
                        {
                            ready = true;
                            break;
                        }
                    case ZALRELIN.Device.WaitReadyState.Pair:
                    case ZALRELIN.Device.WaitReadyState.Pair_Timeout:
                        {
                            // Clearing pairRecordFixed allows one more DoFixOffline attempt during
                            // this pairing.
                            this.Status = ZALRELIN.Device.DeviceConnectionStatus.Pairing;
                            pairRecordFixed = false;//double install

                            ready = false;
                            // Pairing repeats until it succeeds, the task can no longer continue
                            // or the device leaves; a departure leaves ready false.
                            while (!ready && task.CanContinue && device.IsArrived)
                            {
                                bool paired;
                                // ready can be true while paired is false when WaitPairAccepted
                                // succeeded after a failed pair; only then is a reconnect awaited.
                                ready = TryPairDevice(task, expectState, out paired);
                                if (ready)
                                {

                                    this.Status = ZALRELIN.Device.DeviceConnectionStatus.Connecting;
                                    task.OnStepChanging(EmbeddedStringPool.ReadPrefixedString(117), ZALRELIN.Device.TaskStep.Tip_Connecting);

                                    //wait trust has done
                                    if (!paired)
                                    {
                                        ready = WaitDeviceReconnect(task, arriveWait, options);
                                    }

                                }
                            }

                            if (ready)
                            {
                                this.Status = ZALRELIN.Device.DeviceConnectionStatus.Connecting;
                                task.OnStepChanging(EmbeddedStringPool.ReadPrefixedString(117), ZALRELIN.Device.TaskStep.Tip_Connecting);
                                // Device details are reloaded after pairing, because the device
                                // exposes them only once it trusts this host.
                                UpdateDeviceInfo(task);//refresh from device
                                ready = IsReady();
                            }
                            break;
                        }
                }
            }

            // The arrival wait was registered before the loop and is released on every path that
            // returns normally.
            arriveWait.Dispose();

            return ready;
        }

        /// <summary>
        /// Suppresses all events except connect and disconnect while waiting. Only iOS 7 devices
        /// are actually waited on, and every other version returns true at once.
        /// </summary>
        private bool WaitDeviceReconnect(ZALRELIN.Device.IAsyncTaskExecution task, ZALRELIN.Device.IAsyncTask arriveWait, ZALRELIN.Device.ConnectionOptions options)
        {
            bool result = true;

            // stop trust monitor from normal connection is workajurand
            this.BeginPreventEvents(ZALRELIN.Device.PreventingEvents.All_Exclude_DeviceConnect_Disconnect);

            try
            {
                //workaround for libimobiledevice failed on ios7
                if (device.Info.ProductVersion.Major == 7)
                {
                    int startTicks = Environment.TickCount;
                    // Waits up to 10 seconds, polling each second, for the device to drop off; the
                    // TickCount difference stays correct across wraparound in unchecked int
                    // arithmetic.
                    while (device.IsArrived && Environment.TickCount - startTicks < 10 * 1000)
                    {
                        task.Sleep(1000);
                    }

                    // Then allows up to 20 seconds for the device to arrive again, plus one
                    // settling second after it returns.
                    result = task.WaitTaskDone(arriveWait, 20 * 1000);
                    if (result)
                    {
                        task.Sleep(1000);
                    }
                }
            }
            finally
            {
                // Event suppression ends even if the wait throws.
                this.EndPreventEvents(true);
            }

            return result;
        }

        /// <summary>
        /// Validates an existing pair record or creates one, and for Pair_Timeout also probes the
        /// backup service to detect a locked device. Failures are passed to HandlePairResult and
        /// then to WaitPairAccepted, which blocks until pairing succeeds or the task stops.
        /// </summary>
        private bool TryPairDevice(ZALRELIN.Device.IAsyncTaskExecution task, ZALRELIN.Device.WaitReadyState expectState, out bool paired)
        {
            paired = false;
            if (task.IsCancelled)
            {
                return false;
            }
            //Try to pair record
            LockdownErrorCode errorCode;
            // Both branches disconnect right after the lockdown call, so later probes open their
            // own connections.
            if (device.HavePairedRecord())
            {
                errorCode = device.ValidatePair();
                device.DisConnect();
            }
            else
            {
                errorCode = device.Pair();
                device.DisConnect();
            }
            if (task.IsCancelled)
            {
                return false;
            }
            paired = (errorCode == LockdownErrorCode.Success);
            bool result = paired;

            //Check Wait Agreement Step with EscrowBag
            if (result && expectState == ZALRELIN.Device.WaitReadyState.Pair_Timeout)
            {

                // Only Pair_Timeout adds the backup-service probe; for Pair a successful pair
                // returns immediately.
                errorCode = CheckBackupService(task);

                switch (errorCode)
                {
                    // For a locked device the result becomes whatever WaitDeviceUnlock returns,
                    // which polls until the device reports Success.
                    case LockdownErrorCode.EscrowBag:
                    case LockdownErrorCode.PasswordProtected:
                        {
                            //device is lock
                            result = false;

                            this.Status = ZALRELIN.Device.DeviceConnectionStatus.Pairing_WaitUserUnLockDevice;
                            if (this.TipStatus != ZALRELIN.Device.DeviceConnectionTipStatus.Tip_UserUnLockDevice)
                            {
                                task.OnStepChanging(TipStatus_DeviceUnLockMessage, ZALRELIN.Device.TaskStep.Tip_DeviceUnLock);
                            }


                            result = WaitDeviceUnlock(task, expectState, -1);
                            break;
                        }
                    // result stays true in this case; DoFixOffline runs once, and a failed attempt
                    // only sets a status and tip.
                    case LockdownErrorCode.InvalidRecordAfterAgreed:
                        {
                            if (!pairRecordFixed)
                            {
                                pairRecordFixed = DoFixOffline(task, true);
                                if (!pairRecordFixed)
                                {
                                    this.Status = ZALRELIN.Device.DeviceConnectionStatus.Pairing_DeleteRecordFailure;
                                    if (this.TipStatus != ZALRELIN.Device.DeviceConnectionTipStatus.Tip_DeletePairRecordFailure)
                                    {
                                        task.OnStepChanging(TipStatus_DeletePairedRecordFailMessage, ZALRELIN.Device.TaskStep.Tip_DeletePairRecord);
                                    }
                                }
                            }
                            break;
                        }
                    case LockdownErrorCode.InvalidEscrowBagAfterAgreed:
                        {
                            //invalid escrow bag when updating system version. 
                            //Invalid escrow bag will appear multi-times on different models
                            //will not appear the next time when set new escrow bag file, so only ignore or remove . .

                            device.InvalidEscrowBag();

                            //use the new escrow bag file 
                            errorCode = LockdownErrorCode.InvalidArgument;
                            result = false;
                            break;
                        }
                    case LockdownErrorCode.UserDeniedPairing:
                        {
                            // A denied pairing removes the pair record before waiting for the user
                            // to accept again.
                            device.Unpair();
                            result = false;
                            break;
                        }

                    default:
                        break;
                }
            }

            if (!result)
            {
                HandlePairResult(task, errorCode);
                result = WaitPairAccepted(task, expectState, -1);
            }

            return result;
        }
        /// <summary>
        /// Returns Success without any probe for devices before iOS 7; newer devices report through
        /// the backup service start, and an exception there is logged and rethrown to the caller.
        /// </summary>
        private LockdownErrorCode CheckBackupService(ZALRELIN.Device.IAsyncTaskExecution task)
        {
            var errorCode = LockdownErrorCode.InvalidArgument;

            //Add AMDService after 7.0
            if (device.Info.ProductVersion.Major >= 7)
            {
                try
                {
                    // checking this service is hack of escrow bag
                    using (var backupService = new ZALRELIN.Device.IOS.Protocols.Service(device, ZALRELIN.Device.IOS.Protocols.BackupService.ServiceName))
                    {
                        errorCode = backupService.StartAndReceiveCreateBackupResponse(true, false);
                    }
                }
                catch (Exception ex)
                {
                    Loger.Write("IOSDeviceConnection::DoWaitReady", ex);
                    throw;
                }
            }
            else
            {
                errorCode = LockdownErrorCode.Success;
            }

            return errorCode;
        }
        /// <summary>
        /// Polls the backup service every 250 ms until it reports Success or the task can no longer
        /// continue; any code other than EscrowBag and Success retries silently.
        /// </summary>
        private bool WaitDeviceUnlock(ZALRELIN.Device.IAsyncTaskExecution task, ZALRELIN.Device.WaitReadyState expectState, int timeout)
        {
            var unlocked = false;

            while (!unlocked && task.CanContinue)
            {
                LockdownErrorCode errorCode = CheckBackupService(task);

                switch (errorCode)
                {
                    case LockdownErrorCode.EscrowBag:
                        {
                            //device is lock
                            this.Status = ZALRELIN.Device.DeviceConnectionStatus.Pairing_WaitUserUnLockDevice;
                            if (this.TipStatus != ZALRELIN.Device.DeviceConnectionTipStatus.Tip_UserUnLockDevice)
                            {
                                task.OnStepChanging(TipStatus_DeviceUnLockMessage, ZALRELIN.Device.TaskStep.Tip_DeviceUnLock);
                            }
                            break;
                        }
                }


                unlocked = errorCode == LockdownErrorCode.Success;
                task.Sleep(250);
            }

            return unlocked;
        }


        /// <summary>
        /// Keeps running pairing sessions until one returns Success or the task stops; exceptions
        /// are logged and the loop tries again.
        /// </summary>
        private bool WaitPairAccepted(ZALRELIN.Device.IAsyncTaskExecution task, ZALRELIN.Device.WaitReadyState expectState, int timeout)
        {
            var accepted = false;

            while (!accepted && task.CanContinue)
            {
                try
                {
                    LockdownErrorCode errorCode = PairWithSession(task, expectState);
                    accepted = errorCode == LockdownErrorCode.Success;
                }
                catch (System.Exception ex)
                {
                    Loger.Write(ex);
                }
            }
            return accepted;
        }

        /// <summary>
        /// Within one session, pairing repeats every 250 ms until HandlePairResult accepts the
        /// code. When the device is absent it sleeps 10 ms and returns InvalidArgument, so
        /// WaitPairAccepted loops again.
        /// </summary>
        private LockdownErrorCode PairWithSession(ZALRELIN.Device.IAsyncTaskExecution task, ZALRELIN.Device.WaitReadyState expectState)
        {
            var errorCode = LockdownErrorCode.InvalidArgument;

            if (device.IsArrived)
            {
                using (var session = new ZALRELIN.Device.IOS.Protocols.Session(device.Id))
                {
                    while (errorCode != LockdownErrorCode.Success && task.CanContinue)
                    {
                        errorCode = session.Client.Pair();

                        if (HandlePairResult(task, errorCode))
                        {
                            return errorCode;
                        }
                        task.Sleep(250);
                    }
                }
            }
            else
            {
                task.Sleep(10);
            }

            return errorCode;
        }
        /// <summary>
        /// Maps a pairing code to a status and tip and returns true only when waiting should stop:
        /// for Success and any code not listed. Trust, lock and cancel codes return false so
        /// callers retry.
        /// </summary>
        private bool HandlePairResult(ZALRELIN.Device.IAsyncTaskExecution task, LockdownErrorCode errorCode)
        {
            bool result = false;

            switch (errorCode)
            {
                case ZALRELIN.Device.IOS.Protocols.LockdownErrorCode.PairingDialogResponsePending:
                case ZALRELIN.Device.IOS.Protocols.LockdownErrorCode.UserDeniedPairing:
                case ZALRELIN.Device.IOS.Protocols.LockdownErrorCode.RequestDenied:
                    {
                        this.Status = ZALRELIN.Device.DeviceConnectionStatus.Pairing_WaitUserTrust;
                        if (this.TipStatus != ZALRELIN.Device.DeviceConnectionTipStatus.Tip_UserTrustThisComputer)
                        {
                            task.OnStepChanging(TipStatus_UserTrustThisComputerMessage, ZALRELIN.Device.TaskStep.Tip_UserTrustThisComputer);
                        }
                        break;
                    }
                case ZALRELIN.Device.IOS.Protocols.LockdownErrorCode.EscrowBag:
                case ZALRELIN.Device.IOS.Protocols.LockdownErrorCode.PasswordProtected:
                    {
                        this.Status = ZALRELIN.Device.DeviceConnectionStatus.Pairing_WaitUserUnLockDevice;
                        if (this.TipStatus != ZALRELIN.Device.DeviceConnectionTipStatus.Tip_UserUnLockDevice)
                        {
                            task.OnStepChanging(TipStatus_DeviceUnLockMessage, ZALRELIN.Device.TaskStep.Tip_DeviceUnLock);
                        }
                        break;
                    }

                // Unlike the other cases, the cancel tip is raised every time, with no TipStatus
                // check.
                case ZALRELIN.Device.IOS.Protocols.LockdownErrorCode.UserCanceled:
                    {
                        this.Status = ZALRELIN.Device.DeviceConnectionStatus.Pairing_WaitUserCancelTrust;
                        task.OnStepChanging(TipStatus_UserCancelPairMessage, ZALRELIN.Device.TaskStep.Tip_CancelPair);
                        break;
                    }

                //User trust status management on iOS8 is seriously changed.
                //Notice device after invalid pair by adding GetFixOfflineTask to wait task.
                case ZALRELIN.Device.IOS.Protocols.LockdownErrorCode.InvalidHostID:
                case ZALRELIN.Device.IOS.Protocols.LockdownErrorCode.InvalidRecord:
                    {
                        // InvalidHostID and InvalidRecord run DoFixOffline once; a success, or a
                        // record already handled, falls through to false, so pairing is retried.
                        if (!pairRecordFixed)
                        {
                            pairRecordFixed = DoFixOffline(task, true);
                            if (!pairRecordFixed)
                            {
                                this.Status = ZALRELIN.Device.DeviceConnectionStatus.Pairing_DeleteRecordFailure;
                                if (this.TipStatus != ZALRELIN.Device.DeviceConnectionTipStatus.Tip_DeletePairRecordFailure)
                                {
                                    task.OnStepChanging(TipStatus_DeletePairedRecordFailMessage, ZALRELIN.Device.TaskStep.Tip_DeletePairRecord);
                                }
                                return result;
                            }
                        }

                        break;
                    }

                case ZALRELIN.Device.IOS.Protocols.LockdownErrorCode.Success:
                default:
                    result = true;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Updates the information from the device.
        /// </summary>
        /// <param name="task">The task.</param>
        private void UpdateDeviceInfo(ZALRELIN.Device.IAsyncTaskExecution task)
        {
            // A null task comes from the arrival event and skips the cancellation check.
            if (task == null
                || task.CanContinue)
            {
                var source = device.Info;

                // BeginUpdate and EndUpdate enclose the changes, and the finally block keeps the
                // pair balanced if reading device info throws.
                UsbDeviceInfo.BeginUpdate();
                try
                {
                    var model = source.Model;
                    // Empty model or name values never overwrite what the USB info already holds.
                    if (!string.IsNullOrEmpty(model))
                    {
                        UsbDeviceInfo.Model = model;
                    }

                    // get normal device friendly name
                    var deviceName = device.Info.DeviceName;
                    if (!string.IsNullOrEmpty(deviceName))
                    {
                        UsbDeviceInfo.FriendlyName = deviceName;
                    }

                    // Workaround for iOS device icons.
                    UsbDeviceInfo.AlternateImages = source.GetLargeIconWithColor(UsbDeviceInfo.LargeIcon);
                    UsbDeviceInfo.OSVersion = source.ProductVersion;
                    IsReady();
                }
                finally
                {
                    UsbDeviceInfo.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Re-authorization runs DoFixOffline on every call and does not check pairRecordFixed.
        /// </summary>
        protected override bool DoRetryAuth(ZALRELIN.Device.IAsyncTaskExecution task, object userState)
        {
            // delete the purple pair record pair record first when PurpleComputer is disabled.
            return DoFixOffline(task, true);
        }

        /// <summary>
        /// Tries the default service name, then the alternate, each only if IsServiceAvailable
        /// accepts it; startedNow comes from whichever start ran last.
        /// </summary>
        private bool StartAppleService(ZALRELIN.Device.IAsyncTaskExecution task, out bool startedNow)
        {
            bool running = false;

            startedNow = false;
            if (IsServiceAvailable(defaultServiceName))
            {
                running = task.ExecuteTask(ServiceHelper.StartService(defaultServiceName, out startedNow), 0);
            }

            if (running == false)
            {
                if (IsServiceAvailable(alternateServiceName))
                {
                    running = task.ExecuteTask(ServiceHelper.StartService(alternateServiceName, out startedNow), 0);
                }
            }

            return running;
        }
        /// <summary>
        /// Same default-then-alternate order as StartAppleService; the alternate is tried only if
        /// stopping the default did not succeed.
        /// </summary>
        private bool StopAppleService(ZALRELIN.Device.IAsyncTaskExecution task)
        {
            bool stopped = false;

            bool stoppedNow;
            if (IsServiceAvailable(defaultServiceName))
            {
                stopped = task.ExecuteTask(ServiceHelper.StopService(defaultServiceName, out stoppedNow), 0);
            }

            if (!stopped)
            {
                if (IsServiceAvailable(alternateServiceName))
                {
                    stopped = task.ExecuteTask(ServiceHelper.StopService(alternateServiceName, out stoppedNow), 0);
                }
            }

            return stopped;
        }

        /// <summary>
        /// Disconnects this instance.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <param name="userState">User state.</param>
        /// <returns></returns>
        override protected bool DoDisConnect(ZALRELIN.Device.IAsyncTaskExecution task, object userState)
        {
            // A local copy is used so the null check and the disconnect see the same reference.
            var currentDevice = device;
            if (currentDevice != null)
            {
                currentDevice.DisConnect();
            }
            return base.DoDisConnect(task, userState);
        }

        private void SetDeviceUnArrived()
        {
            // set device unarrived for resue device.
            device.SetUnArrived();
        }

        protected override bool DoEject(ZALRELIN.Device.IAsyncTaskExecution task, ZALRELIN.Device.EjectDeviceOptions options)
        {
            return base.DoEject(task, options);
        }


        /// <summary>
        /// Does the shutdown.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <param name="kind">The DeviceShutdownKind.</param>
        /// <returns></returns>
        override protected bool DoShutdown(ZALRELIN.Device.IAsyncTaskExecution task, ZALRELIN.Device.DeviceShutdownKind kind)
        {
            // eta reboot event
            if (this.CheckAndRecordRebootNotPreventing(kind))
            {
                // The shutdown task is handed to the parent task after the reboot check; if that
                // check fails, nothing runs and false is returned.
                var shutdownTask = new ShutdownTask(this, kind);
                return task.ExecuteTask(shutdownTask, 1);//life time longer than this method.
            }

            return false;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the mobile device.
        /// </summary>
        /// <value>The mobile device.</value>
        public ZALRELIN.Device.IOS.Protocols.AMDevice BaseDevice
        {
            // ShutdownTask reads this handle to open sessions and services on the device.
            get { return device; }
        }

        /// <summary>
        /// Exposes the base connection's DeviceInfo under a USB-specific name used throughout this
        /// class and ShutdownTask.
        /// </summary>
        public ZALRELIN.Device.USBDeviceBaseInfo UsbDeviceInfo
        {
            get { return DeviceInfo; }
        }
        #endregion
    }
}
