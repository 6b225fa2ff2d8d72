
namespace ZALRELIN.Device
{
    /// <summary>
    /// 媒体文件管理基础接口，包括音乐、视频、游戏、图书、壁纸等媒体文件的管理
    /// </summary>
    public interface IMediaLibManager : IMobileListSync, IPlaylistManager, IMediaCategoryManager, IMediaCapacitability
    {
        /// <summary>
        /// All playable media.
        /// </summary>
        IPlayableMediaList Medias { get; }
        /// <summary>
        /// Media categories.
        /// </summary>
        IMediaCategoryList Categories { get; }

        /// <summary>
        /// 获取多媒体支持的文件类型
        /// </summary>
        /// <param name="category">文件类型</param>
        /// <returns></returns>
        string[] GetSupportFileExtensions(MediaCategoryType category);

        /// <summary>
        /// 获取多媒体文件的编码参数
        /// </summary>
        /// <param name="sourceMediaType">多媒体文件类型</param>
        /// <param name="toCategory">转换类型</param>
        /// <returns></returns>
        IEncodeParams GetEncodeParams(MediaType sourceMediaType, MediaCategoryType toCategory);
    }
}
