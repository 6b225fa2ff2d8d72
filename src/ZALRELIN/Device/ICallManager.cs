namespace ZALRELIN.Device
{
    /// <summary>
    /// Gives the call log, hang-up, incoming call events and what the device supports for calls.
    /// </summary>
    public interface ICallManager
    {
        /// <summary>
        /// 通话记录
        /// </summary>
        ICallItemList CallLog { get; }

        /// <summary>
        /// 挂断来电
        /// </summary>
        /// <param name="completed">完成挂断时调用该委托</param>
        /// <returns></returns>
        IAsyncTask Hangup(SyncCompletedHandler completed);

        /// <summary>
        /// 电话呼入事件通知
        /// </summary>
        event CallInEventHandler CallInNotification;

        /// <summary>
        /// 此设备关于通话的功能
        /// </summary>
        CallCapacitabilities Capacitabilities { get; }
    }
}
