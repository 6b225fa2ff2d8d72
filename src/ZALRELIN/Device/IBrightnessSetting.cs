/*
 * Declares brightness and screen-timeout values that are read and written through the mobile sync
 * interfaces.
 */
namespace ZALRELIN.Device
{
    public interface IBrightnessSetting : IMobileSync, IMobileReadSync, IMobileWriteSync
    {
        int Brightness { get; set; }
        int ScreenTimeout { get; set; }
    }
}
