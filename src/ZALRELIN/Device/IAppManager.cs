namespace ZALRELIN.Device
{
    /// <summary>
    /// 提供对应用程序管理器的抽象。
    /// </summary>
    public interface IAppManager : IMediaCapacitability
    {
        /// <summary>
        /// 返回应用列表集合。
        /// </summary>
        IAppItemList Applications { get; }
        /// <summary>
        /// 指示设备是否允许非市场安装。
        /// </summary>
        bool IsAllowUnMarketInstall { get; }
    }
}
