/*
 * Enumerates five values: BB (6) equals AB plus Z, and CB (0xf001f) contains the bits of I, AB and
 * Z.
 */
namespace A
{
    public enum JXJ
    {
        AB = 2,
        BB = 6,
        CB = 0xf001f,
        I = 1,
        Z = 4
    }
}
