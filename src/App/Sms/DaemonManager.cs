/*
 * Manages the daemon package on an Android device: it reads the installed version, installs or
 * uninstalls the package, and starts, stops and port-forwards it. Load sends a query over the
 * device session, and Load_GotVersion stores the answer in currentVersion. When no response comes
 * back, it falls back to asking ADB for the package version. Every install route goes through
 * CreateInstallTask, which picks a package source and chains OnInstallCompleted after the caller's
 * handler. The configuration and the three reference packages are static: the static constructor
 * loads them once and every instance shares them.
 */
using System;
using System.IO;

using ZALRELIN.Common.DataCollect.DriverConnect;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols;
using Packets = ZALRELIN.Device.Android.Protocols.Packets;

namespace App.Sms
{
    internal class DaemonManager : IDaemonManager, IMobileReadSync
    {
        AndroidDevice device;
        /// <summary>
        /// Counts version reads answered over the device session. Load_GotVersion increments it
        /// only on the query-response path, not on the ADB fallback.
        /// </summary>
        int syncVersion;
        /// <summary>
        /// Starts at the enum default and moves to WaitForSync or Error once a Load result is
        /// handled.
        /// </summary>
        SyncState state;
        bool hasRootPower;
        /// <summary>
        /// Shared by every instance and filled once by the static constructor. Install, uninstall,
        /// start and stop all take package names and paths from it.
        /// </summary>
        internal static DaemonConfig settings;
        static PackageInfo primaryPackage;
        static PackageInfo fallbackPackage;
        static PackageInfo bundledPackage;
        PackageInfo currentVersion;
        /// <summary>
        /// Becomes non-null once InstallMgaIfNeeded starts its task, which limits that install to
        /// one attempt per instance.
        /// </summary>
        PackageUpdateTask mgaInstallTask;

        /// <summary>
        /// Runs once before the class is first used. The three package descriptions built here are
        /// private and not reassigned anywhere else in this class.
        /// </summary>
        static DaemonManager()
        {
            settings = DaemonConfig.CreateDefault();
            primaryPackage = PackageInfo.FromFile(settings.LocalDaemonPath);
            fallbackPackage = PackageInfo.FromFile(settings.CommonDaemonPath);
            bundledPackage = PackageInfo.FromUrl(settings.LogFileName);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DaemonManager"/> class.
        /// </summary>
        public DaemonManager(AndroidDevice device)
        {
            this.device = device;
            // Starts with no version data. Load_GotVersion or a successful install fills it in
            // later, so until then Version and VersionCode show whatever FromFile gives for an
            // empty path.
            currentVersion = PackageInfo.FromFile(string.Empty);
            // Nothing else assigns this flag, so IsEnabled is true for every instance.
            bEnableSync = true;
        }

        #region ISyncable Members

        // check the version number
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            // Builds a get query for the daemon version. The reply is handled asynchronously in
            // Load_GotVersion, and completed and userState are passed through to the session
            // rather than called here.
            Packets.IQPacket packet = new Packets.IQPacket(
                Packets.IQPacketType.get,
                new Packets.IQQuery(EmbeddedStrings.DecodeString(2880))
                );

            IIQAsyncResult result = device.Session.SendAsync(
                packet,
                new Packets.IQResponseEventHandler(Load_GotVersion),
                completed,
                userState);

            return result;
        }

        private void Load_GotVersion(object sender, Packets.IQResponseEventArgs e)
        {
            // Any state other than a response goes to the ADB path below.
            if (e.State == Packets.IQResponseType.response)
            {
                Packets.DaemonPacket daemon = e.GetResponse<Packets.DaemonPacket>();

                currentVersion.SetVersion(daemon.daemon.versionname, daemon.daemon.versioncode);
                syncVersion++;

                state = SyncState.WaitForSync;
            }
            else
            {
                // Asks ADB directly, by device serial, for the installed package's version name
                // and code. A false return means no version could be read, and the manager enters
                // Error.
                var ret = ZALRELIN.Device.Android.AdbHelper.GetPackageVersion(null, device.Connection.DeviceInfo.PSN, settings.DaemonName, out string versioname, out int versioncode);
                if (ret)
                {
                    state = SyncState.WaitForSync;
                    currentVersion.SetVersion(versioname, versioncode);
                }
                else
                {
                    state = SyncState.Error;
                }

            }
        }

        public IAsyncTask Install(IStreamSource source, AppInstallOptions options,
            SyncCompletedHandler completed, object userState)
        {
            // Creates and starts the task in one call; StartInstall does the same for internal
            // callers.
            AsyncTask exec = CreateInstallTask(source, options, completed, userState);
            exec.Start();

            return exec;
        }

        public IAsyncTask UnInstall(AppUninstallOptions options, SyncCompletedHandler completed, object userState)
        {
            AsyncTask exec = CreateUninstallTask(options, completed, userState);
            exec.Start();
            return exec;
        }

        #endregion

        public AsyncTask CreateUninstallTask(AppUninstallOptions options, SyncCompletedHandler completed, object userState)
        {
            // Targets the configured daemon package on the device with this serial. Unlike the
            // install route, this does not attach OnInstallCompleted.
            return new AppUninstallTask(device.Connection.DeviceInfo.PSN, settings.DaemonName, options, completed, userState);
        }

        internal IAsyncTask StartInstall(IStreamSource source, AppInstallOptions options,
            SyncCompletedHandler completed, object userState)
        {
            AsyncTask exec = CreateInstallTask(source, options, completed, userState);
            exec.Start();

            return exec;
        }

        public AsyncTask CreateInstallTask(string filename, AppInstallOptions options, SyncCompletedHandler completed, object userState)
        {
            // A null or empty file name leaves source null, so the overload below chooses a
            // default package.
            IStreamSource source = null;

            if (!String.IsNullOrEmpty(filename))
            {
                source = new FileSource(filename);
            }

            return CreateInstallTask(source, options, completed, userState);
        }

        public AsyncTask CreateInstallTask(IStreamSource source, AppInstallOptions options, SyncCompletedHandler completed, object userState)
        {
            // Source order is the caller's source, then the local daemon file if it exists, then
            // the common daemon file if it exists. For example, with no local file but an existing
            // common file, the common file is installed.
            if (source == null)
            {
                if (!String.IsNullOrEmpty(settings.LocalDaemonPath))
                {
                    if (File.Exists(settings.LocalDaemonPath))
                    {
                        source = new FileSource(settings.LocalDaemonPath);
                    }
                }

                if (source == null)
                {
                    if (!String.IsNullOrEmpty(settings.CommonDaemonPath))
                    {
                        if (File.Exists(settings.CommonDaemonPath))
                        {
                            source = new FileSource(settings.CommonDaemonPath);
                        }
                    }
                }
            }

            // Delegate combination places OnInstallCompleted after the caller's handler, so the
            // caller's handler runs first. If completed is null, only OnInstallCompleted runs.
            // Both branches below use this combined handler.
            completed += OnInstallCompleted;

            AsyncTask exec;
            
            //判断想要安装的安装包是否存在
            if (source != null)
            {
                exec = AndroidAppHelper.InstallApp(device.Connection.DeviceInfo.PSN, source,
                    AppInstallMedia.Auto, options, completed, userState);
            }
            else
            {
                // When no package file was found, an update-check task is returned in place of a
                // direct install.
                exec = CreateUpdateCheckTask(completed, userState);
            }

            // When this task reaches its upload step, any parent task is switched to the
            // daemon-install step. Outer progress then reports a daemon install rather than a
            // plain upload.
            exec.StepChanged += (sender, e) =>
            {
                if (e.Value == TaskStep.Upload)
                {
                    if (e.ParentTask != null)
                    {
                        e.ParentTask.OnStepChanging(EmbeddedStrings.DecodeString(2893), TaskStep.InstallDaemon);
                    }
                }
            };

            return exec;
        }

        /// <summary>
        /// Called when [installer completed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ZALRELIN.Device.SyncCompletedEventArgs"/> instance containing the event data.</param>
        internal void OnInstallCompleted(object sender, SyncCompletedEventArgs e)
        {
            // On success, the installed version is taken to be the primary package's version
            // rather than read back from the device. It is copied into currentVersion and
            // published to the device info.
            if (e.Result == SyncResult.Success)
            {
                //成功安装install之后，可以获取到当前的版本信息
                currentVersion.CopyFrom(primaryPackage);
                device.DeviceInfo.DaemonVersion = currentVersion.VersionText;
            }
            else
            {
                // A failure is reported to the data collector only when it carries error text.
                if (e?.ErrorText != null)
                {
                    DriverConnectCollect.DaemonInstallFail(device, e.ErrorCode.ToString(), e.ErrorText.ToString());
                }
            }
        }

        /// <summary>
        /// check the update daemon.
        /// </summary>
        /// <param name="completed">The completed.</param>
        /// <param name="userState">State of the user.</param>
        /// <returns></returns>
        public IAsyncTask CheckUpdateDaemon(SyncCompletedHandler completed, object userState)
        {
            // Unlike CreateUpdateCheckTask, this starts the task before returning it.
            var ret = this.CreateUpdateCheckTask(completed, userState);
            ret.Start();

            return ret;
        }

        /// <summary>
        /// check the update daemon.
        /// </summary>
        /// <param name="completed">The completed.</param>
        /// <param name="userState">State of the user.</param>
        /// <returns></returns>
        public DaemonUpdateTask CreateUpdateCheckTask(SyncCompletedHandler completed, object userState)
        {
            return new DaemonUpdateTask(this, completed, userState);
        }
        
        public void InstallMgaIfNeeded()
        {
            // Three gates must pass: no earlier task on this instance, a configured variant other
            // than Start, and a driver config flag that is true. Once the task has started, later
            // calls do nothing.
            if (mgaInstallTask == null)
            {
                if (settings.Variant != UpdateStage.Start)
                {
                    if (BaseConfig.Instance.Drivers.InstallMGA == true)
                    {
                        mgaInstallTask = new PackageUpdateTask(device, null, null);
                        mgaInstallTask.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Forwards the agent's port on the phone to the same port here.
        /// </summary>
        public bool forwardPort(IAsyncTaskExecution task)
        {
            // port is passed by ref, so any change Forward makes lands in this local copy and is
            // then dropped. The configured port is given for both ends.
            int port = ConnectorConfig.ServicePort;
            return device.Connection.Forward(task, ref port, ConnectorConfig.ServicePort);
        }

        public string PackageName
        {
            get
            {
                return settings.DaemonName;
            }
        }

        public bool Exists
        {
            get
            {
                // Only ActivityNotFound counts as absent. Every other start-up result, including
                // failures, counts as present, and so does any exception.
                try
                {
                    //判断daemon安装包是否存在
                    return (AdbHelper.StartUp(settings.Version,
                    device.Connection.DeviceInfo.PSN, null) != StartUpResult.ActivityNotFound);
                }
                catch (Exception)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Starts the device service.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <returns></returns>
        public bool TryStart(IAsyncTaskExecution task)
        {
            //启动daemon程序
            return AdbHelper.StartUp(settings.Version,
                        device.Connection.DeviceInfo.PSN, task) == StartUpResult.Success;
        }

        /// <summary>
        /// Stops the device service.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <returns></returns>
        public bool TryStop(IAsyncTaskExecution task)
        {
            // Stays false when the device reports the stop command as unknown, because that
            // exception is swallowed here. Other exceptions propagate to the caller.
            bool res = false;

            try
            {
                res =
                    AdbHelper.Stop(settings.ExecutableName,
                        device.Connection.DeviceInfo.PSN, task) == StartUpResult.Success;
            }
            catch (UnknownCommandException)
            {
            }

            return res;
        }

        /// <summary>
        /// start the daemon.
        /// </summary>
        /// <param name="completed">The completed.</param>
        /// <param name="userState">State of the user.</param>
        /// <returns></returns>
        public IAsyncTask Start(SyncCompletedHandler completed, object userState)
        {
            // Start-up runs synchronously before this returns. The returned task only wraps the
            // finished result, so callers get the same task interface as Install.
            bool res = AdbHelper.StartUp(settings.Version,
                        device.Connection.DeviceInfo.PSN, null) == StartUpResult.Success;
            return new DummyAsyncTask(res, string.Empty, completed, userState);
        }

        /// <summary>
        /// Stops the specified completed.
        /// </summary>
        /// <param name="completed">The completed.</param>
        /// <param name="userState">State of the user.</param>
        /// <returns></returns>
        public IAsyncTask Stop(SyncCompletedHandler completed, object userState)
        {
            // Behaves like TryStop without a progress task, with the outcome wrapped in a task
            // that has already finished.
            bool res = false;

            try
            {
                res =
                    AdbHelper.Stop(settings.ExecutableName,
                        device.Connection.DeviceInfo.PSN, null) == StartUpResult.Success;
            }
            catch (UnknownCommandException)
            {
            }

            return new DummyAsyncTask(res, string.Empty, completed, userState);
        }

        public AndroidDevice Device
        {
            get
            {
                return device;
            }
        }

        public bool HasRootPower
        {
            get
            {
                // Nothing in this class assigns the field, so it stays false unless the internal
                // setter is used.
                return this.hasRootPower;
            }
            internal set
            {
                this.hasRootPower = value;
            }
        }

        private bool bEnableSync;

        public bool IsEnabled
        {
            get
            {
                return bEnableSync;
            }
        }

        public SyncState SyncState
        {
            get { return state; }
        }

        public int SyncVersion
        {
            get { return syncVersion; }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            // Load is the only sync method offered, and it performs the version read done in Load.
            get { return MobileSyncMethods.Load; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Daemon; }
        }

        public DaemonConfig Settings
        {
            get
            {
                return settings;
            }
        }

        /// <summary>
        /// Static and shared by every instance; OnInstallCompleted copies from it after a
        /// successful install.
        /// </summary>
        public PackageInfo PrimaryPackage
        {
            get
            {
                return primaryPackage;
            }
        }

        public PackageInfo FallbackPackage
        {
            get
            {
                return fallbackPackage;
            }
        }

        public PackageInfo BundledPackage
        {
            get
            {
                return bundledPackage;
            }
        }

        public PackageInfo CurrentVersion
        {
            get
            {
                return currentVersion;
            }
        }

        public string Version
        {
            get
            {
                // Reflects the last successful Load or install.
                return currentVersion.VersionText;
            }
        }

        public int VersionCode
        {
            get
            {
                return currentVersion.VersionCode;
            }
        }
    }
}
