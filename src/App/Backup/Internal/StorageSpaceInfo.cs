/*
 * Holds the size figures and root path of one storage area. Update sets every value at once and
 * derives Used from Total and Available. The separate setters each change one field and leave the
 * rest alone, so Used matches Total minus Available only after Update.
 */
using System;
using System.Linq;
using ZALRELIN.Device;

namespace App.Backup.Internal
{
    class StorageSpaceInfo : IStorageSpaceInfo
    {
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
            // Negative inputs are clamped to zero before Used is derived; for total 100 and
            // available 30, Used becomes 70.
            this.total = Math.Max(0L, total);
            this.available = Math.Max(0L, available);
            this.used = this.total - this.available;
            this.rootPath = rootPath;
        }
        public long Total
        {
            get
            {
                return this.total;
            }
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

        public StorageMountState MountState
        {
            get { throw new NotImplementedException(); }
        }

        public bool CanWrite
        {
            // Always false, so this area is reported as read-only.
            get { return false; }
        }
    }
}
