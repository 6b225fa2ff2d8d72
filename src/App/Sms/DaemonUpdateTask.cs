/*
 * Runs as a background task that refreshes the daemon package files and, when the fallback package
 * carries a higher version code than the manager currently reports, installs it on the connected
 * Android device. Installation takes one of two routes: over ADB, with one uninstall-and-retry
 * after a failure, or through the device's own installer, which first waits for unknown-source
 * installs to be allowed and then for the install to finish on the device. Progress is reported
 * through OnStepChanging with steps 70, 80 and 90, and the boolean result is the task's success.
 */
namespace App.Sms
{
    using System;
    using ZALRELIN.Common;
    using ZALRELIN.Device;
    using ZALRELIN.Device.Android;

    internal class DaemonUpdateTask : AsyncTask
    {
        private DaemonManager manager;

        public DaemonUpdateTask(DaemonManager manager, SyncCompletedHandler completedHandler, object userState) : base(completedHandler, userState)
        {
            this.manager = manager;
        }

        protected override bool OnWork(object workUserState)
        {
            // A disabled daemon reports success without touching any files or the device.
            if (!this.manager.Settings.IsEnabled)
            {
                return true;
            }
            bool result = false;
            AndroidDevice device = this.manager.Device;
            // Loads manager state first so VersionCode below reflects loaded data; the outcome of
            // this load is not checked and the code goes on either way.
            if (this.manager.SyncState != SyncState.Loaded)
            {
                base.ExecuteTask(this.manager.Load(null, null));
            }
            // Captured before the update task runs, so the comparison below uses the version known
            // before any package file was refreshed.
            int currentVersionCode = this.manager.VersionCode;
            PackageUpdateTask2 updateTask = new PackageUpdateTask2(this.manager);
            // The update task must succeed, and the manager's FallbackPackage (which
            // PackageUpdateTask2 treats as its common package) must have a strictly higher code;
            // for example, current 41 and fallback 42 installs, while 42 and 42 does not.
            if (base.ExecuteTask(updateTask) && (this.manager.FallbackPackage.VersionCode > currentVersionCode))
            {
                Loger.WriteLine(string.Format(EmbeddedStrings.DecodeString(10330), currentVersionCode, this.manager.FallbackPackage.VersionCode), LogLevel.Info);
                if (device.Connection.IsSupportADB)
                {
                    bool uninstalled = false;
                    // Runs at most twice: the first failed install triggers one uninstall, and if
                    // that succeeds the install is retried; a second failure, or a failed
                    // uninstall, breaks out and ends with false.
                    while (true)
                    {
                        base.OnStepChanging(EmbeddedStrings.DecodeString(10451), TaskStep.Step70);
                        AsyncTask installTask = this.manager.CreateInstallTask(this.manager.FallbackPackage.FilePath, AppInstallOptions.AllowDowngrade, new SyncCompletedHandler(this.manager.OnInstallCompleted), null);
                        if (base.ExecuteTask(installTask))
                        {
                            return true;
                        }
                        if (!uninstalled)
                        {
                            uninstalled = true;
                            AsyncTask uninstallTask = this.manager.CreateUninstallTask(AppUninstallOptions.None, null, null);
                            if (base.ExecuteTask(uninstallTask))
                            {
                                continue;
                            }
                        }
                        break;
                    }
                }
                else
                {
                    bool allowed = false;
                    int attempt = 0;
                    // Polls at most 20 times, stopping early on cancellation or once
                    // unknown-source installs are allowed, with Sleep(0xbb8) between polls.
                    while ((attempt < 20) && base.CanContinue)
                    {
                        allowed = device.AppManager.IsAllowUnMarketInstall;
                        if (!allowed)
                        {
                            // Raises step 80 unless the connection already reports the yes/no
                            // install prompt.
                            if (device.Connection.TipStatus != DeviceConnectionTipStatus.InputYesOrNoInDeviceForInstallAPK)
                            {
                                base.OnStepChanging(EmbeddedStrings.DecodeString(10476), TaskStep.Step80);
                            }
                        }
                        else
                        {
                            break;
                        }
                        base.Sleep(0xbb8);
                        attempt++;
                    }
                    // Checked once more after the loop, so permission granted during the final
                    // sleep still counts.
                    if (allowed || device.AppManager.IsAllowUnMarketInstall)
                    {
                        base.OnStepChanging(EmbeddedStrings.DecodeString(10451), TaskStep.Step70);
                        // Registers the APK with the app manager and pushes it from the local
                        // file; a null put task falls through to the final false result.
                        AppItem item = (AppItem) device.AppManager.Applications.Add(this.manager.FallbackPackage.FilePath);
                        IAsyncTask putTask = item.Put(new FileSource(this.manager.FallbackPackage.FilePath), AppInstallMedia.Auto, AppInstallOptions.AllowDowngrade, new SyncCompletedHandler(this.manager.OnInstallCompleted), null);
                        if (putTask != null)
                        {
                            // WaitTaskDone covers the push itself; the app item still has to
                            // finish installing afterwards.
                            bool installed = base.WaitTaskDone(putTask);
                            if (installed)
                            {
                                int start = Environment.TickCount;
                                // Waits in WaitTask(300) slices for up to 60000 ms of
                                // Environment.TickCount; the int subtraction stays correct across
                                // TickCount wraparound. The conditions short-circuit, so WaitTask
                                // is only called while the task is not cancelled and still within
                                // time.
                                while (!base.IsCancelled && ((Environment.TickCount - start) < 60000) && !(installed = item.WaitTask(300)))
                                {
                                    if (device.Connection.TipStatus != DeviceConnectionTipStatus.ConfirmInstallAPKInDevice)
                                    {
                                        base.OnStepChanging(EmbeddedStrings.DecodeString(2893), TaskStep.Step90);
                                    }
                                    // A dropped session ends the wait with false instead of
                                    // polling until the timeout.
                                    if (!device.Session.IsConnected)
                                    {
                                        installed = false;
                                        break;
                                    }
                                }
                            }
                            return installed;
                        }
                    }
                }
            }
            // Reached when no newer package was found, the update task failed, or install
            // permission never arrived; all of these report false.
            return result;
        }
    }
}
