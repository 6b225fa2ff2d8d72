/*
 * Declares photo folders, each holding a photo list, and a folder list with a camera-folder
 * shortcut. Folders are added by path and category. Photos are added by destination file name, or
 * with an explicit media type and times.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace ZALRELIN.Device
{
    /// <summary>
    /// IPhotoAlbum already derives from IMediaFolder, so naming it again adds nothing. Any photo
    /// folder can be passed where an album is expected.
    /// </summary>
    public interface IPhotoFolder : IMediaFolder, 
                IPhotoAlbum                
    {
        IPhotoList Items { get; }
    }

    public interface IPhotoFolderList : ICollection
    {
        IPhotoFolder Add(string path, MediaFolderCategory category);
        IPhotoFolder Find(string path);
        IPhotoFolder CameraFolder { get; }
        void Clear();
        bool Remove(IPhotoFolder value);
        void RemoveAt(int index);
        IPhotoFolder this[int index] { get; }
    }

    public interface IPhotoList : ICollection
    {
        IPhoto Add(string destFileName);
        IPhoto Add(string destFileName,
                MediaType mediaType,
                DateTime createTime,
                DateTime modifiedTime);
        IPhoto Find(object id);
        void Clear();
        bool Remove(IPhoto value);
        void RemoveAt(int index);
        IPhoto this[int index] { get; }

    }
}
