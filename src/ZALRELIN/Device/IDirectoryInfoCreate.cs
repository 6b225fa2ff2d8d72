/*
 * Single-member contract for creating the directory, shared by directory info and storage.
 */
namespace ZALRELIN.Device
{
    public interface IDirectoryInfoCreate
    {
        void Create();
    }
}
