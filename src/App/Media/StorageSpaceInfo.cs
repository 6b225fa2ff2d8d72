/*
 * Immutable snapshot of one storage medium's sizes, root path, medium kind and mount state. Every
 * value is fixed at construction and read back through getters.
 */
using System;
using ZALRELIN.Device;

namespace App.Media
{
    class StorageSpaceInfo: IStorageSpaceInfo
    {
        long total;
        long available;
        long used;
        string rootPath;
        StoreMedium storeMedium;
        StorageMountState mountState;

        /// <summary>
        /// Used is stored as given, not computed. MobileStorageReader passes total minus available,
        /// so total = available + used holds for its snapshots.
        /// </summary>
        public StorageSpaceInfo(long total, long available, long used, string rootPath, StoreMedium storeMedium, StorageMountState mountState)
        {
            this.total = total;
            this.available = available;
            this.used = used;
            this.rootPath = rootPath;
            this.storeMedium = storeMedium;
            this.mountState = mountState;
        }

        #region IStorageSpaceInfo Members

        public long Total
        {
            get
            {
                return total;
            }
        }

        public long Available
        {
            get
            {
                return available;
            }
        }

        public long Used
        {
            get
            {
                return used;
            }
        }

        public StoreMedium StoreMedium
        {
            get
            {
                return storeMedium;
            }
        }

        public string RootPath
        {
            get
            {
                return rootPath;
            }
        }

        public StorageMountState MountState
        {
            get
            {
                return mountState;
            }
        }

        /// <summary>
        /// Throws NotSupportedException on every read, so callers must not query it on this type.
        /// </summary>
        public bool CanWrite
        {
            get
            {
                throw new System.NotSupportedException();
            }
        }

        #endregion
    }
}
