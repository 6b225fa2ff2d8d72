/*
 * Specializes the USB connection with a prepare check that builds status flags from the expected
 * interface and node states, and a wait-ready that polls the device node while driver installs are
 * pending.
 */
namespace App.DeviceLink
{
    using ZALRELIN.Device;
    using ZALRELIN.Device.Connection;

    internal class UsbDeviceConnector : USBDeviceConnection
    {
        public UsbDeviceConnector(USBDeviceBaseInfo info) : base(info)
        {
        }

        public override DeviceConnectPrepareStatus ConnectPrepareCheck()
        {
            // Only Normal mode inspects the device; any other mode reports All.
            if (base.Mode == DeviceConnectionMode.Normal)
            {
                DeviceConnectPrepareStatus status = DeviceConnectPrepareStatus.None;

                IDeviceNodeInfo expectInterface = base.DeviceInfo.FindExpectInterface();
                if (expectInterface != null)
                {
                    status |= DeviceConnectPrepareStatus.DeviceInfo;

                    // Driver is set only when both the device node and the expected interface
                    // report OK.
                    if ((base.DeviceInfo.DeviceNode.Status == DeviceNodeStatus.OK) && (expectInterface.Status == DeviceNodeStatus.OK))
                    {
                        status |= DeviceConnectPrepareStatus.Driver;
                    }
                }

                status |= DeviceConnectPrepareStatus.ConnectMonitor;

                status |= DeviceConnectPrepareStatus.MonitorEvent;
                return status;
            }
            return DeviceConnectPrepareStatus.All;
        }

        protected override bool DoWaitReady(IAsyncTaskExecution task, WaitReadyState expectState, ConnectionOptions options)
        {
            IDeviceNodeInfo node = base.DeviceInfo.DeviceNode;

            while (node.Status != DeviceNodeStatus.OK)
            {
                // Leaves the loop once no install is running, one outlasts 500 ms, or the task is
                // cancelled.
                if (!base.WaitForPendingInstallEvents(task, 500)) { break; }

                task.Sleep(10);
            }

            return (node.Status == DeviceNodeStatus.OK);

        }
    }
}
