/*
 * Single-member delete contract, combined into file, directory and stream-storage interfaces.
 */
namespace ZALRELIN.Device
{
    public interface IFileInfoDelete
    {
        void Delete();
    }
}
