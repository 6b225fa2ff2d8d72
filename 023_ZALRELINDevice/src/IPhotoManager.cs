using System;


namespace ZALRELIN.Device
{
    /// <summary>
    /// Each value is its own bit, so a manager can report several capabilities joined with |.
    /// </summary>
    [Flags]
    public enum MediaCapacitability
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
        Write = 0x200,
        Delete = 0x400,
        Category = 0x800,
        Include_MusicArtist = 0x1000,
        Include_MusicAlbum = 0x2000,
        Include_MusicGenres = 0x4000,
        ReadRecentPlaylist = 0x8000,
        TranscodeDestination = 0x10000,
        WriteLiteral = 0x20000,
        WriteOptimize = 0x40000,
    }

    public interface IPhotoManager : IMobileListSync,
                                     IFavoriteManager,
                                     IMediaCapacitability
    {
        IPhotoFolderList Folders { get; }        
        int PhotoCount { get; }
    }
   
    /// <summary>
    /// The values are fixed numbers from 0 to 8; keep them stable when adding new ones.
    /// </summary>
    public enum MediaFolderCategory
    {
        None = 0,
        Library = 1,
        Camera = 2,
        Download = 3,

        /// <summary>
        /// Virtual and the stream categories come after the folder categories that exist on disk.
        /// </summary>
        Virtual = 4,
        MyStream = 5,
        SharedStream = 6,

        CloudCamera = 7,
        RecentlyDeleted = 8,
    }

    public enum PhotoType
	{
		Camera,
		AllPhotos,
	};
}
