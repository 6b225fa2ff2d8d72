namespace ZALRELIN.Device
{
    /// <summary>
    /// Per-category counts, filled by read sync.
    /// </summary>
    public interface IDataStatistics : IMobileReadSync
    {
        /// <summary>
        /// 联系人
        /// </summary>
        IStatItem Contacts { get; }

        /// <summary>
        /// 短信
        /// </summary>
        IStatItem Sms { get; }

        /// <summary>
        /// 应用
        /// </summary>
        IStatItem AppInfo { get; }

        /// <summary>
        /// 照片
        /// </summary>
        IStatItem Photos { get; }

        /// <summary>
        /// 音乐
        /// </summary>
        IStatItem Musics { get; }

        /// <summary>
        /// 媒体
        /// </summary>
        IStatItem Medias { get; }

        /// <summary>
        /// 歌单
        /// </summary>
        IStatItem Playlists { get; }

        /// <summary>
        /// 视频
        /// </summary>
        IStatItem Movies { get; }

        /// <summary>
        /// 通话记录
        /// </summary>
        IStatItem Calllog { get; }

        /// <summary>
        /// 日历记录
        /// </summary>
        IStatItem Events { get; }

        /// <summary>
        /// 电子书
        /// </summary>
        IStatItem Books { get; }

        /// <summary>
        /// 彩信
        /// </summary>
        IStatItem MMS { get; }
    }
}
