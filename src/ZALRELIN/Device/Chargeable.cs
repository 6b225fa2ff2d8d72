namespace ZALRELIN.Device
{
    /// <summary>
    /// 电源的可充状态。
    /// </summary>
    public enum Chargeable
    {
        /// <summary>
        /// 未知。
        /// </summary>
        Unknown,
        /// <summary>
        /// 正在充电。
        /// </summary>
        Charging,
        /// <summary>
        /// 放电。
        /// </summary>
        DisCharging,
        /// <summary>
        /// 未充电。
        /// </summary>
        NotCharging,
        /// <summary>
        /// 充满。
        /// </summary>
        Full
    }
}
