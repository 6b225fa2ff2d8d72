using ZALRELIN.Device;
using ZALRELIN.Device.Android;

namespace App.Sms
{
    /// <summary>
    /// Connects to the agent without adb, straight on the phone's address: the session first, then the phone's
    /// device and storage info, as AndroidDeviceConnectTask does after its port forward.
    /// </summary>
    internal class DaemonConnectTask : AsyncTask
    {
        private AndroidDevice device;
        private IAndroidDeviceConnection connection;
        private DeviceConnectionStatus status;

        public DaemonConnectTask(AndroidDevice device, IAndroidDeviceConnection connection)
        {
            this.device = device;
            this.connection = connection;
            this.status = connection.Status;
        }

        public DeviceConnectionStatus CurrentStatus
        {
            get { return this.status; }
        }

        protected override bool OnWork(object workUserState)
        {
            if (!this.device.SessionMgr.ForwardDefault(this, this.connection.DeviceInfo.Address))
            {
                return false;
            }
            if (ExecuteTask(this.device.DeviceInfo.Load(null, null), 0.0) && ExecuteTask(this.device.StorageInfos.Load(null, null), 0.0))
            {
                this.status = DeviceConnectionStatus.Ready;
                return true;
            }
            return false;
        }
    }
}
