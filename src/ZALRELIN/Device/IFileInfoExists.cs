/*
 * Read-only existence flag, reused by file, directory, stream source and storage contracts.
 */
namespace ZALRELIN.Device
{
    public interface IFileInfoExists
    {
        bool Exists { get; }
    }
}
