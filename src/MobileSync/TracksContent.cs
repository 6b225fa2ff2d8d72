/*
 * Models video folders: VideoFolderList2 wraps VideoFolder entries, each listing Video2 items that
 * extend AudioFile with a Size resolution.
 */
using System.Drawing;
using System.Xml.Serialization;
using ZALRELIN.Device;

namespace MobileSync
{
    class VideoFolder : PathMediaFolder
    {
        public Video2[] Items;
    }

    class Video2 : AudioFile
    {
        public Size Resolution;
    }

    class VideoFolderList2
    {
        public VideoFolder[] Folders;
    }
}
