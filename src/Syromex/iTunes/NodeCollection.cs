/*
 * Defines the numeric codes used across the library model: media kinds, track property kinds,
 * string encodings, source types, playlist kinds, and the HohmKind codes that key the string
 * properties of tracks, playlists, albums and artists. Every value is written out explicitly, and
 * several enums list members out of numeric order, so a member's position says nothing about its
 * code.
 */
namespace Syromex.iTunes
{
    /// <summary>
    /// 数据类型编号
    /// </summary>
    public enum MediaKind
    {
        Audio = 0,
        Music = 1,
        Movie = 2,
        Podcast = 12,
        AudioPodcast = 4,
        VideoPodcast = 6,
        Audiobook = 8,
        /// <summary>
        /// Several media kinds are a base code plus an extra amount: AudioiTunesUEx 2105344 is
        /// AudioiTunesU 2097152 plus 8192, VideoPodcastEx 8198 is VideoPodcast 6 plus 8192, and
        /// MusicVideoEx 35 is MusicVideo 33 plus 2.
        /// </summary>
        AudioiTunesU = 2097152,
        AudioiTunesUEx = 2105344,
        VideoiTunesU = 2097154,
        VideoiTunesUEx = 2105346,
        MusicVideo = 33,
        MusicVideoEx = 35,
        TVShow = 64,
        TVShowEx = 66,
        AudioRecoding = 1048576,
        Unknown = 8196,
        VideoPodcastEx = 8198,
        Unknown1 = 2105345,
        Epub = 4194304,
        PDF = 8388608,
        Ringtones = 16384,
    }

    /// <summary>
    /// Tracks的附带属性类型编号
    /// </summary>
    public enum TrackPropertyKind
    {
        /// <summary>
        /// Numbered 0 through 35 in sequence, and these numbers differ from the HohmKind codes of
        /// like-named properties; for example, Album is 1 here but 3 in HohmKind.
        /// </summary>
        Name = 0,
        Album = 1,
        Artist = 2,
        Genre = 3,
        Kind = 4,
        Comments = 5,
        Category = 6,
        Location = 7,
        Composer = 8,
        Path = 9,
        Grouping = 10,
        Description = 11,
        DownloadURL = 12,
        iTunesSummary = 13,
        iTunesPodcastKeywords = 14,
        Show = 15,
        EpisodeId = 16,
        AlbumArtist = 17,
        ContentRating = 18,
        AssetInfo = 19,
        SortName = 20,
        SortAlbum = 21,
        SortArtist = 22,
        SortAlbumArtist = 23,
        Copyright = 24,
        VersionName = 25,

        PackageName = 26,

        SortComposer = 27,
        SortSeries = 28,
        FeedURL = 29,

        Flavor = 30,
        CloudArtworkToken = 31,
        ReDownloadParams = 32,
        Acount = 33,

        AlbumFeedURL = 34,
        PodcastUnknown1 = 35,
    }

    /// <summary>
    /// 数据类型编号
    /// </summary>
    public enum PropertyEncoding
    {
        ASCII = 0,
        Unicode = 1,
        UTF8 = 2,
        Windows1252 = 3,
    }

    /// <summary>
    /// 未知对应数据
    /// </summary>
    public enum SourceType
    {
        Podcast = 7,
        Movie = 28,
        TVShow = 29,
        Book = 30,
        App = 31,
        Tones = 32,
        Genre = 33,
        iTunesU = 34,
        Radio = 42,
        ShareLib = 52,
    }

    public enum PlaylistKind
    {
        Master = 0,
        Category = 1,
        PredefinedSmart = 2,
        CustomizedSmart = 3,
        Common = 4,

        /// <summary>
        /// Playlist.Kind answers Smart for a playlist with smart criteria. The members after it
        /// are the distinguished kinds that a built-in playlist keeps in its header, and Kind
        /// answers that kind for such a playlist.
        /// </summary>
        Smart = 5,
        Music = 6,
        Movies = 7,
        TVShows = 8,
        Podcasts = 9,
        AudioBooks = 10,
        Book = 11,
        Tones = 12,
        Genius = 13,
        MusicVideo = 14,
        MusicVideo2 = 15,
        HomeVideos = 16,
        ITunesU = 17,
        Applications = 18,
    }

    /// <summary>
    /// 节点附带的属性类型
    /// </summary>
    public enum HohmKind
    {
        /// <summary>
        /// Codes fall into ranges: up to 60 for track strings, 100 to 108 for playlists, 200 for a
        /// playlist item title, 300 to 306 for albums, 400 for the artist name and the 500s for the
        /// unknowns. Album uses 300, 301, 302 and 305, and Artist uses 400.
        /// </summary>
        Unknown01 = 1,
        MediaTitle = 2,
        Album = 3,
        Artist = 4,
        Genre = 5,
        Kind = 6,
        Comments = 8,
        Category = 9,
        Location = 11,
        Composer = 12,
        Path = 13,
        Grouping = 14,
        Description = 18,
        DownloadURL = 19,
        iTunesSummary = 22,
        iTunesPodcastKeywords = 23,
        Series = 24,
        Episode = 25,
        Unknown1a = 26,
        AlbumArtist = 27,
        ContentRating = 28,
        AssetInfo = 29,
        SortName = 30,
        SortAlbum = 31,
        SortArtist = 32,
        SortAlbumArtist = 33,
        Unknown24 = 36,
        Unknown2b = 43,
        Copyright = 46,
        VersionName = 45,
        PackageName = 47,

        SortComposer = 34,
        SortSeries = 35,
        FeedURL = 37,

        Unknown30 = 48,

        Unknown32 = 50,
        Unknown33 = 51,
        Flavor = 52,

        CloudArtworkToken = 54,
        ReDownloadParams = 56,
        Acount = 60,
        PlaylistTitle = 100,
        SmartCriteria = 101,
        SmartInfo = 102,
        Subscription = 103,
        Unknown69 = 105,
        PodcastUnknown1 = 108,
        PlaylistItemTitle = 200,

        /// <summary>
        /// AlbumFeedURL 305 and ArtisName 400 are listed ahead of AlbumName 300; the listing order
        /// has no effect on their values.
        /// </summary>
        AlbumFeedURL = 305,
        ArtisName = 400,

        AlbumName = 300,
        AlbumNodeArtist = 301,
        AlbumNodeArtist2 = 302,

        AppTitle = 306,
        Unknown1F7 = 503,
        Unknown1FF = 511,
        Unknown202 = 514,
    }
}
