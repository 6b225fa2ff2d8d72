/*
 * Enumerates device media categories as bit flags with composite masks, plus a separate media type
 * set with aliases.
 */
using System;

namespace ZALRELIN.Device
{
    [Flags]
    public enum MediaCategoryType
    {
        Unknown = 0,
        Music = 1,
        Movie = 2,
        Photo = 4,
        CameraPhoto = 8,
        CameraVideo = 16,
        Tones = 32,
        VoiceMemos = 64,
        Podcast = 128,
        iTunesU = 256,
        MusicVideo = 512,
        TVShow = 1024,
        AudioBook = 2048,
        HomeVideos = 4096,
        Book = 8192,
        Data = 16384,
        Keybag = 32768,
        Screenshot = 65536,
        /// <summary>
        /// Composite masks: Media is 8067, the bits of Music, Movie, Podcast, iTunesU, MusicVideo,
        /// TVShow, AudioBook and HomeVideos; AllVideo (6018) is Media without Music and AudioBook;
        /// AllAudio (2945) is Music, Podcast, iTunesU and AudioBook.
        /// </summary>
        Media = 8067,
        AllVideo = 6018,
        AllAudio = 2945,

        // The Android device (App.Sms) uses these.
        App = 65536,
        /// <summary>Media of no other category.</summary>
        Other = 131072,
    }

    public enum MediaType
    {
        Unknown = 0,
        Audio = 1,
        Video = 2,
        Image = 4,
        App = 8,
        Text = 16,
        Book = 32,
        Playlist = 64,
        Archive = 128,
        /// <summary>
        /// Media is Audio plus Video (1 + 2).
        /// </summary>
        Media = 3,
        vCard = 256,
        TextFile = 512,
        Photo = Image,
        Music = Audio,
        OnQueueVideo = 1024,
        Calendar = 2048,
        Location = 4096,
        RingTone = 8192,
    }
}
