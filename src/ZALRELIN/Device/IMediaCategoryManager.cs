namespace ZALRELIN.Device
{
    /// <summary>
    /// 媒体文件分类管理的接口
    /// </summary>
    public interface IMediaCategoryManager
    {
        /// <summary>
        /// 作者
        /// </summary>
        IAudioCategoryList Artists { get; }

        /// <summary>
        /// 专辑
        /// </summary>
        IAudioCategoryList Albums { get; }

        /// <summary>
        /// 音乐类型
        /// </summary>
        IAudioCategoryList Genres { get; }
    }
}
