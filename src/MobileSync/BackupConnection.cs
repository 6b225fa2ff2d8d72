/*
 * Presents a backup archive on disk as a device connection, so that backup and restore go through
 * the same connect, wait and disconnect steps as a live device. Each constructor wraps a path or
 * an archive in an ArchiveDeviceInfo and hands the base class the connection mode derived from the
 * BackupRestoreMode. The same stored mode picks the branch DoConnect takes: Restore runs the
 * provider's device-info load, and Backup goes online at once when no archive exists yet.
 * Disconnecting sets the status offline and flushes any archive.
 */
using System;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.Backup.Archive;
using ZALRELIN.Device.Backup;
using ZALRELIN.Device;
using System.IO;
using System.Diagnostics;

namespace MobileSync
{
    class BackupConnection : VirtualDeviceConnection
    {
        private BackupRestoreMode _Mode;
        /// <summary>
        /// Used only by DoConnect in Restore mode to run the device-info load task; only the path
        /// constructor assigns it.
        /// </summary>
        private BackupMobileDevice _Provider;

        public BackupConnection(BackupMobileDevice provider, string path, string encryptKey, BackupRestoreMode mode)
            : base(new ArchiveDeviceInfo(path, encryptKey, mode), GetMode(mode))
        {
            _Provider = provider;
            _Mode = mode;
        }

        public BackupConnection(ArchiveInfo archive, BackupRestoreMode mode)
            : base(new ArchiveDeviceInfo(archive, mode), GetMode(mode))
        {
            _Mode = mode;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Backup and Restore map to the connection modes of the same name, and any other value
        /// falls back to MobileDriver; ConnectionMode repeats this mapping from the stored mode.
        /// </summary>
        private static DeviceConnectionMode GetMode(BackupRestoreMode mode)
        {
            switch (mode)
            {
                case BackupRestoreMode.Backup:
                    return DeviceConnectionMode.Backup;
                case BackupRestoreMode.Restore:
                    return DeviceConnectionMode.Restore;
                default:
                    return DeviceConnectionMode.MobileDriver;
            }
        }

        public override DeviceConnectPrepareStatus ConnectPrepareCheck()
        {
            if (HasArchive)
            {
                return DeviceConnectPrepareStatus.DeviceInvalid;
            }

            return DeviceConnectPrepareStatus.None;
        }

        /// <summary>
        /// Returns true at once when already online, and false when a connect is already under way,
        /// so a second call never starts a parallel connect. Otherwise the status becomes
        /// Connecting and the work is bracketed by begin and end events. An exception sets the
        /// status offline, is written to the trace and ends in false.
        /// </summary>
        protected override bool DoConnect(IAsyncTaskExecution parentTask, DeviceConnectionToStatus toStatus, IntPtr wndOwner, ConnectionOptions options)
        {
            if (Status == DeviceConnectionStatus.Online)
            {
                return true;
            }
            else if (Status == DeviceConnectionStatus.Connecting)
            {
                return false;
            }

            Status = DeviceConnectionStatus.Connecting;
            DeviceConnectingEventArgs e = new DeviceConnectingEventArgs(parentTask, Status, parentTask.IsCancelled);
            OnBeginConnected(e);
            try
            {
                switch (_Mode)
                {
                    case BackupRestoreMode.Restore:
                        {
                            parentTask.OnStepChanging(StringResources.LABEL_3, TaskStep.Start_100);
                            // The load runs synchronously through the parent task, so progress
                            // steps and cancellation stay with the caller; its result alone
                            // decides Online or Offline.
                            bool ret = parentTask.ExecuteTask(_Provider.DeviceInfo.CreateLoadTask(null, null));
                            if (ret)
                            {
                                parentTask.OnStepChanging(StringResources.LABEL_4, TaskStep.Finished_200);
                                Status = DeviceConnectionStatus.Online;
                            }
                            else
                            {
                                Status = DeviceConnectionStatus.Offline;
                            }

                            return ret;
                        }
                    case BackupRestoreMode.Backup:
                        {
                            if (!Archive.Exists)
                            {
                                Status = DeviceConnectionStatus.Online;
                                return true;
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Status = DeviceConnectionStatus.Offline;
                Trace.WriteLine(StringResources.LABEL_14 + ex.ToString());
            }
            finally
            {
                // The args are rebuilt so listeners see the final status and cancel flag, and
                // OnConnected is raised only when that status is online.
                e = new DeviceConnectingEventArgs(parentTask, Status, parentTask.IsCancelled);
                if (IsOnline)
                {
                    OnConnected(e);
                }
                OnEndConnected(e);
            }

            return false;
        }

        /// <summary>
        /// Ready only when an archive object exists and its Exists flag is true; the expected state
        /// and options are not used.
        /// </summary>
        protected override bool DoWaitReady(IAsyncTaskExecution task, WaitReadyState expectState, ConnectionOptions options)
        {
            return HasArchive;
        }

        /// <summary>
        /// The status goes offline first, pending archive data is flushed when there is an archive,
        /// and listeners are told last; the result is always true.
        /// </summary>
        protected override bool DoDisConnect(IAsyncTaskExecution task, object userState)
        {
            Status = DeviceConnectionStatus.Offline;
            ArchiveInfo archive = Archive;
            if (archive != null)
            {
                archive.Flush();
            }
            OnDisConnected(EventArgs.Empty);
            return true;
        }

        public DeviceConnectionMode ConnectionMode
        {
            get
            {
                switch (_Mode)
                {
                    case BackupRestoreMode.Backup:
                        return DeviceConnectionMode.Backup;

                    case BackupRestoreMode.Restore:
                        return DeviceConnectionMode.Restore;

                    default:
                        return DeviceConnectionMode.MobileDriver;
                }
            }
        }

        internal string BackupPath
        {
            get { return BackupInfo.Path; }
        }

        public ArchiveDeviceInfo BackupInfo
        {
            // The cast expects the base DeviceInfo to be the ArchiveDeviceInfo built by the
            // constructors and throws for any other type.
            get { return (ArchiveDeviceInfo)this.DeviceInfo; }
        }

        public ArchiveInfo Archive
        {
            get { return this.BackupInfo.Archive; }
        }

        internal bool HasArchive
        {
            get
            {
                // The null check comes first, so a connection without an archive reports false
                // instead of throwing.
                return (Archive != null && Archive.Exists);
            }
        }
    }
}
