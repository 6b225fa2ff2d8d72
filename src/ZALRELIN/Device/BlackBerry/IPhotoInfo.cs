/*
 * Read-only description of a media item, with PhotoType telling a still photo from a video, plus
 * path, size and creation time.
 */
using System;

namespace ZALRELIN.Device.BlackBerry
{
    public enum PhotoType
    {
        Photo = 0,
        Video = 1
    }

    public interface IPhotoInfo
    {
        int Id { get; }
        string Title { get; }
        
        string Path { get; }
        long Size { get; }
        DateTime CreateTime { get; }

        PhotoType Type { get; }
    }
}
