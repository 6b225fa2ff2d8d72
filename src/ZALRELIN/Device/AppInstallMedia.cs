using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 应用程序存储媒体。
    /// </summary>
    public enum AppInstallMedia
    {
        /// <summary>
        /// 未知。
        /// </summary>
        Unknown = -1,
        /// <summary>
        /// 自动识别。
        /// </summary>
        Auto = 0,

        /// <summary>
        /// 本机存储。
        /// </summary>
        Memory,
        /// <summary>
        /// SD卡。
        /// </summary>
        SD
    }
    
}
