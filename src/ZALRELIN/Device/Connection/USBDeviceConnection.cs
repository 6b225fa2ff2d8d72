using System;

namespace ZALRELIN.Device.Connection
{
    /// <summary>
    /// A connection to a device on the USB bus. Its prepare step waits for a running driver install
    /// and initializes the driver; the kinds of device add their own wait-ready.
    /// </summary>
    public class USBDeviceConnection : DeviceConnection, IUSBDeviceConnection
    {
        public USBDeviceConnection(USBDeviceBaseInfo deviceInfo)
            : base(deviceInfo, DeviceConnectionMode.USB)
        {
        }

        public new USBDeviceBaseInfo DeviceInfo
        {
            get { return (USBDeviceBaseInfo)base.DeviceInfo; }
        }

        IUSBDeviceBaseInfo IUSBDeviceConnection.DeviceInfo
        {
            get { return DeviceInfo; }
        }

        public USBDeviceBaseInfo UsbDeviceInfo
        {
            get { return DeviceInfo; }
        }

        protected override bool DoPrepare(IAsyncTaskExecution task, DeviceConnectPrepareStatus prepareStatus)
        {
            return DriverInitialize(task, WaitDriverInstallDone(task));
        }

        /// <summary>
        /// Called once the driver is installed (installSuccess) or was not: reads the device's
        /// nodes again, so that the interfaces the driver brought are seen.
        /// </summary>
        public virtual bool DriverInitialize(IAsyncTaskExecution parentTask, bool installSuccess)
        {
            DeviceInfo.Refresh();
            return installSuccess;
        }

        /// <summary>
        /// Waits while the device's driver is being installed; false when that install failed or the task was cancelled.
        /// </summary>
        protected bool WaitDriverInstallDone(IAsyncTaskExecution task)
        {
            while (DeviceInfo.DriverInstallState == DeviceDriverInstallState.Installing && !task.IsCancelled)
            {
                task.Sleep(200);
            }
            return !task.IsCancelled && DeviceInfo.DriverInstallState != DeviceDriverInstallState.FailedInstall;
        }

        /// <summary>
        /// Waits up to millisecondsTimeout for a running driver install to end, then reads the device
        /// node again. True when there was one and it ended, so that it is worth looking at the node
        /// again; false when none was running, it did not end in time, or the task was cancelled.
        /// </summary>
        protected bool WaitForPendingInstallEvents(IAsyncTaskExecution task, int millisecondsTimeout)
        {
            if (DeviceInfo.DriverInstallState != DeviceDriverInstallState.Installing)
            {
                return false;
            }
            int start = Environment.TickCount;
            while (DeviceInfo.DriverInstallState == DeviceDriverInstallState.Installing && !task.IsCancelled
                && Environment.TickCount - start < millisecondsTimeout)
            {
                task.Sleep(50);
            }
            DeviceInfo.DeviceNode.Refresh(false);
            return !task.IsCancelled && DeviceInfo.DriverInstallState != DeviceDriverInstallState.Installing;
        }

        /// <summary>
        /// A task, not started, that repairs a device that stays offline.
        /// </summary>
        public IAsyncTask GetFixOfflineTask(bool blockEvents)
        {
            return new AsyncTask("FixOffline", (t, arg) => DoFixOffline(t, blockEvents), null, null, null);
        }

        public IAsyncTask FixOffline(bool blockEvents)
        {
            AsyncTask task = (AsyncTask)GetFixOfflineTask(blockEvents);
            task.Start();
            return task;
        }

        /// <summary>
        /// Restarts the device's USB node. With blockEvents, the device's leaving and coming back
        /// raise no events meanwhile.
        /// </summary>
        protected virtual bool DoFixOffline(IAsyncTaskExecution task, bool blockEvents)
        {
            if (blockEvents)
            {
                BeginPreventEvents(PreventingEvents.All);
            }
            try
            {
                return task.ExecuteTask(DeviceInfo.DeviceNode.ChangeState(DeviceNodeStateChange.Restart));
            }
            finally
            {
                if (blockEvents)
                {
                    EndPreventEvents(false);
                }
            }
        }

        protected override bool DoEject(IAsyncTaskExecution task, EjectDeviceOptions options)
        {
            return DeviceInfo.DeviceNode.Eject(options);
        }
    }
}
