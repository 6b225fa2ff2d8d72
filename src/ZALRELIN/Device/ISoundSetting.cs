/*
 * Declares two syncable setting groups. One holds a wallpaper string. The other holds ringer and
 * media volume as ints, call, notification and alarm ringtones as strings, and silent and vibrate
 * switches.
 */
namespace ZALRELIN.Device
{    
    public interface IWallpaperSetting : IMobileSync
    {
        string Wallpaper
        {
            get;
            set;
        }        
    }


    public interface ISoundSetting : IMobileSync
    {
        int RingerVolume
        {
            get;
            set;
        }
        int MediaVolume
        {
            get;
            set;
        }

        string CallRingtone {
            get; set;
        }

        string NotifyRingtone {
            get; set;
        }

        string AlarmRingtone {
            get; set;
        }

        bool Silent {
            get; set;
        }

        bool Vibrate {
            get; set;
        }
    }
}
