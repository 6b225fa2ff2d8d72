using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 指定在应用程序进行安装操作时的卸载选项。
    /// </summary>
    [Flags]
    public enum AppUninstallOptions
    {
        /// <summary>
        /// 未指定任何选项。
        /// </summary>
        None = 0,
        /// <summary>
        /// 默认选项。
        /// </summary>
        Default = 0,
        /// <summary>
        /// 保留数据。
        /// </summary>
        KeepData = 1,
    }
}
