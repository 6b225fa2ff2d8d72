
/*
 * Signature for a callback on an IAsyncTaskExecution that returns bool.
 */
namespace ZALRELIN.Device
{
    public delegate bool AsyncTaskExecutionHandler(IAsyncTaskExecution sender, object userState);
}
