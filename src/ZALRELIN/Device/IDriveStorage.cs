/*
 * Exposes drive information for a storage location through one read-only property.
 */
namespace ZALRELIN.Device
{
    public interface IDriveStorage
    {
        IDriveInfo DriveInfo { get; }
    }
}
