/*
 * Read-side directory navigation: each name lookup yields a child directory source or file stream
 * source.
 */
namespace ZALRELIN.Device
{
    public interface IDirectorySource
    {
        IDirectorySource GetDirSource( string childDir );

        IFileStreamSource GetFileSource( string fileName );
    }
}
