/*
 * Read-only name, reused by the file system, file and directory contracts.
 */
namespace ZALRELIN.Device
{
    public interface IFileInfoName
    {
        string Name { get; }
    }
}
