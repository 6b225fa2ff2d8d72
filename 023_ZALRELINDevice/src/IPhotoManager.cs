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

        // The backup archive's managers (011) report these.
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
        ReadWrite = Read | Save,
        All = 0xFFFFF,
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

        Playlist = 9,

        Screenshots = 10,
    }

    public enum PhotoType
	{
		Camera,
		AllPhotos,
		// A photo or a video of the Windows Phone's camera folders (033).
		Photo,
		Video,
	};
}
