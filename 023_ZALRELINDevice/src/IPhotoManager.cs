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
        Delete = 0x200,
        DeleteItem = Delete,
        Export = 0x400,
        Import = 0x800,
        ModifyMetadata = 0x1000,
        CreateList = 0x2000,
        DeleteList = 0x4000,
        ModifyList = 0x8000,
        FromDevice = 0x10000,
        ToDevice = 0x20000,
        ToOtherDevice = 0x40000,
        SaveToFile = 0x80000,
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

        User = 9,
        Favorite = 10,
        Screenshot = 11,
        Playlist = 12,
    }

    public enum PhotoType
	{
		Camera,
		AllPhotos,
	};
}
