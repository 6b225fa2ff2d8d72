using Syromex.COM;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Com流适配器
    /// </summary>
    public class ComStreamStorageAdapter : ComStreamStreamInfoAdapter, IComFileStorage, IComStreamStorage
    {
        /// <summary>
        /// Every stream this adapter opens comes from this storage, whichever constructor was used.
        /// </summary>
        IStreamStorage _Storage;

        /// <summary>
        /// Com流适配器
        /// </summary>
        /// <param name="info">数据源</param>
        /// <param name="storage">流操作</param>
        public ComStreamStorageAdapter(IFileSystemInfo info, IStreamStorage storage)
            : base(storage is IFileSystemInfo ? (IFileSystemInfo)storage : info)
        {
            _Storage = storage;
        }

        /// <summary>
        /// Com流适配器
        /// </summary>
        /// <param name="dirName">目录名</param>
        /// <param name="storage">流操作</param>
        public ComStreamStorageAdapter(string dirName, IStreamStorage storage)
            : base(new DirectoryInfoBase(dirName))
        {
            _Storage = storage;
        }
        /// <summary>
        /// 按名称获取流操作
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public IComStreamStorage GetStorage(string fileName)
        {
            // Every name maps to this same adapter, so the file name has no effect on which
            // storage is returned.
            return this;
        }
        /// <summary>
        /// 创建一个全新的文件读写流
        /// </summary>
        /// <param name="options">文件选项</param>
        /// <returns></returns>
        public System.Runtime.InteropServices.ComTypes.IStream Create(int options)
        {
            // The integer options are cast straight to FileOptions, so callers must pass values
            // from that enumeration.
            return new ComStreamAdapter(_Storage.Create((System.IO.FileOptions)options), true);
        }
        /// <summary>
        /// 数据源是否存在
        /// </summary>
        public override bool Exists
        {
            // Existence comes from the storage, not from the base file system description.
            get { return _Storage.Exists; }
        }

        /// <summary>
        /// 数据源是否是虚拟的
        /// </summary>
        public override bool IsVirtual
        {
            // Always virtual, because the data comes through a storage rather than directly from a
            // disk entry.
            get { return true; }
        }
    }
}
