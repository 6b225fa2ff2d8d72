/*
 * Holds one storage area's byte counts, root path, medium, mount state and write flag behind
 * IStorageSpaceInfo. Values arrive either all at once through Load or by copying another
 * instance's sizes, path and write flag. Afterwards only the root path, mount state and write flag
 * can be changed, through their setters.
 */
using System;

namespace ZALRELIN.Device
{
    namespace Android
    {
        /// <summary>
        /// Android设备存储空间信息。
        /// </summary>
        public class StorageSpaceInfo : IStorageSpaceInfo
        {
            /// <summary>
            /// 默认构造函数。
            /// </summary>
            public StorageSpaceInfo()
            {
            }

            /// <summary>
            /// 拷贝构造函数。
            /// </summary>
            /// <param name="storeMedium">存储介质。</param>
            /// <param name="proto">需要拷贝的存储空间信息。</param>
            public StorageSpaceInfo(StoreMedium storeMedium, StorageSpaceInfo proto)
            {
                // The medium comes from the argument rather than from proto, so one location's
                // figures can be relabelled as another medium, as when memory is copied to stand
                // in for a built-in card.
                this.storeMedium = storeMedium;
                total = proto.total;
                available = proto.available;
                used = proto.used;
                rootPath = proto.rootPath;
                canWrite = proto.canWrite;
            }

            /// <summary>
            /// 统一数据加载点。
            /// </summary>
            /// <param name="storeMedium">存储介质。</param>
            /// <param name="total">总空间大小。</param>
            /// <param name="available">可用空间大小。</param>
            /// <param name="rootPath">存储根路径。</param>
            /// <param name="mountState">挂载状态。</param>
            /// <param name="canWrite">权限标记。</param>
            public void Load(StoreMedium storeMedium, long total, long available, string rootPath, StorageMountState mountState, bool canWrite)
            {
                this.storeMedium = storeMedium;
                // Negative sizes from the device are clamped to zero; for example total -5 is
                // stored as 0.
                this.total = Math.Max(0L, total);
                this.available = Math.Max(0L, available);
                // Used space is derived rather than reported: total 100 and available 30 give used
                // 70.
                used = this.total - this.available;
                this.rootPath = rootPath;
                this.mountState = mountState;
                this.canWrite = canWrite;
            }

            /// <summary>
            /// 总空间大小，以字节个数为单位。
            /// </summary>
            public long Total
            {
                get { return total; }
            }

            /// <summary>
            /// 可用空间大小，以字节个数为单位。
            /// </summary>
            public long Available
            {
                get { return available; }
            }

            /// <summary>
            /// 已用空间大小，以字节个数为单位。
            /// </summary>
            public long Used
            {
                get { return used; }
            }

            /// <summary>
            /// 存储介质。
            /// </summary>
            public StoreMedium StoreMedium
            {
                get { return storeMedium; }
            }

            /// <summary>
            /// 存储根路径。
            /// </summary>
            public string RootPath
            {
                get { return rootPath; }
                set { rootPath = value; }
            }

            /// <summary>
            /// 挂载状态。
            /// </summary>
            public StorageMountState MountState
            {
                get { return mountState; }
                set { mountState = value; }
            }

            /// <summary>
            /// 权限标记。
            /// </summary>
            public bool CanWrite
            {
                get { return canWrite; }
                set { canWrite = value; }
            }

            /// <summary>
            /// Byte counts; used has no setter and only changes through Load or the copy
            /// constructor, so it stays consistent with the sizes they set.
            /// </summary>
            private Int64 total;
            private Int64 available;
            private Int64 used;
            private string rootPath;
            private StoreMedium storeMedium;
            private StorageMountState mountState;
            private bool canWrite;
        }
    }
}
