using ZALRELIN.Device;

namespace ZALRELIN.Common
{
    public static partial class MimeTypes
    {
        /// <summary>
        /// The kind of media that a MIME type names, from its top-level type.
        /// </summary>
        public static MediaType MediaTypeByMimeType(string mimeType)
        {
            if (string.IsNullOrEmpty(mimeType))
                return MediaType.Unknown;
            string mime = mimeType.Trim().ToLowerInvariant();
            if (mime == TextVCard || mime == TextXVCard)
                return MediaType.vCard;
            if (mime.StartsWith("audio/"))
                return MediaType.Audio;
            if (mime.StartsWith("video/"))
                return MediaType.Video;
            if (mime.StartsWith("image/"))
                return MediaType.Image;
            if (mime.StartsWith("text/"))
                return MediaType.Text;
            return MediaType.Unknown;
        }

        public static MediaType MediaTypeByFileName(string fileName)
        {
            return MediaTypeByMimeType(MimeTypeByFileName(fileName));
        }
    }
}
