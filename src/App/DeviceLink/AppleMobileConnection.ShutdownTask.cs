/*
 * Carries out a shutdown, reboot or recovery switch for an Apple mobile device as an asynchronous
 * task that the connection's DoShutdown queues. OnWork first asks the owning connection for
 * permission through OnShutdowning, then chooses a path from the device's current working mode. In
 * normal mode, a lockdown session handles the recovery request and the diagnostics relay service
 * handles power-off and restart. In restore mode, only a recovery request is served, through the
 * recovery-mode interop calls. A refused shutdown cancels the task.
 */
using System.Linq;

using ZALRELIN.Device.IOS.Interop;
using ZALRELIN.Serialization;
using ZALRELIN.Device.IOS.Protocols;


namespace App.DeviceLink
{
    internal partial class AppleMobileConnection
    {
        /// <summary>
        /// Shuts down, restarts or switches the mode of the device.
        /// </summary>
        public class ShutdownTask : ZALRELIN.Device.AsyncTask
        {
            /// <summary>
            /// The owning connection supplies the device handle, the USB info with its working
            /// mode, and the OnShutdowning and DoEject hooks; kind selects which action OnWork
            /// performs.
            /// </summary>
            private AppleMobileConnection connection;
            private ZALRELIN.Device.DeviceShutdownKind kind;

            public ShutdownTask(AppleMobileConnection connection, ZALRELIN.Device.DeviceShutdownKind kind)
            {
                this.connection = connection;
                this.kind = kind;
            }

            /// <summary>
            /// result starts false and stays false on every path that never reaches a successful
            /// device call, such as a device that is not arrived, an unhandled kind, or a relay
            /// service that fails to start.
            /// </summary>
            protected override bool OnWork(object workUserState)
            {
                NSDictionary response = null;
                bool result = false;

                var info = connection.UsbDeviceInfo;
                // When the connection refuses the shutdown, nothing is sent to the device and the
                // else branch cancels the task.
                if (connection.OnShutdowning(kind))
                {
                    switch (info.WorkingMode)
                    {
                        case ZALRELIN.Device.DeviceWorkingMode.Normal:
                            {
                                var device = connection.BaseDevice;
                                // In normal mode the device must be present; otherwise the switch
                                // is skipped and false is returned.
                                if (device.IsArrived)
                                {
                                    switch (kind)
                                    {
                                        case ZALRELIN.Device.DeviceShutdownKind.Recovery:
                                            {
                                                // ZH: 使用USB命令使iPhone从正常模式切换至恢复模式
                                                // USB mode: make iPhone switch from normal mode to recovery mode
                                                using (var session = device.NewSession)
                                                {
                                                    // The session is disposed before returning, and the
                                                    // task counts as successful only when the lockdown
                                                    // client reports Success.
                                                    result = session.Client.EnterRecovery() == ZALRELIN.Device.IOS.Protocols.LockdownErrorCode.Success;
                                                }

                                                return result;
                                            }
                                        case ZALRELIN.Device.DeviceShutdownKind.PowerOff:
                                        case ZALRELIN.Device.DeviceShutdownKind.Reboot:
                                            {
                                                // PowerOff and Reboot share this relay path; the
                                                // only difference is the Request value, "Sleep" or
                                                // "Restart".
                                                var relayService = new ZALRELIN.Device.IOS.Protocols.Service(device, "com.apple.mobile.diagnostics_relay");
                                                try
                                                {
                                                    if (relayService.Start())
                                                    {
                                                        var shutDownCommandPlist = new NSDictionary();
                                                        if (kind == ZALRELIN.Device.DeviceShutdownKind.PowerOff)
                                                        {
                                                            shutDownCommandPlist.Add("Request", "Sleep");
                                                        }
                                                        else
                                                        {
                                                            shutDownCommandPlist.Add("Request", "Restart");
                                                        }
                                                        // The request is sent as an XML property list, and a
                                                        // failed send leaves result false so that no eject
                                                        // or wait follows.
                                                        result = relayService.SendPacket(shutDownCommandPlist, ZALRELIN.Serialization.NSPropertyListFormat.XML);

                                                        if (result)
                                                        {
                                                            // When no reply packet can be read, result keeps the
                                                            // successful send outcome; when a reply arrives, it
                                                            // must be non-null and carry Status "Success".
                                                            if (relayService.ReceivePacket(out response))
                                                            {
                                                                result = response != null
                                                                    && response.TryGetString("Status") == "Success";
                                                            }
                                                        }

                                                        // Only an accepted request leads to the eject with
                                                        // EnsureUnplugged.
                                                        if (result)
                                                        {
                                                            // wait for the device to go away
                                                            connection.DoEject(this, ZALRELIN.Device.EjectDeviceOptions.EnsureUnplugged);

                                                            if (kind == ZALRELIN.Device.DeviceShutdownKind.PowerOff)
                                                            {
                                                                int polls = 0;

                                                                // Power-off polls at most 120 times at 500 ms, so up
                                                                // to 60 seconds, and stops early on cancellation or
                                                                // when the device leaves; reaching the limit does
                                                                // not change result.
                                                                while (!IsCancelled && device.IsArrived && polls < 120)
                                                                {
                                                                    Sleep(500);
                                                                    polls++;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                finally
                                                {
                                                    // Runs even when starting, sending or receiving
                                                    // throws, so the relay service is always released.
                                                    if (relayService != null)
                                                    {
                                                        relayService.Dispose();
                                                    }
                                                }
                                                break;
                                            }
                                        default:
                                            break;
                                    }
                                }

                                break;
                            }
                        case ZALRELIN.Device.DeviceWorkingMode.Recovery:
                            {
                                // Any shutdown kind requested while the device is in recovery mode
                                // throws an invalid-operation error instead of returning false.
                                throw new ZALRELIN.Device.MobileInvalidOperationException(ZALRELIN.Device.DeviceErrorCode.InvalidOperation, 0);
                            }
                        case ZALRELIN.Device.DeviceWorkingMode.Restore:
                            {
                                // In restore mode only a Recovery request does anything; every
                                // other kind returns false.
                                if (kind == ZALRELIN.Device.DeviceShutdownKind.Recovery)
                                {
                                    // make device autoboot switch to normal from restore.
                                    var devicePath = connection.UsbDeviceInfo.DeviceNode.DevicePath;
                                    // If the recovery-mode device cannot be opened, result stays
                                    // false.
                                    var recoveryDevice = AppleMobileDevice.OpenRecoveryModeDevice(devicePath);
                                    if (recoveryDevice != null)
                                    {
                                        result = AppleMobileDevice.AMRecoveryModeDeviceSetAutoBoot(recoveryDevice, true);
                                        if (result)
                                        {
                                            // The reboot is attempted only after autoboot was set,
                                            // and Close is then called whichever way the two calls
                                            // returned.
                                            result = AppleMobileDevice.AMRecoveryModeDeviceReboot(recoveryDevice);
                                        }
                                        recoveryDevice.Close();
                                    }
                                }

                                return result;
                            }
                        default:
                            break;
                    }
                }
                else
                {
                    // A refused shutdown cancels this task, and OnWork still returns false.
                    Cancel();//cancel current all task if shutdown failure.
                }

                return result;
            }
        }
    }
}
