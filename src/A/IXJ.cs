/*
 * Enumerates four single-bit high values, declared out of numeric order and without a Flags
 * attribute.
 */
namespace A
{
    public enum IXJ
    {
        AB = 0x10000000,
        BB = 0x4000000,
        I = 0x8000000,
        Z = 0x1000000
    }
}
