/*
 * Declares the media contracts. MediaAttributes is a 64-bit flag set of item attributes. IMedia
 * adds a media type and creation and modification times. Visual media add a resolution, and photos
 * add an orientation and coordinates. Playable media add a duration, and a list holds playable
 * media. IPhoto and IPlayableMedia build on IMedia and also take an object id key.
 */
using System;
using System.Collections.Generic;
 

namespace ZALRELIN.Device
{   
    [Flags]
    public enum MediaAttributes : long
    {
        None = 0,
        CanRemove = 1,
        CanRename = 2,
        CanModify = 4,

        /// <summary>
        /// CanAdd is 128, which is bit 7. It sits between IsMovingPlace (bit 6) and Folder (bit 8),
        /// so each of bits 0 to 43 has exactly one name and no two flags overlap.
        /// </summary>
        CanAdd = 128,

        NewAdded = 1 << 3,
        IsUploading = 1 << 4,
        IsDeleteting = 1 << 5,
        IsMovingPlace = 1 << 6,

        // The backup archive's folders and playlists (MobileSync) carry these.
        Folder = 1 << 8,
        Local = 1 << 9,
        AMS = 1 << 10,
        RestrictPutAsInFile = 1 << 11,
        RestrictPutAsInDB = 1 << 12,
        RestrictPutAsThumbnail = 1 << 13,
        FileGenerate = 1 << 14,
        ModifiedLocal = 1 << 15,
        ModifiedInternal = 1 << 16,

        // The BB10 backup's folders and items (DeviceSync) carry these.
        Move = 1 << 17,
        CreateNewFolder = 1 << 18,
        Dirty = 1 << 19,
        NoExtendedInfo = 1 << 20,

        // The Windows Phone's photo folders (ContactSync) carry these.
        Modified = 1 << 21,
        ReadOnly = 1 << 22,
        Computed = 1 << 23,
        Image = 1 << 24,

        // The Android device (App.Sms) uses these.
        Busy = 1L << 25,
        Thumbnail = 1L << 26,
        CanDecode = 1L << 27,
        SyncItem = 1L << 28,
        Visible = 1L << 29,
        NotExist = 1L << 30,
        CanRemoveItems = 1L << 31,
        CanAddItems = 1L << 32,
        CanGetThumbnail = 1L << 33,
        CanGetEnumerator = 1L << 34,
        CanGetCount = 1L << 35,
        CanCreate = 1L << 36,
        Music = 1L << 37,
        RingTone = 1L << 38,
        Podcast = 1L << 39,
        Others = 1L << 40,
        // The iPod's media items and folders (App.Media) carry these.
        Hidden = 1L << 41,
        CanRead = 1L << 42,
        /// <summary>The item's thumbnail was changed and is not saved yet.</summary>
        ThumbnailChanged = 1L << 43,
    }    

    public partial interface IMedia : IFileMedia, IBaseMedia, IDataItem, IMobileItemSync
    {
        MediaType MediaType { get; }

        DateTime CreateTime { get; set; }
        DateTime ModifiedTime { get; set; }        
    }    

    public interface IVisualMedia : IMedia
    {
        System.Drawing.Size Resolution { get; }        
    }

    /// <summary>
    /// Each value is a multiple of 90, listed out of numeric order: Down is 180 and Right is 270.
    /// </summary>
    public enum PhotoOrientation
    {
        Up = 0,
        Left = 90,
        Right = 270,
        Down = 180,
    }

    public interface IPhoto : IVisualMedia, IObjectIdKeyDataItem
    {
        PhotoOrientation Orientation { get; }        

        double Longitude { get; }
        double Latitude { get; }
    }

    public interface IPlayableMedia : IMedia, IBaseMetaInfo, IObjectIdKeyDataItem
    {
        double Duration { get; }
    }

    public interface IPlayableMediaList : System.Collections.ICollection
    {
        IPlayableMedia Add(string destFileName, MediaCategoryType category);
        /// <summary>
        /// A string argument binds to this overload, not to Find(object). To look up an id that
        /// happens to be a string, cast it to object first.
        /// </summary>
        IPlayableMedia Find(string path);
        IPlayableMedia Find(object id);
        bool Contains(IPlayableMedia value);
        void Clear();
        bool Remove(IPlayableMedia value);
        void RemoveAt(int index);
        IPlayableMedia this[int index] { get; }
    }    
}
