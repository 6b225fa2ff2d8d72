/*
 * Wraps a System.IO.DirectoryInfo behind IDirectoryInfo: names, timestamps, attributes, existence
 * and deletion are passed straight through. Child lookups combine FullName with a relative name
 * and return new wrappers, and listing methods wrap each DirectoryInfo or FileInfo in
 * DirectoryInfoBase or FileInfoBase. The wrapper stores no state of its own beyond the
 * DirectoryInfo instance.
 */
using System;
using System.IO;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 目录信息
    /// </summary>
    public class DirectoryInfoBase : IDirectoryInfo
    {
        /// <summary>
        /// 目录信息
        /// </summary>
        protected DirectoryInfo info;
        /// <summary>
        /// 目录信息
        /// </summary>
        /// <param name="dirInfo">目录信息</param>
        public DirectoryInfoBase(DirectoryInfo dirInfo)
        {
            // The given instance is stored as is, so a null argument only fails when a member is
            // used.
            this.info = dirInfo;
        }
        /// <summary>
        /// 目录信息
        /// </summary>
        /// <param name="path"></param>
        public DirectoryInfoBase(string path)
        {
            // Constructing the DirectoryInfo does not touch the disk; the path does not have to
            // exist.
            info = new DirectoryInfo(path);
        }

        #region "IDirectoryInfo"
        /// <summary>
        /// 获取目录名称
        /// </summary>
        public string Name
        {
            get { return info.Name; }
        }
        /// <summary>
        /// 获取目录全名或路径
        /// </summary>
        public string FullName
        {
            get { return info.FullName; }
        }
        /// <summary>
        /// 获取目录扩展名
        /// </summary>
        public string Extension
        {
            // Returns whatever follows the last dot of the directory name, for example ".b" for a
            // directory named "a.b", or an empty string when there is none.
            get { return info.Extension; }
        }

        #endregion

        #region "IFileSystemInfo"
        /// <summary>
        /// 获取或设置文件创建时间
        /// </summary>
        public DateTime CreationTime
        {
            get { return info.CreationTime; }
            // Each timestamp and attribute setter writes to the file system at once, so the
            // directory must exist.
            set { info.CreationTime = value; }
        }
        /// <summary>
        /// 获取或设置文件上次修改时间
        /// </summary>
        public DateTime LastWriteTime
        {
            get { return info.LastWriteTime; }
            set { info.LastWriteTime = value; }
        }
        /// <summary>
        /// 获取或设置文件上次访问时间
        /// </summary>
        public DateTime LastAccessTime
        {
            get { return info.LastAccessTime; }
            set { info.LastAccessTime = value; }
        }
        /// <summary>
        /// 获取或设置文件属性
        /// </summary>
        public FileAttributes Attributes
        {
            get { return info.Attributes; }
            set { info.Attributes = value; }
        }
        /// <summary>
        /// 获取文件是否存在
        /// </summary>
        public bool Exists
        {
            // DirectoryInfo caches this value once read; call Refresh to see changes made after
            // that.
            get { return info.Exists; }
        }
        /// <summary>
        /// IsVirtual
        /// </summary>
        public bool IsVirtual
        {
            // Always false for this type, since it points at a real directory;
            // ComStreamStorageAdapter, by contrast, reports true.
            get { return false; }
        }
        /// <summary>
        /// 重新获取文件信息
        /// </summary>
        public void Refresh()
        {
            info.Refresh();
        }
        /// <summary>
        /// 删除
        /// </summary>
        public void Delete()
        {
            // Non-recursive delete, which throws IOException when the directory is not empty.
            info.Delete(false);
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="recursive"></param>
        public void Delete(bool recursive)
        {
            info.Delete(recursive);
        }

        #endregion
        /// <summary>
        /// 创建目录
        /// </summary>
        public void Create()
        {
            // Creating a directory that already exists does nothing; missing parent directories
            // are created as well.
            info.Create();
        }
        /// <summary>
        /// 获取子目录
        /// </summary>
        /// <param name="childDir"></param>
        /// <returns></returns>
        public IDirectoryInfo GetDir(string childDir)
        {
            // Path.Combine returns childDir unchanged when it is an absolute path, so the result
            // is not always under this directory.
            return new DirectoryInfoBase(System.IO.Path.Combine(FullName, childDir));
        }
        /// <summary>
        /// 获取子文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public IFileInfo GetFile(string fileName)
        {
            return new FileInfoBase(System.IO.Path.Combine(FullName, fileName));
        }
        /// <summary>
        /// 获取子目录数组
        /// </summary>
        /// <returns></returns>
        public IDirectoryInfo[] GetDirs()
        {
            // Each child is wrapped in a new DirectoryInfoBase in the order GetDirectories returns
            // them; an empty directory yields an empty array.
            DirectoryInfo[] directoryInfos = info.GetDirectories();
            IDirectoryInfo[] dirs = new IDirectoryInfo[directoryInfos.Length];
            for (int i = 0; i < directoryInfos.Length; i++)
                dirs[i] = new DirectoryInfoBase(directoryInfos[i]);
            return dirs;
        }
        /// <summary>
        /// 获取子文件数组
        /// </summary>
        /// <returns></returns>
        public IFileInfo[] GetFiles()
        {
            // Same wrapping for files, using FileInfoBase; the array length matches the number of
            // files found.
            FileInfo[] fileInfos = info.GetFiles();
            IFileInfo[] files = new IFileInfo[fileInfos.Length];
            for (int i = 0; i < fileInfos.Length; i++)
                files[i] = new FileInfoBase(fileInfos[i]);
            return files;
        }
    }
}
