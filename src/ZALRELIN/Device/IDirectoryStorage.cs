/*
 * Write-side directory contract: check existence, create, and get storage for child files or
 * subdirectories by name.
 */
namespace ZALRELIN.Device
{
    public interface IDirectoryStorage : IFileInfoExists, IDirectoryInfoCreate
    {
        IStreamStorage GetFileStorage( string fileName );

        IDirectoryStorage GetDirStorage( string dirName );
    }
}
