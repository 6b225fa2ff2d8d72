using System;
using System.ComponentModel;
using App.Embedded;
using MonoMac.AppKit;
using MonoMac.Foundation;
using MobileTrans;
using MobileTrans.UI;
using ZALRELIN.Device;
using ZALRELIN.Device.Management;

namespace ZALRELIN.Control
{
    /// <summary>
    /// One phone slot of the connect window, the source or the destination. It connects the phone put
    /// in it, shows the connection in its slot of the native window, and tells MainController when the
    /// phone is connected (DeviceLoaded) or lost (DeviceDisConnected).
    /// </summary>
    public class DeviceConnectController : NSObject, IConnectControl
    {
        public Transface transUI;

        /// <summary>The slot this controller shows its phone in; a flip swaps it.</summary>
        public DeviceTypes deviceType;

        IMobileDevice device;
        IAsyncTask connectTask;
        ConnectionPageType currentPage = ConnectionPageType.Welcome;
        MobileState state = MobileState.kMobileState_Welcome;
        bool needShowAgain;

        public event EventHandler DeviceChanged;

        public event EventHandler DeviceLoaded;

        public event EventHandler DeviceDisConnected;

        public DeviceTypes DeviceType
        {
            get { return deviceType; }
            set { deviceType = value; }
        }

        public ConnectionPageType CurrentPage
        {
            get { return currentPage; }
            set { currentPage = value; }
        }

        /// <summary>
        /// True while this slot's phone waits for USB debugging to be turned on, the tip that
        /// MainController.androidUSBDebugShowAgain answers.
        /// </summary>
        public bool ifNeedShowAgain
        {
            get { return needShowAgain; }
        }

        /// <summary>
        /// The phone in this slot. A phone put in is connected at once; an empty slot shows its welcome page.
        /// </summary>
        public IMobileDevice Device
        {
            get { return device; }
            set
            {
                if (device == value)
                {
                    return;
                }
                if (device != null)
                {
                    CancelCurTask();
                    var events = device.Connection as IDeviceConnectionEvents;
                    if (events != null)
                    {
                        events.DisConnected -= OnDisConnected;
                    }
                }
                device = value;
                needShowAgain = false;
                currentPage = ConnectionPageType.Welcome;
                if (device == null)
                {
                    ShowState(MobileState.kMobileState_Welcome);
                }
                else
                {
                    var events = device.Connection as IDeviceConnectionEvents;
                    if (events != null)
                    {
                        events.DisConnected += OnDisConnected;
                    }
                    TryConnectDevice();
                }
                Raise(DeviceChanged);
            }
        }

        MobileIdentifier Slot
        {
            get { return (MobileIdentifier)deviceType; }
        }

        /// <summary>
        /// Connects this slot's phone, or shows it at once when it is connected already.
        /// </summary>
        public void TryConnectDevice()
        {
            IMobileDevice target = device;
            if (target == null)
            {
                return;
            }
            if (target.Connection.Status == DeviceConnectionStatus.Connected)
            {
                OnConnected(target);
                return;
            }
            ShowState(MobileState.kMobileState_Connecting);
            IAsyncTask task = target.Connection.BeginConnect(OnConnectCompleted, target);
            if (task != null)
            {
                connectTask = task;
                task.ProgressChanged += OnConnectProgressChanged;
            }
        }

        /// <summary>
        /// Connects again once the user has turned USB debugging on.
        /// </summary>
        public void reConnectDevice()
        {
            needShowAgain = false;
            TryConnectDevice();
        }

        /// <summary>
        /// Stops the connect that is running; it then ends as failed.
        /// </summary>
        public void CancelCurTask()
        {
            IAsyncTask task = connectTask;
            if (device != null && task != null && !task.IsCompleted)
            {
                device.Connection.CancelConnect();
            }
        }

        /// <summary>
        /// Shows this slot's phone again, in the slot deviceType now names.
        /// </summary>
        public void RefreshUI()
        {
            if (device != null && (state == MobileState.kMobileState_ConnectSucceed || state == MobileState.kMobileState_WinPhone))
            {
                transUI.ChangeMobileName(Slot, device.DeviceInfo.DisplayName ?? string.Empty);
            }
            ShowState(state);
        }

        /// <summary>
        /// Puts the next connected phone that is in neither slot into this one.
        /// </summary>
        public void SwitchToAnotherDevice(IMobileDevice sourceDevice, IMobileDevice destDevice)
        {
            var devices = DeviceManager.Devices;
            int start = devices.IndexOf(device);
            for (int i = 1; i <= devices.Count; i++)
            {
                IMobileDevice other = devices[(start + i + devices.Count) % devices.Count];
                if (other != sourceDevice && other != destDevice && other.DeviceInfo.OSPlatform != PlatformKind.BlackBerry)
                {
                    Device = other;
                    return;
                }
            }
        }

        void OnConnectProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (sender == connectTask)
            {
                transUI.ChangeMobileConnectProgress(Slot, e.ProgressPercentage / 100f);
            }
        }

        void OnConnectCompleted(object sender, SyncCompletedEventArgs e)
        {
            var target = e.UserState as IMobileDevice;
            // A phone taken out of the slot meanwhile is no longer shown.
            if (target == null || target != device)
            {
                return;
            }
            IDeviceConnection connection = target.Connection;
            if (connection.Status == DeviceConnectionStatus.Connected)
            {
                OnConnected(target);
                return;
            }
            currentPage = ConnectionPageType.Welcome;
            ShowState(MobileState.kMobileState_ConnectFailed);
            if (connection.TipStatus == DeviceConnectionTipStatus.Cancelled || target.DeviceInfo.OSPlatform != PlatformKind.Android)
            {
                return;
            }
            // What the Android phone still waits for: the user's consent to this computer, USB debugging,
            // or the cable plugged in again.
            switch (connection.Status)
            {
                case DeviceConnectionStatus.Unauthorized:
                    ShowTip(transUI.AndroidAuthorizeTipWindow);
                    break;
                case DeviceConnectionStatus.WaitingConnect:
                    needShowAgain = true;
                    ShowTip(transUI.USBDebugTipWindow);
                    break;
                case DeviceConnectionStatus.AdbLost:
                    ShowTip(transUI.AndroidReconnectTipWindow);
                    break;
            }
        }

        void OnConnected(IMobileDevice target)
        {
            IDeviceConnection connection = target.Connection;
            if (connection.Mode == DeviceConnectionMode.USB)
            {
                connection.TipStatus = DeviceConnectionTipStatus.NormalUSBConnected;
            }
            bool winphone = target.DeviceInfo.OSPlatform == PlatformKind.Windows;
            currentPage = winphone ? ConnectionPageType.winphone : ConnectionPageType.Info;
            transUI.ChangeMobileName(Slot, target.DeviceInfo.DisplayName ?? string.Empty);
            ShowState(winphone ? MobileState.kMobileState_WinPhone : MobileState.kMobileState_ConnectSucceed);
            Raise(DeviceLoaded);
        }

        void OnDisConnected(object sender, EventArgs e)
        {
            if (device == null || sender != device.Connection)
            {
                return;
            }
            currentPage = ConnectionPageType.Welcome;
            ShowState(MobileState.kMobileState_ConnectFailed);
            Raise(DeviceDisConnected);
        }

        void ShowState(MobileState newState)
        {
            state = newState;
            if (transUI != null)
            {
                transUI.ChangeMobileState(Slot, newState);
            }
        }

        /// <summary>
        /// A tip window as a sheet on the connect window; MainController ends it when it closes.
        /// </summary>
        void ShowTip(NSWindow window)
        {
            BeginInvokeOnMainThread(delegate
            {
                TransferUIUtil.SharedInstance().DocWindow = transUI.ConnectWindow;
                TransferUIUtil.SharedInstance().ShowWindowSelector(window);
            });
        }

        void Raise(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
