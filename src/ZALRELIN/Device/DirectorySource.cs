using System.IO;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 目录源
    /// </summary>
    public class DirectorySource : DirectoryInfoBase, IDirectorySource
    {
        /// <summary>
        /// 目录源
        /// </summary>
        /// <param name="path">目录路径</param>
        public DirectorySource(string path)
            : base(path)
        { }
        /// <summary>
        /// 目录源
        /// </summary>
        /// <param name="dirInfo">目录信息</param>
        public DirectorySource(DirectoryInfo dirInfo)
            : base(dirInfo)
        { }
        /// <summary>
        /// 获取当前目录下的子目录
        /// </summary>
        /// <param name="childDir">子目录名称</param>
        /// <returns>子目录</returns>
        public IDirectorySource GetDirSource(string childDir)
        {
            // Path.Combine returns childDir unchanged when it is rooted, so the result can point
            // outside this directory.
            return new DirectorySource(System.IO.Path.Combine(info.FullName, childDir));
        }
        /// <summary>
        /// 获取当前目录下的子文件
        /// </summary>
        /// <param name="fileName">子文件名称</param>
        /// <returns>子文件</returns>
        public IFileStreamSource GetFileSource(string fileName)
        {
            // Nothing is checked here. The file does not need to exist yet.
            return new FileSource(System.IO.Path.Combine(info.FullName, fileName));
        }
    }
}
