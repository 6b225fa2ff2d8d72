using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 指定在应用程序进行安装操作时的安装选项。
    /// </summary>
    [Flags]
    public enum AppInstallOptions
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
        /// 覆盖已经安装的文件。
        /// </summary>
        Overwrite = 1,
        /// <summary>
        /// 允许降级覆盖。
        /// </summary>
        AllowDowngrade = 2,
        /// <summary>
        /// 强制覆盖。
        /// </summary>
        ForceOverwrite =3,

        // The Android device (App.Sms) uses these.
        System = 4,
        Daemon = 8,
    }
}
