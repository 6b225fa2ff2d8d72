/*
 * Television signal standards, ending with UnSpecified at 5.
 */
namespace ZALRELIN.Device
{
    public enum EPTVNorm
    {
        Component = 0,
        PAL = 1,
        NTSC = 2,
        SECAM = 3,
        MAC  = 4,
        UnSpecified = 5
    }
}
