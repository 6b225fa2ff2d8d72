using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 设备备份文件的基本信息接口
    /// </summary>
    public interface IBackupDeviceBaseInfo
    {
        /// <summary>
        /// 备份文件的绝对路径
        /// </summary>
        string Path { get; set; }

        /// <summary>
        /// 文件创建的时间
        /// </summary>
        DateTime AddedTime { get; }

        /// <summary>
        /// 文件修改的时间
        /// </summary>
        DateTime ModifiedTime { get; }
    }
}
