using Syromex.COM;
using Syromex.Multimedia.Interfaces;

namespace Syromex.Multimedia.MediaInfo
{
    /// <summary>
    /// Reads a media file's information (its programs and streams) from a named source, through
    /// the engine's decode manager (MediaDecodeManager).
    /// </summary>
    public interface IRemoteMediaInfo
    {
        IMediaFileInfo GetMediaInfo(string fileName, IComStreamSource source, FILE_TYPE fileType = FILE_TYPE.FILE_TYPE_UNKNOW, DEC_MODEL decodeModel = DEC_MODEL.AUTO);
    }

    public static class RemoteMediaInfoHelper
    {
        public static IRemoteMediaInfo CreateInstance()
        {
            return new RemoteMediaInfo();
        }

        private class RemoteMediaInfo : IRemoteMediaInfo
        {
            /// <summary>
            /// Null when the decode manager finds no media in the source.
            /// </summary>
            public IMediaFileInfo GetMediaInfo(string fileName, IComStreamSource source, FILE_TYPE fileType, DEC_MODEL decodeModel)
            {
                IMediaInfo mediaInfo = MediaDecodeManager.GetMediaInfo(fileName, source, fileType, decodeModel);
                return mediaInfo != null ? new MediaFileInfo(mediaInfo, fileName) : null;
            }
        }
    }
}
