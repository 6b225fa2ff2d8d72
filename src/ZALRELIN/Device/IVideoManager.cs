/*
 * Declares videos as playable media with no extra members, folders that hold a video list, a
 * folder list with a camera-folder shortcut, and a manager with folders, a video count, list sync
 * and capability flags. Unlike IPhotoList, IVideoList offers no Find, so lookups go through the
 * indexer.
 */
using System.Collections.Generic;

using System.Collections;

namespace ZALRELIN.Device
{
    public interface IVideo : IPlayableMedia
    {
    }

    public interface IVideoFolder : IMediaFolder,IBaseFolder
    {
        IVideoList Items { get; }
    }

    public interface IVideoFolderList : ICollection
    {
        IVideoFolder Add(string path, MediaFolderCategory category);
        IVideoFolder Find(string path);
        IVideoFolder CameraFolder { get; }
        void Clear();
        bool Remove(IVideoFolder value);
        void RemoveAt(int index);
        IVideoFolder this[int index] { get; }
    }

    public interface IVideoList : ICollection
    {
        IVideo Add(string destFileName);
        IVideo Add(string destFileName, MediaCategoryType category);
        void Clear();
        bool Remove(IVideo value);
        void RemoveAt(int index);
        IVideo this[int index] { get; }
    }

    public interface IVideoManager : IMobileListSync,
                                     IMediaCapacitability
    {
        IVideoFolderList Folders { get; }
        int VideoCount { get; }
    }
}
