namespace ZALRELIN.Device
{
    /// <summary>
    /// 指定记录所在存储媒体类型。
    /// </summary>
    public enum StoreMedium
    {
        /// <summary>
        /// 未知存储类型。
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// 本地存储。
        /// </summary>
        Local = 1,
        /// <summary>
        /// 云存储。
        /// </summary>
        Cloud = 2,
        /// <summary>
        /// SIM卡存储。
        /// </summary>
        SIM = 3
    }
}
