using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 备份文件基本信息接口
    /// </summary>
    public interface IBackupFileInfo
    {
        /// <summary>
        /// 备份文件的名称
        /// </summary>
        string Name { get;}

        /// <summary>
        /// 文件在文件管理器中的路径
        /// </summary>
        string FilePath { get; }

        /// <summary>
        /// 文件的创建时间
        /// </summary>
        DateTime CreationTime { get;}

        /// <summary>
        /// 设备IOS8及以后的版本才能获取此属性，其他版本默认为null
        /// </summary>
        IMobileDevice Device { get; }

        /// <summary>
        /// 备份文件是否加密
        /// </summary>
        bool IsEncryption { get; }

        /// <summary>
        /// 删除文件
        /// </summary>
        void Delete();
    }
}
