/*
 * Declares the photo manager and its supporting enums. MediaCapacitability is a 64-bit flag set
 * that managers report. MediaFolderCategory classifies folders, and PhotoType separates camera,
 * all-photo, photo and video kinds. The manager joins list sync, favorites and capability
 * reporting with its folder list and a photo count.
 */
using System;


namespace ZALRELIN.Device
{
    [Flags]
    public enum MediaCapacitability : long
    {
        Location = 0x01,
        Stream = 0x02,
        RandomAccess = 0x04,
        DenyNotSupported = 0x08,
        FavoriteFolder = 0x10,
        CameraReadOnly = 0x20,
        UserPositioning = 0x40,
        Create = 0x80,
        EditName = 0x100,

        // The backup archive's managers (MobileSync) report these.
        Read = 0x200,
        Save = 0x400,
        SaveAs = 0x800,
        Copy = 0x1000,
        Paste = 0x2000,
        Delete = 0x4000,
        Match = 0x8000,
        PhysicalDelete = 0x10000,
        BusinessCard = 0x20000,
        Album = 0x40000,
        Artwork = 0x80000,
        /// <summary>
        /// Combines Read and Save into 0x600. HasFlag(ReadWrite) is true only when both bits are
        /// set.
        /// </summary>
        ReadWrite = Read | Save,
        /// <summary>
        /// Another name for Delete (0x4000), not a separate bit.
        /// </summary>
        DeleteItem = Delete,
        Export = 0x100000,
        Import = 0x200000,
        ModifyMetadata = 0x400000,
        CreateList = 0x800000,
        DeleteList = 0x1000000,
        ModifyList = 0x2000000,
        FromDevice = 0x4000000,
        ToDevice = 0x8000000,
        ToOtherDevice = 0x10000000,
        SaveToFile = 0x20000000,

        // The BB10 backup's managers (DeviceSync) report these.
        List = 0x40000000L,
        Move = 0x80000000L,
        SupportFile = 0x100000000L,
        SupportFileExt = 0x200000000L,
        MaxImageHeight = 0x400000000L,
        MaxImageWidth = 0x800000000L,
        SupportJpeg = 0x1000000000L,
        SupportLocalPath = 0x2000000000L,
        /// <summary>
        /// 0x3FFFFFFFFF sets bits 0 to 37. All therefore covers Location through SupportLocalPath
        /// (bit 37), but not Sync (bit 38) or any flag after it.
        /// </summary>
        All = 0x3FFFFFFFFFL,

        // The Android device (App.Sms) uses these.
        Sync = 0x4000000000L,
        PrepareSave = 0x8000000000L,
        Transfer = 0x10000000000L,
        Decode = 0x20000000000L,
        Encode = 0x40000000000L,
        Display = 0x80000000000L,
        Add = 0x100000000000L,
        Music = 0x200000000000L,
        Video = 0x400000000000L,
        Photo = 0x800000000000L,
        Enable = 0x1000000000000L,
        // The iPod's media managers (App.Media) report these.
        Category = 1L << 49,
        Include_MusicArtist = 1L << 50,
        Include_MusicAlbum = 1L << 51,
        Include_MusicGenres = 1L << 52,
        ReadRecentPlaylist = 1L << 53,
        TranscodeDestination = 1L << 54,
        WriteLiteral = 1L << 55,
        WriteOptimize = 1L << 56,
    }

    public interface IPhotoManager : IMobileListSync,
                                     IFavoriteManager,
                                     IMediaCapacitability
    {
        IPhotoFolderList Folders { get; }        
        int PhotoCount { get; }
    }
   
    public enum MediaFolderCategory
    {
        None = 0,
        Library = 1,
        Camera = 2,
        Download = 3,

        Virtual = 4,
        MyStream = 5,
        SharedStream = 6,

        CloudCamera = 7,
        RecentlyDeleted = 8,

        Playlist = 9,
        User = 10,
        Favorite = 11,
        Screenshot = 12,
        /// <summary>
        /// Another name for Screenshot; both are 12.
        /// </summary>
        Screenshots = Screenshot,

        // The Android device (App.Sms) uses these.
        OtherPhoto = 13,
    }

    /// <summary>
    /// The values are implicit: Camera 0, AllPhotos 1, Photo 2, Video 3.
    /// </summary>
    public enum PhotoType
	{
		Camera,
		AllPhotos,
		// A photo or a video of the Windows Phone's camera folders (ContactSync).
		Photo,
		Video,
	};
}
