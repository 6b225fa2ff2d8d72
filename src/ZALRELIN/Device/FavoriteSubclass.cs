/*
 * Favorite subclass codes. None and User share zero, named kinds count up from one, and a second
 * group runs from Selfies at -1 down to TimelinePhotos at -12.
 */
namespace ZALRELIN.Device
{
    public enum FavoriteSubClass
    {
        None = 0,
        User = 0,
        Default = 1,
        File = 2,
        Face = 3,
        Event = 4,
        Library = 5,
        ReadLater = 6,
        BuildInQueue = 7,
        BlackBerryConnect = 8,
        Selfies = -1,
        Panoramas = -2,
        Videos = -3,
        SloMo = -4,
        TimeLapse = -5,
        Bursts = -6,
        Screenshots = -7,
        AllImport = -8,
        LastImport = -9,
        LivePhotos = -10,
        Photos = -11,
        TimelinePhotos = -12
    }
}
