namespace ZALRELIN.Device
{
    /// <summary>
    /// 媒体文件信息接口
    /// </summary>
    public interface IBaseMetaInfo
    {
        /// <summary>
        /// 艺术家名称
        /// </summary>
        string Artist { get; set; }

        /// <summary>
        /// 唱片集名称
        /// </summary>
        string Album { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        string Genre { get; set; }

        /// <summary>
        /// 年
        /// </summary>
        int Year { get; set; }
    }
}
