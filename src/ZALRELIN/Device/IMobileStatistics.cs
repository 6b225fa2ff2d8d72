namespace ZALRELIN.Device
{
    /// <summary>
    /// 手机或者内置sd卡的统计信息的接口
    /// </summary>
    public interface IMobileStatistics
    {
        /// <summary>
        /// 最近一次统计的结果数据
        /// </summary>
        IStatItem StatItem { get; }

        /// <summary>
        /// 加载统计信息
        /// </summary>
        /// <param name="completed">统计完成时的回调函数</param>
        /// <param name="userState">回调参数</param>
        /// <returns>返回一个异步操作的状态</returns>
        IAsyncTask LoadStat(SyncCompletedHandler completed, object userState);
    }
}
