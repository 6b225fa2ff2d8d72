/*
 * Directory node contract: look up child directories or files by name, list both kinds of
 * children, and delete with an optional recursive flag.
 */
namespace ZALRELIN.Device
{
    public interface IDirectoryInfo : IFileSystemInfo, IDirectoryInfoCreate, IFileInfoExists, IFileInfoName, IFileInfoDelete
    {
        IDirectoryInfo GetDir( string childDir );

        IFileInfo GetFile( string fileName );

        void Delete( bool recursive );
        IDirectoryInfo[] GetDirs();
        IFileInfo[] GetFiles();
    }
}
