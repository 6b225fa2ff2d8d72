/*
 * Groups the device's brightness, wallpaper, sound and date-time setting objects behind get-only
 * properties.
 */
namespace ZALRELIN.Device
{
    public interface IDeviceSettings
    {
        IBrightnessSetting BrightnessSetting { get; }

        IWallpaperSetting WallpapaperSetting { get; }

        ISoundSetting SoundSetting { get; }

        IDatetimeSetting DatetimeSetting { get; }
    }
}
