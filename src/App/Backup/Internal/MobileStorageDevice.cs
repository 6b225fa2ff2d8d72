/*
 * Presents a backup device as a read-only storage source with three fixed storage areas: memory,
 * card and external card. The constructor builds each StorageSpaceInfo with its medium and a root
 * path read from the embedded string table, and the properties hand out those same instances
 * through the interface. Sync reporting is fixed: the state is Done, no sync methods are offered,
 * and only reading is supported. Mount changes reach subscribers through an event whose add and
 * remove are thread-safe.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace App.Backup.Internal
{
    class MobileStorageDevice : IStorageSpaceInfos, IMobileReadSync
    {
        private BackupDevice device;
        private StorageSpaceInfo memory;
        private StorageSpaceInfo card;
        private StorageSpaceInfo externalCard;
        public MobileStorageDevice(BackupDevice device)
        {
            this.device = device;
            this.memory = new StorageSpaceInfo(StoreMedium.Memory, EmbeddedStringTable.ReadLengthPrefixedString(1522));
            this.card = new StorageSpaceInfo(StoreMedium.SDCard, EmbeddedStringTable.ReadLengthPrefixedString(1533));
            // Both card areas use the SDCard medium; only their root path strings differ.
            this.externalCard = new StorageSpaceInfo(StoreMedium.SDCard, EmbeddedStringTable.ReadLengthPrefixedString(1542));
        }
        private void OnMountedChanged()
        {
            // The delegate is copied to a local first, so a concurrent removal of the last handler
            // cannot null the field between the check and the call.
            EventHandler handler = this.mountedChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        internal void ResetState()
        {
        }
        public IStorageSpaceInfo Memory
        {
            get
            {
                return this.memory;
            }
        }
        public IStorageSpaceInfo Card
        {
            get
            {
                return this.card;
            }
        }
        public IStorageSpaceInfo ExternalCard
        {
            get
            {
                return this.externalCard;
            }
        }
        private int syncVersion;
        private EventHandler mountedChanged;
        public event EventHandler MountedChanged
        {
            add
            {
		EventHandler current = this.mountedChanged;
		EventHandler previous;
                // Lock-free subscribe: combine the handler with the snapshot and publish only if
                // the field still holds that snapshot; otherwise retry with the value another
                // thread wrote.
                do
                {
                    previous = current;
                    EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.mountedChanged, combined, previous);
                }
                while ((object)current != (object)previous);

            }
            remove
            {
		EventHandler current = this.mountedChanged;
		EventHandler previous;
                // The same compare-and-retry loop as add, but it removes the handler; removing a
                // handler that was never added leaves the list unchanged.
                do {
                    previous = current;
                    EventHandler combined = (EventHandler)Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.mountedChanged, combined, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            throw new NotImplementedException();
        }

        public SyncState SyncState
        {
            get { return SyncState.Done; }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.None; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Read; }
        }

        public int SyncVersion
        {
            // Post-increment returns the current count and then raises it, so successive reads
            // return 0, 1, 2 and so on.
            get { return syncVersion++; }
        }
    }
}
