/*
 * Readable stream provider: reports existence and length and opens a read stream with FileOptions.
 */
namespace ZALRELIN.Device
{
    public interface IStreamSource : IFileInfoExists, IFileInfoLength
    {
        System.IO.Stream OpenRead( System.IO.FileOptions options );
    }
}
