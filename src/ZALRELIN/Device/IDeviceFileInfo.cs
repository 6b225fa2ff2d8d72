using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Read-only file entry returned by the file manager.
    /// </summary>
    public interface IDeviceFileInfo
    {
        /// <summary>
        /// 文件名
        /// </summary>
        string Name { get; }

        /// <summary>
        /// 文件的路径
        /// </summary>
        string Path { get; }

        /// <summary>
        /// 文件的大小
        /// </summary>
        long Length { get; }

        /// <summary>
        /// 文件属性
        /// </summary>
        FileAttribute FileAttributes { get; }

        /// <summary>
        /// 是否是目录
        /// </summary>
        bool IsFolder { get; }

        /// <summary>
        /// 文件创建时间
        /// </summary>
        DateTime CreationTime { get; }

        /// <summary>
        /// 文件的最后一次修改时间
        /// </summary>
        DateTime LastWriteTime { get; }

        /// <summary>
        /// 快捷方式路径
        /// </summary>
        string ShortCutPath { get; }

        /// <summary>
        /// 是否有子文件夹
        /// </summary>
        bool HasChildFolder { get; }
    }
}
