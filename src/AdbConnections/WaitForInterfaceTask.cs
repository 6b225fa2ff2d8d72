/*
 * Waits, as a cancellable task, until the USB device exposes its expected interface, and returns
 * true once it does.
 */
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.Interop;

namespace AdbConnections
{
    class WaitForInterfaceTask : AsyncTask
    {
        private AdbUsbConnection connection;
        public WaitForInterfaceTask(AdbUsbConnection connection)
        {
            this.connection = connection;
        }

        protected override bool OnWork(object workUserState)
        {
            USBDeviceBaseInfo deviceInfo = this.connection.UsbDeviceInfo;
            // If an interface is already present, the task returns true at once without changing
            // status or sleeping.
            bool ok = deviceInfo.ContainsExpertInterface();

            if (!ok)
            {
                connection.Status = DeviceConnectionStatus.WaitingDevice;
                bool ejected = false;

                // Polls every 200 ms until an interface appears, the connection status becomes
                // Disconnected, or the task is cancelled. The USB storage eject happens only once,
                // on the first failed poll.
                while (connection.Status != DeviceConnectionStatus.Disconnected && !IsCancelled)
                {
                    ok = deviceInfo.ContainsExpertInterface() || deviceInfo.FindExpectInterface() != null;
                    if (ok)
                        break;

                    if (connection.TipStatus != DeviceConnectionTipStatus.WaitingDriverInitialize)
                        OnStepChanging(Resources.Label_WaitDeviceSystemIdle, TaskStep.EnsureConnection);

                    if (!ejected)
                    {
                        ejected = true;
                        deviceInfo.DeviceNode.EjectUsbStor();
                    }

                    Sleep(200);
                }

                if (ok)
                {
                    // After success the status becomes Connecting, and a 3-second pause follows
                    // before returning true.
                    connection.Status = DeviceConnectionStatus.Connecting;
                    Sleep(3000);
                }
            }

            return ok;
        }
    }

}
