// Stand-in for the out-of-process media-information server that 020 asks for a file's streams
// and a video frame (its COM interface IRemoteMediaInfo and the helper that activates it). The
// server is not part of this source, and COM activation is a host this machine lacks: CreateInstance
// answers as on a machine where the server is not registered.
using System.Runtime.InteropServices;
using Syromex.COM;

namespace Syromex.Multimedia.MediaInfo
{
    public interface IRemoteMediaInfo
    {
        IMediaFileInfo GetMediaInfo(string fileName, IComStreamSource source, FILE_TYPE fileType, DEC_MODEL decodeModel);
        IMarshalBitmapData GetThumbnail(string fileName, IComStreamSource source, int width, int height, DEC_MODEL decodeModel, ref double time);
    }

    public static class RemoteMediaInfoHelper
    {
        /// <summary>REGDB_E_CLASSNOTREG: the class is not registered.</summary>
        const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);

        public static IRemoteMediaInfo CreateInstance()
        {
            throw new COMException("The media-information server is not registered on this machine.", REGDB_E_CLASSNOTREG);
        }
    }
}
