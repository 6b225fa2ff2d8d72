/*
 * File-stream request for a thumbnail. Both constructors call the read-mode base constructor, then
 * replace the action with thumbnail and add the media id, thumbnail type and requested width and
 * height. The first constructor also carries a port, while the second leaves it 0. Length is
 * always 0.
 */
using App.Sms;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    public class MediaThumbnailQuery : FileStreamQuery
    {
        public int mediaid;
        public ThumbnailType mediatype;
        public int width;
        public int height;
        public MediaThumbnailQuery(int mediaId, string path, int port, ThumbnailType mediaType,int width, int height)
            : base(path, FileStreamMode.read, port, 0)
        {
            // This has to follow the base call, which sets the action to read for
            // FileStreamMode.read; fileMode stays read.
            action = FileAction.thumbnail;
            this.mediaid = mediaId;
            this.mediatype = mediaType;
            this.width = width;
            this.height = height;
        }
        /// <summary>
        /// Without a port, so the base receives 0 for it.
        /// </summary>
        public MediaThumbnailQuery(int mediaId, string path, ThumbnailType mediaType, int width, int height)
            : base(path, FileStreamMode.read, 0, 0)
        {
            action = FileAction.thumbnail;
            this.mediaid = mediaId;
            this.mediatype = mediaType;
            this.width = width;
            this.height = height;
        }
    }
}
