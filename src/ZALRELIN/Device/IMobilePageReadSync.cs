/*
 * Declares a paged load that takes a page size, a per-page handler and a completion handler.
 */
namespace ZALRELIN.Device
{
    public interface IMobilePageReadSync
    {
        IAsyncTask Load(int pageSize, SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState);
    }
}
