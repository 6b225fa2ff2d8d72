using System;
using MobileTrans.UI;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.SEAndroid;

namespace ZALRELIN.Control.SE
{
    /// <summary>
    /// The erase mode's controller. MainController makes one when the user asks to erase the source phone, and
    /// only for a registered user. The phone is erased through the IWipeManager that its connection serves
    /// (for an Android phone, SEAndroidDevice registers it); every step's state and progress goes to the
    /// native window under the erase's task id. The last step resets the phone to its factory settings: the
    /// phone restarts, and the erase ends when MainController hands the phone back (SEControl_WipingDeviceConnect).
    /// </summary>
    public class SEControl : IDisposable
    {
        /// <summary>
        /// Everything a full erase clears: the user's apps, music and videos, pictures, the free space, and the
        /// phone's own data with the factory reset.
        /// </summary>
        private const WipeCategory FullWipe = WipeCategory.Sms | WipeCategory.Music | WipeCategory.Image | WipeCategory.Other | WipeCategory.Program;

        /// <summary>
        /// The native window's id of this erase's task.
        /// </summary>
        public int eraseTaskID;

        private IMobileDevice device;
        private Transface transUI;
        private WipeLevel level;
        private SEAndroidDevice seDevice;
        private IAsyncTask wipeTask;
        private WipeStep currentStep;
        // From prepareWipeData until the erase ends, is closed or loses its phone.
        private volatile bool active;
        // From the start of the wipe until the phone is back from its reset, or the wipe failed or stopped.
        private volatile bool wiping;
        // The wipe's steps are done and the phone is restarting.
        private volatile bool restarting;

        /// <summary>
        /// The phone to erase (again after it came back during its erase), the window and the level.
        /// </summary>
        public void SEControl_setPara(IMobileDevice device, Transface transUI, WipeLevel level)
        {
            this.device = device;
            this.transUI = transUI;
            this.level = level;
            if (device is AndroidDevice)
            {
                if (seDevice == null)
                {
                    seDevice = new SEAndroidDevice(device);
                }
                else
                {
                    seDevice.Device = device;
                }
            }
        }

        /// <summary>
        /// Asks the user to confirm the erase.
        /// </summary>
        public void prepareWipeData()
        {
            active = true;
            transUI.openConfirmWipeWindow();
        }

        /// <summary>
        /// The user confirmed: the erase starts. A phone whose connection serves no wipe manager can't be
        /// erased, and its erase fails at once.
        /// </summary>
        public void SEControl_WipeData(object sender, EventArgs e)
        {
            transUI.openWipeWindowforSE();
            currentStep = WipeStep.Sms;
            IWipeManager wipeManager = device == null ? null : device.Connection.GetService(typeof(IWipeManager)) as IWipeManager;
            if (wipeManager == null)
            {
                active = false;
                Report(currentStep, WipeStatus.kWipeStatus_Failed, 0);
                return;
            }
            wiping = true;
            restarting = false;
            IAsyncTask task = wipeManager.FullWipe(level, FullWipe, OnWipeCompleted, OnWipeStepChanged, null);
            task.AsyncProgressChanged += OnWipeProgress;
            wipeTask = task;
        }

        /// <summary>
        /// The phone came back while it was being erased: after its factory reset, the erase is done.
        /// </summary>
        public void SEControl_WipingDeviceConnect(object sender, EventArgs e)
        {
            if (wiping && restarting)
            {
                wiping = restarting = active = false;
                Report(WipeStep.Recover, WipeStatus.kWipeStatus_Success, 100);
            }
        }

        /// <summary>
        /// True while the phone is being erased, its restart after the factory reset included.
        /// </summary>
        public bool getDeviceisWipeState()
        {
            return wiping;
        }

        /// <summary>
        /// A phone left: when it is the erase's phone, the erase stops and the window is told.
        /// </summary>
        public void deviceDisConnectWhenWipe()
        {
            if (active && device != null && !device.Connection.IsOnline)
            {
                Stop();
                transUI.deviceDisConnectForSE();
            }
        }

        /// <summary>
        /// The user closed the erase: a running wipe stops after its current step.
        /// </summary>
        public void ForceClose()
        {
            Stop();
            transUI.CloseWipeWindow();
        }

        public void Dispose()
        {
            Stop();
            if (seDevice != null)
            {
                seDevice.Dispose();
                seDevice = null;
            }
        }

        private void Stop()
        {
            active = wiping = restarting = false;
            IAsyncTask task = wipeTask;
            if (task != null && !task.IsCompleted)
            {
                task.Cancel();
            }
        }

        private void OnWipeStepChanged(object sender, WipeStepChangedEventArgs e)
        {
            if (e.OldStep != e.NewStep)
            {
                Report(e.OldStep, WipeStatus.kWipeStatus_Success, 100);
            }
            currentStep = e.NewStep;
            Report(currentStep, WipeStatus.kWipeStatus_Wiping, 0);
        }

        private void OnWipeProgress(object sender, IProgressChangedEventArgs e)
        {
            if (wiping)
            {
                Report(currentStep, WipeStatus.kWipeStatus_Wiping, e.ProgressPercentage);
            }
        }

        private void OnWipeCompleted(object sender, SyncCompletedEventArgs e)
        {
            // A wipe that was stopped reports nothing more.
            if (!wiping)
            {
                return;
            }
            if (e.Result == SyncResult.Success)
            {
                restarting = true;
                Report(currentStep, WipeStatus.kWipeStatus_Wait, 100);
                transUI.wipeDeviceWillRestartForSE();
            }
            else
            {
                Report(currentStep, WipeStatus.kWipeStatus_Failed, 0);
                wiping = active = false;
            }
        }

        private void Report(WipeStep step, WipeStatus status, int progress)
        {
            transUI.transferTaskForSE((int)step, status, progress, eraseTaskID);
        }
    }
}
