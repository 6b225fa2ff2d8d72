using System.Diagnostics;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.MtpPlatform;

namespace MtpConnection
{
  internal class MtpDeviceConnection : USBDeviceConnection
  {
    private MtpDevice _device;

    public MtpDeviceConnection(USBDeviceBaseInfo usbBaseInfo)
      : base(usbBaseInfo)
    {
    }

    /// <summary>
    /// Either connection mode reports Busying here.
    /// </summary>
    public override DeviceConnectPrepareStatus ConnectPrepareCheck()
    {
      DeviceConnectPrepareStatus status;
      if (Mode == DeviceConnectionMode.MTP)
        status = DeviceConnectPrepareStatus.Busying;
      else
        status = DeviceConnectPrepareStatus.Busying;
      return status;
    }

    protected override bool DoWaitReady(IAsyncTaskExecution task, WaitReadyState expectState, ConnectionOptions options)
    {
      bool ready = true;
      IDeviceNodeInfo nodeInfo = base.DeviceInfo.DeviceNode;

      // Poll every 10 ms while the node's status is not yet OK and pending install events finish
      // within 60000 ms each. If that wait returns false, the loop ends even though the node may
      // still not be OK.
      while ((nodeInfo.Status != DeviceNodeStatus.OK) && WaitForPendingInstallEvents(task, 60000))
      {
        task.Sleep(10);
      }

      Loger.WriteLine(string.Format(StringResources.DecodeString(1), nodeInfo.WpdId, nodeInfo.PID, nodeInfo.VID, nodeInfo.Address), LogLevel.Devices);

      // The second argument is passed as 5. A null result means the device could not be opened and
      // is reported as removed.
      _device = MtpDeviceManager.GetMtpDeviceByID(nodeInfo.WpdId, 5);
      if (_device == null)
      {
        ready = false;
        this.Status = DeviceConnectionStatus.DeviceRemoved;
        Trace.WriteLine(string.Format(StringResources.DecodeString(131)));
      }
      else
      {
        // A locked screen makes ready false, which routes into the unlock wait below.
        if (_device.IsLockScreen)
        {
          ready = false;
          this.Status = DeviceConnectionStatus.DeviceLocked;
          task.OnStepChanging(StringResources.DecodeString(206), TaskStep.SonyErricsson_DeviceLocked);
          Trace.WriteLine(string.Format(StringResources.DecodeString(227)));
        }
        else
        {
          // An unlocked device is closed at once, ready stays true, and the unlock wait is skipped.
          _device.CloseDevice();
          this.Status = DeviceConnectionStatus.Disconnected;
        }
        if (!ready)
        {
          // This only returns false if the task is cancelled while the device is still locked.
          ready = DoWaitWPReady(task, expectState, -1);
          if (ready)
          {
            _device.CloseDevice();
            this.Status = DeviceConnectionStatus.Disconnected;
          }
        }
        // The handle is dropped on every path, so each DoWaitReady call opens the device afresh.
        _device = null;
      }
      return ready;
    }
    private bool DoWaitWPReady(IAsyncTaskExecution task, WaitReadyState state, int timeout)
    {
      bool unlocked = false;

      // Poll every 250 ms and repeat the locked step each time until unlocked or cancelled. The
      // timeout argument is not read.
      while (!unlocked && !task.IsCancelled)
      {
        if (_device.IsLockScreen)
        {
          task.Sleep(250);
          task.OnStepChanging(StringResources.DecodeString(206), TaskStep.SonyErricsson_DeviceLocked);
        }
        else
        {
          unlocked = true;
        }
      }
      return unlocked;
    }
  }
}
