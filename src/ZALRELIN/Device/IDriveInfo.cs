/*
 * Drive capacity figures: total size and available free space, each as a long.
 */
namespace ZALRELIN.Device
{
    public interface IDriveInfo
    {
        long TotalSize { get; }
        long AvailableFreeSpace { get; }
    }
}
