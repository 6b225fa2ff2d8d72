/*
 * Read-only length as a long, shared by file info and stream source contracts.
 */
namespace ZALRELIN.Device
{
    public interface IFileInfoLength
    {
        long Length { get; }
    }
}
