using System;
using System.IO;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 磁盘信息
    /// </summary>
    public class DriveInfoBase : IDriveInfo
    {
        System.IO.DriveInfo info;

        /// <summary>
        /// 初始化磁盘信息
        /// </summary>
        /// <param name="driveName">根路径</param>
        public DriveInfoBase(string driveName)
            : this(new System.IO.DriveInfo(driveName))
        {

        }
        /// <summary>
        /// 初始化磁盘信息
        /// </summary>
        /// <param name="info">.net驱动器信息</param>
        public DriveInfoBase(System.IO.DriveInfo info)
        {
            // DriveInfo reads its sizes each time they are requested, so the values below are live
            // and throw if the drive is not ready.
            this.info = info;
        }
        /// <summary>
        /// 总大小
        /// </summary>
        public long TotalSize
        {
            get { return info.TotalSize; }
        }
        /// <summary>
        /// 可用空间大小
        /// </summary>
        public long AvailableFreeSpace
        {
            get { return info.AvailableFreeSpace; }
        }
        /// <summary>
        /// 总可用空间大小
        /// </summary>
        public long TotalFreeSpace
        {
            get { return info.TotalFreeSpace; }
        }
    }
    /// <summary>
    /// 指示文件源
    /// </summary>
    public class FileInfoBase : IFileInfo
    {
        /// <summary>
        /// The file info
        /// </summary>
        protected FileInfo fileInfo;


        /// <summary>
        /// 初始化文件源
        /// </summary>
        /// <param name="fileInfo">文件信息</param>
        public FileInfoBase(System.IO.FileInfo fileInfo)
        {
            this.fileInfo = fileInfo;
        }
        /// <summary>
        /// 初始化文件源
        /// </summary>
        /// <param name="path">文件路径</param>
        public FileInfoBase(string path)
        {
            fileInfo = new FileInfo(path);
        }


        #region "IFileInfo"
        /// <summary>
        /// 获取文件名
        /// </summary>
        public string Name
        {
            get { return fileInfo.Name; }
        }
        /// <summary>
        /// 获取文件全名
        /// </summary>
        public string FullName
        {
            get { return fileInfo.FullName; }
        }
        /// <summary>
        /// 获取文件扩展名
        /// </summary>
        public string Extension
        {
            get { return fileInfo.Extension; }
        }
        /// <summary>
        /// 获取文件长度
        /// </summary>
        public long Length
        {
            get { return fileInfo.Length; }
        }
        /// <summary>
        /// 获取文件扩展名对应的MIME type
        /// </summary>
        public string MimeType
        {
            // The MIME type is looked up from the extension alone, never from the file contents.
            get { return ZALRELIN.Common.MimeTypes.MimeTypeByExtension(fileInfo.Extension); }
        }
        #endregion

        #region "IFileSystemInfo"
        /// <summary>
        /// 获取或设置文件创建时间
        /// </summary>
        public DateTime CreationTime
        {
            get { return fileInfo.CreationTime; }
            set { fileInfo.CreationTime = value; }
        }
        /// <summary>
        /// 获取或设置文件上次修改时间
        /// </summary>
        public DateTime LastWriteTime
        {
            get { return fileInfo.LastWriteTime; }
            set { fileInfo.LastWriteTime = value; }
        }
        /// <summary>
        /// 获取或设置文件上次访问时间
        /// </summary>
        public DateTime LastAccessTime
        {
            get { return fileInfo.LastAccessTime; }
            set { fileInfo.LastAccessTime = value; }
        }
        /// <summary>
        /// 获取或设置文件属性
        /// </summary>
        public FileAttributes Attributes
        {
            get { return fileInfo.Attributes; }
            set { fileInfo.Attributes = value; }
        }
        /// <summary>
        /// 获取文件是否存在
        /// </summary>
        public bool Exists
        {
            // FileInfo caches state. The value may be stale until Refresh is called.
            get { return fileInfo.Exists; }
        }
        /// <summary>
        /// IsVirtual
        /// </summary>
        public bool IsVirtual
        {
            get { return false; }
        }
        /// <summary>
        /// Refreshes
        /// </summary>
        public void Refresh()
        {
            fileInfo.Refresh();
        }
        /// <summary>
        /// 删除
        /// </summary>
        public virtual void Delete()
        {
            // A missing file is skipped quietly rather than throwing.
            if (fileInfo.Exists)
                fileInfo.Delete();
        }
        #endregion
        /// <summary>
        /// 文件读取流
        /// </summary>
        public IStreamSource Source
        {
            // Each access returns a new object wrapping the same FileInfo.
            get { return new FileSource(fileInfo); }
        }
        /// <summary>
        /// 文件源
        /// </summary>
        public IStreamStorage Storage
        {
            get { return new FileStorage(fileInfo); }
        }
    }
}
