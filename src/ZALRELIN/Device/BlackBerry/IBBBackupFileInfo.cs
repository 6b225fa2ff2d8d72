/*
 * Extends IBackupFileInfo with read-only package details: a packet-kind flag, two identifier
 * strings, a decompressed flag and the package size.
 */
namespace ZALRELIN.Device.BlackBerry
{
    public interface IBBBackupFileInfo : IBackupFileInfo
    {
        bool IsBB10Packet { get; }
        string BlackBerryId { get; }
        string DevicePin { get; }
        bool Decompressed { get; }
        long PackageSize { get; }
    }
}
