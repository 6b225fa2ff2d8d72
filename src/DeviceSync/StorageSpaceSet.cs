/*
 * Exposes a device's memory, built-in card and SD card as three StorageSpaceInfo objects, each
 * created once with its medium and a root path read from the resource strings. As a read sync
 * source it always reports Loaded, supports only Load and AutoLoad, and its Load completes at once
 * without touching the three areas. The size figures therefore stay at whatever
 * StorageSpaceInfo.Update last set, which is zero after construction.
 */
namespace DeviceSync
{
    using System;
    using ZALRELIN.Device;
    using ZALRELIN.Device.BlackBerry;

    internal partial class StorageSpaceSet : 
        IStorageSpaceInfos, 
        IMobileReadSync
    {
        private MobileDevice device;
        private StorageSpaceInfo memory;
        private StorageSpaceInfo card;
        private StorageSpaceInfo externalCard;
        private int syncVersion;

        /// <summary>
        /// The three info objects are made once here and returned by reference from the properties
        /// below, so an Update on any of them shows through Memory, Card and ExternalCard.
        /// </summary>
        public StorageSpaceSet(MobileDevice device)
        {
            this.device = device;
            this.memory = new StorageSpaceInfo(StoreMedium.Memory, ResourceStrings.GetResourceString(24955));
            this.card = new StorageSpaceInfo(StoreMedium.BuiltinCard, ResourceStrings.GetResourceString(24966));
            this.externalCard = new StorageSpaceInfo(StoreMedium.SDCard, ResourceStrings.GetResourceString(24975));
        }

        private void OnMountedChanged()
        {
            // The handler is copied to a local first so that an unsubscribe between the null check
            // and the call cannot leave a null delegate to invoke.
            EventHandler handler = this.MountedChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        internal void Reset()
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

        public event EventHandler MountedChanged;

        /// <summary>
        /// Reports Loaded at all times, whether or not Load has ever been called.
        /// </summary>
        public SyncState SyncState
        {
            get
            {
                return SyncState.Loaded;
            }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get
            {
                return MobileSyncMethods.Load;
            }
        }

        /// <summary>
        /// Nothing to load: the task completes at once, successfully.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            return new DummyAsyncTask(true, completed, userState);
        }

        public MobileSyncSupports SyncSupports
        {
            get
            {
                return MobileSyncSupports.AutoLoad;
            }
        }

        /// <summary>
        /// Reading this property changes it: each read returns the current value and then adds one,
        /// so the first read gives 0, the second 1, and so on.
        /// </summary>
        public int SyncVersion
        {
            get
            {
                int version = this.syncVersion;
                this.syncVersion = version + 1;
                return version;
            }
        }
    }
}
