// Stand-in for COM activation of the media-converter server (Syromex.Multimedia.Converter, ProgId
// Syromex.Multimedia.RemoteMediaConverter3, CoRemoteMediaConverter). COM activation of an
// out-of-process server is a host this machine lacks, so the converter is created in this process;
// its conversions then stop where that server stops, at the multimedia engine's stand-in.
namespace Syromex.Multimedia.Converter
{
    public static class RemoteMediaConverterHelper
    {
        public static IRemoteMediaConverter CreateInstance()
        {
            return new RemoteMediaConverter();
        }
    }
}
