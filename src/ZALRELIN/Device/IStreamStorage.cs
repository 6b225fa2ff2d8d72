/*
 * Writable stream target: creates a stream with FileOptions, reports existence, and supports
 * deletion.
 */
namespace ZALRELIN.Device
{
    public interface IStreamStorage : IFileInfoDelete, IFileInfoExists
    {
        System.IO.Stream Create( System.IO.FileOptions options );
    }
}
