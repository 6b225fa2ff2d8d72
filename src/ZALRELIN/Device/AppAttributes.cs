using System;

namespace ZALRELIN.Device
{
    /// <summary>
	/// 指定应用程序的附加属性。
	/// </summary>
    [Flags]
    public enum AppAttributes
    {
        /// <summary>
        /// 未指定。
        /// </summary>
        None = 0,
        /// <summary>
        /// 指定应用程序是设备的系统应用程序。
        /// </summary>
        IsSystem = 1 << 1,
        /// <summary>
        /// 指定应用程序为一个常驻进程。
        /// </summary>
        IsDaemon = 1 << 2,
        /// <summary>
        /// 指定程序是运行中的。
        /// </summary>
        IsRunning = 1 << 3,
        /// <summary>
        /// 指定不能够转移存储位置。
        /// </summary>
        CanntMove = 1 << 4,
        /// <summary>
        /// 指定程序能够开机启动。
        /// </summary>
        IsBoot = 1 << 5,

        // The Android device (App.Sms) uses these.
        CanUninstall = 1 << 6,
    }
}
