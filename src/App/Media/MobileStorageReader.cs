/*
 * Reads internal memory and card capacity from a connected device in a queued background task, and
 * exposes the results as storage-space snapshots. Load wraps the work in a LoadOperation and
 * queues it on an MTA task gate. OnTaskSyncing handles the gate's Syncing event and cancels when
 * the USB connection is no longer Connected. The operation queries a disk-usage dictionary under
 * the session's sync lock. It then replaces memoryInfo and cardInfo and updates syncState and
 * syncVersion, which the properties read back.
 */
using System;
using System.IO;
using System.Threading;
using ZALRELIN.Device;
using ZALRELIN.Configuration;
using ZALRELIN.Serialization;

namespace App.Media
{
    class MobileStorageReader: IStorageSpaceInfos, IMobileReadSync
    {
        /// <summary>
        /// One queued load. It keeps its owner so it can write results straight into the reader's
        /// fields.
        /// </summary>
        private class LoadOperation: SingleSyncTask
        {
            private MobileStorageReader owner;
    
            public LoadOperation(MobileStorageReader owner, SyncCompletedHandler callback, object userState): base(owner, userState, callback)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException(StringTable.ReadString(5059));
                }
                this.owner = owner;
            }
    
            protected override void OnExecute()
            {
                // Set before touching the device, so SyncState shows a load in progress for the
                // whole run.
                owner.syncState = SyncState.Syncing;
                int progress = 0;
                DeviceDescriptor session = owner.device.ActiveSession;
                NSDictionary diskUsage;
                try
                {
                    // The session lock covers only the dictionary query. The finally block
                    // releases it even if BuildInfoDictionary throws.
                    session.EnterSyncLock();
                    diskUsage = session.BuildInfoDictionary(StringTable.ReadString(10375));
                }
                finally
                {
                    session.ExitSyncLock();
                }
                // A null dictionary marks the load as Failure and leaves the previous snapshots in
                // place.
                if (diskUsage != null)
                {
                    long memoryAvailable = NSDictionary.TryGetDateLong(diskUsage, StringTable.ReadString(10488));
                    long memoryTotal = NSDictionary.TryGetDateLong(diskUsage, StringTable.ReadString(10529));
                    long cardTotal = NSDictionary.TryGetDateLong(diskUsage, StringTable.ReadString(10416));
                    long cardAvailable = NSDictionary.TryGetDateLong(diskUsage, StringTable.ReadString(10451));
                    // The card snapshot takes the first mounted drive's name as its root, or an
                    // empty string when no drive is mounted. The memory snapshot always gets an
                    // empty root.
                    string rootPath = string.Empty;
                    System.IO.DriveInfo[] drives = owner.device.UsbConnection.DeviceInfo.DeviceNode.MountDrives;
                    if (drives.Length > 0)
                    {
                        rootPath = drives[0].Name;
                    }
                    // Used is derived here rather than read. For example, total 64,000 and
                    // available 16,000 give used 48,000.
                    owner.memoryInfo = new StorageSpaceInfo(memoryTotal, memoryAvailable, memoryTotal - memoryAvailable, string.Empty, StoreMedium.Memory, StorageMountState.Mounted);
                    owner.cardInfo = new StorageSpaceInfo(cardTotal, cardAvailable, cardTotal - cardAvailable, rootPath, StoreMedium.SDCard, StorageMountState.Mounted);
                }
                else
                {
                    SyncResult = SyncResult.Failure;
                }
                // The result is copied to a local because it is passed by ref. When
                // TryReportProgress returns true, the possibly changed result is written back and
                // the state becomes Fail. Completion is signalled and the method returns without
                // bumping syncVersion.
                SyncResult result = SyncResult;
                if (SyncStateHelper.TryReportProgress((ISyncCallback)this, ref result, ref progress, 80))
                {
                    SyncResult = result;
                    owner.syncState = SyncState.Fail;
                    NotifyComplete();
                    return;
                }
                Outcome = SyncResult.Success;
                // The version rises once for every run that reaches here, including a run whose
                // dictionary was null. The state comes from the result captured before Outcome was
                // set: Completed for Success, Fail otherwise.
                owner.syncVersion++;
                owner.syncState = result != SyncResult.Success ? SyncState.Fail : SyncState.Completed;
                NotifyComplete();
            }
        }

        MobileDevice device;
        SyncState syncState;
        int syncVersion;
        EventHandler mountedChanged;
        /// <summary>
        /// These zero-sized snapshots are what the properties return until a load replaces them.
        /// </summary>
        StorageSpaceInfo memoryInfo = new StorageSpaceInfo(0, 0, 0, string.Empty, StoreMedium.Memory, StorageMountState.Mounted);
        StorageSpaceInfo cardInfo = new StorageSpaceInfo(0, 0, 0, string.Empty, StoreMedium.SDCard, StorageMountState.Mounted);
        StorageSpaceInfo externalCardInfo = new StorageSpaceInfo(0, 0, 0, string.Empty, StoreMedium.SDCard, StorageMountState.Mounted);
        /// <summary>
        /// Runs queued operations on an MTA thread. Its Syncing event gives the reader a chance to
        /// cancel each one.
        /// </summary>
        ApartmentGate taskGate = new ApartmentGate(ApartmentState.MTA, true, null);

        public MobileStorageReader(MobileDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(StringTable.ReadString(69753));
            }
            this.device = device;
            // Subscribed once in the constructor, so every operation queued through Load gets the
            // connection check.
            taskGate.Syncing += new StatusChangedHandler(OnTaskSyncing);
        }

        void OnTaskSyncing(object sender, SyncingEventArgs e)
        {
            // Are we still attached to the iPod?
            if (((IDeviceConnection)device.UsbConnection).Status != DeviceConnectionStatus.Connected)
            {
                // Any status other than Connected counts as detached.
                e.Cancel = true;
            }
        }

        #region IStorageSpaceInfos Members

        /// <summary>
        /// Returns at once with the queued operation as its handle. Memory and Card reflect the new
        /// values only after the operation has run.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            MobileStorageReader.LoadOperation operation = new MobileStorageReader.LoadOperation(this, callback, userState);
            taskGate.Enqueue(operation);
            return operation;
        }

        /// <summary>
        /// Returns the current snapshot object. A later load swaps in a new object instead of
        /// changing this one, so a reference held by a caller keeps the old figures.
        /// </summary>
        public IStorageSpaceInfo Memory
        {
            get
            {
                return memoryInfo;
            }
        }

        public IStorageSpaceInfo Card
        {
            get
            {
                return cardInfo;
            }
        }

        public IStorageSpaceInfo ExternalCard
        {
            get
            {
                return externalCardInfo;
            }
        }

        #endregion

        #region IMobileReadSync Members

        public event EventHandler MountedChanged
        {
            // Lock-free add. If another thread changed the field between the read and the
            // compare-exchange, the loop retries with the newer delegate.
            add
            {
                EventHandler current = mountedChanged;
                EventHandler snapshot;

                do
                {
                    snapshot = current;
                    current = System.Threading.Interlocked
                        .CompareExchange<EventHandler>(
                            ref mountedChanged, (EventHandler)System.Delegate
                            .Combine(snapshot, value),
                            current);
                }
                while (current != snapshot);
            }
            // Same retry loop as add, using Delegate.Remove.
            remove
            {
                EventHandler current = mountedChanged;
                EventHandler snapshot;

                do
                {
                    snapshot = current;
                    current = System.Threading.Interlocked
                        .CompareExchange<EventHandler>(
                            ref mountedChanged, (EventHandler)System.Delegate
                            .Remove(snapshot, value),
                            current);
                }
                while (current != snapshot);
            }
        }

        public SyncState SyncState
        {
            get
            {
                return syncState;
            }
        }

        public int SyncVersion
        {
            get
            {
                return syncVersion;
            }
        }

        /// <summary>
        /// Advertises only SyncInfo, matching Load as the only supported method.
        /// </summary>
        public MobileSyncSupports SyncSupports
        {
            get
            {
                return MobileSyncSupports.SyncInfo;
            }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Load; }
        }

        protected virtual void OnMountedChanged(EventArgs e)
        {
            // Copied to a local so that an unsubscribe between the null check and the call cannot
            // leave a null delegate to invoke.
            EventHandler handler = mountedChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion
    }
}
