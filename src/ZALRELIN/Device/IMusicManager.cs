namespace ZALRELIN.Device
{
    /// <summary>
    /// 音乐管理接口
    /// </summary>
    public interface IMusicManager : IMobileListSync, IPlaylistManager, IMediaCategoryManager, IMediaCapacitability
    {
        /// <summary>
        /// 音乐文件列表
        /// </summary>
        IAudioList Musics { get; }
    }
}
