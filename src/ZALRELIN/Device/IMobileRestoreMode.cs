using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// EnterRestoreMode and LeaveRestoreMode return bool for success, and each has a matching
    /// event.
    /// </summary>
    public interface IMobileRestoreMode
    {
        /// <summary>
        /// 是否是还原模式状态
        /// </summary>
        bool IsRestoreMode { get; }
        /// <summary>
        /// 进入还原模式
        /// </summary>
        bool EnterRestoreMode();
        /// <summary>
        /// 退出还原模式，重新建立连接本地连接通道
        /// </summary>
        bool LeaveRestoreMode();

        /// <summary>
        /// 进入还原模式的事件
        /// </summary>
        event EventHandler EnteredRestoreMode;
        /// <summary>
        /// 离开还原模式的事件
        /// </summary>
        event EventHandler LeavedRestoreMode;
    }
}
