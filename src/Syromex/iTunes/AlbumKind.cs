/*
 * Codes that Album.Kind maps from header byte 16; Unknown covers every other byte.
 */
namespace Syromex.iTunes
{
    /// <summary>
    /// 专辑类型
    /// </summary>
    public enum AlbumKind
    {
        Normal = 2,
        PodcastSubscription = 3,
        iTunesUSubscription = 6,
        Unknown = 0,
    }
}
