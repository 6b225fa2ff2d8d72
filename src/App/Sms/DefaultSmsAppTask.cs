/*
 * Background task that makes a chosen package the phone's default SMS app. OnWork repeatedly asks
 * the device for the current default; the response handler records it and, until this task has
 * sent a set request, saves it on the manager as the original app. When the reported app differs
 * from the wanted one, the task sends a set request, raises a step notification that the caller
 * can refuse to cancel the task, and waits before asking again. The work succeeds once a get
 * reports the wanted package.
 */
using System.Diagnostics;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace App.Sms
{
    class DefaultSmsAppTask : AsyncTask
    {
        private SmsManager manager;

        private string systemAppPackageName;

        /// <summary>
        /// Package to make the default; a null argument is stored as an empty string.
        /// </summary>
        private string defaultApp;

        /// <summary>
        /// Set before the first set request so later get answers are no longer saved as the
        /// original app.
        /// </summary>
        private bool isUserSet;

        public DefaultSmsAppTask(SmsManager manager, string defaultApp,
            SyncCompletedHandler callback, object userState):base(callback, userState)
        {
            this.manager = manager;
            this.defaultApp = defaultApp;

            if (string.IsNullOrEmpty(defaultApp))
            {
                this.defaultApp = string.Empty;
            }
        }

        protected override bool OnWork(object workUserState)
        {
            bool done = true;

            // Only Android versions from KitKat (9) up have the default app checked; older phones
            // finish at once with done set to true.
            if (manager.Device.DeviceInfo.AndroidVersionCode >= ZALRELIN.Device.Android.AndroidVersionCode.KitKat)
            {
                done = false;

                // Each round reads the current default and, if it differs, requests the change;
                // the loop ends on a match, on cancellation, or when the wait on the get fails.
                while (CanContinue && !done)
                {
                    IIQAsyncResult task = manager.Device.Session.SendAsync(
                        new IQPacket(IQPacketType.get,
                            new MediaIQQuery(string.Empty, MediaAction.smsapp)),
                                OnGetResponsePacketReceived, null);
                    if (!WaitTaskDone(task))
                    {
                        // A failed wait leaves done false, so the task reports failure.
                        break;
                    }

                    // systemAppPackageName is filled by the get handler; if the answer was not a
                    // response, it keeps its value from the previous round.
                    done = defaultApp == systemAppPackageName;

                    if (!done)
                    {
                        isUserSet = true;
                        Stopwatch sw = Stopwatch.StartNew();
                        task = manager.Device.Session.SendAsync(new IQPacket(
                            IQPacketType.set,
                            new AppInfoQuery(MediaAction.smsapp, defaultApp)),
                                (IQResponseEventHandler)null, null);
                        //提示
                        bool isCancel = !OnStepChanging("SetSmsApp", TaskStep.Uninstall, defaultApp);
                        // Refusing the step cancels the task, but the set request already sent is
                        // still awaited below.
                        if (isCancel)
                        {
                            Cancel();
                        }

                        WaitTaskDone(task);
                        // Each set round lasts at least 250 ms before the next get is sent.
                        if (sw.ElapsedMilliseconds < 250)
                        {
                            Sleep(250);
                        }
                    }
                }
            }
            return done;
        }
        
        void OnGetResponsePacketReceived(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                InstallAppResponse response = e.GetResponse<InstallAppResponse>();
                this.systemAppPackageName = response.item.packagename;

                //用户没设置，则与系统保持一致
                // An answer that names this app itself is not the user's original app and is not kept.
                if (!isUserSet && !string.Equals(systemAppPackageName, ConnectorConfig.DataDirectory, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    manager.originalSmsApp = systemAppPackageName;
                }
            }
        }

        /// <summary>
        /// Last package the device reported as the default, or null until a get has been answered.
        /// </summary>
        public string CurrentPackageName
        {
            get
            {
                return systemAppPackageName;
            }
        }
    }
}
