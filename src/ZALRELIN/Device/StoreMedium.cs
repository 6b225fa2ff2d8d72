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
        Memory = 1,
        SDCard = 2,
        BuiltinCard = 3,
        /// <summary>
        /// 本地存储。Local is 4, after the three kinds of device storage.
        /// </summary>
        Local = 4,
        /// <summary>
        /// 云存储。
        /// </summary>
        Cloud = 5,
        /// <summary>
        /// SIM卡存储。
        /// </summary>
        SIM = 6
    }
}
