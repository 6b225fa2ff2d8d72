/*
 * Declares the open, control-transfer and close contract for USB device I/O implementations.
 */
namespace ZALRELIN.Device.Interop
{
    public interface IUSBIOInterface
    {
        bool Open();
        bool IOCtl(int ctlcode, byte requestType, byte request, ushort value, ushort index, byte[] data, int offset, int count);
        void Close();
    }
}
