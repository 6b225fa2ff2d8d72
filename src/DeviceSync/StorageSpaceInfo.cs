/*
 * Holds the size figures and root path of one storage area, reporting it as never mounted and not
 * writable. Update replaces all figures at once and derives Used from the other two, while the
 * setters change one field each and leave the others as they are. StorageSpaceSet creates one per
 * medium with only the medium and root path set, so the sizes read zero until Update is called.
 */
namespace DeviceSync
{
    using System;
    using ZALRELIN.Device;
    using ZALRELIN.Device.BlackBerry;

    internal partial class StorageSpaceInfo : 
        IStorageSpaceInfo
    {
        /// <summary>
        /// Total, Available and Used stay 0 until Update runs.
        /// </summary>
        private long total;
        private long available;
        private long used;
        private StoreMedium storeMedium;
        private string rootPath = string.Empty;

        public StorageSpaceInfo(StoreMedium storeMedium, string rootPath)
        {
            this.storeMedium = storeMedium;
            this.rootPath = rootPath;
        }

        public void Update(StoreMedium storeMedium, long total, long available, string rootPath)
        {
            this.storeMedium = storeMedium;
            // Negative inputs are clamped to zero before Used is derived, e.g. total 100 with
            // available -5 stores available 0 and used 100.
            this.total = Math.Max(0L, total);
            this.available = Math.Max(0L, available);
            // Nothing caps available at total, so total 50 with available 80 gives used -30.
            this.used = this.total - this.available;
            this.rootPath = rootPath;
        }

        public long Total
        {
            get
            {
                return this.total;
            }
            // Unlike Update, the setters of Total and Available do not recompute Used.
            set
            {
                this.total = value;
            }
        }

        public long Available
        {
            get
            {
                return this.available;
            }
            set
            {
                this.available = value;
            }
        }

        public long Used
        {
            get
            {
                return this.used;
            }
            set
            {
                this.used = value;
            }
        }

        public StoreMedium StoreMedium
        {
            get
            {
                return this.storeMedium;
            }
        }

        /// <summary>
        /// A backup's storage areas are read only and hold no mount state.
        /// </summary>
        public StorageMountState MountState
        {
            get
            {
                return StorageMountState.None;
            }
        }

        /// <summary>
        /// Every instance reports itself as not writable.
        /// </summary>
        public bool CanWrite
        {
            get
            {
                return false;
            }
        }

        public string RootPath
        {
            get
            {
                return this.rootPath;
            }
            set
            {
                this.rootPath = value;
            }
        }
    }
}
