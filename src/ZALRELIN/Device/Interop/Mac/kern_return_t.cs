/*
 * Names macOS kernel return codes as unsigned 32-bit enum values.
 */
namespace ZALRELIN.Device.Interop.Mac
{
    public enum kern_return_t : uint
    {
        SUCCESS = 0x0U,
        INVALID_ADDRESS = 0x1U,
        Error = 0xE00002BC,
        Timeout = 0xE00002D6
    }
}
