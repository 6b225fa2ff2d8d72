
/*
 * Declares an iOS photo that is fetched into directory storage and carries a live-photo flag.
 */
namespace ZALRELIN.Device
{
    public interface IIOSPhoto
    {
        IAsyncTask Get(IDirectoryStorage storage, SyncCompletedHandler completed, object userState);

        bool IsLivePhoto { get; }
    }
}
