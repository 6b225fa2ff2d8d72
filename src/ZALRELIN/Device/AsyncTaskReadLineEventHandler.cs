
/*
 * Event signature raised with AsyncTaskReadLineEventArgs for each line read.
 */
namespace ZALRELIN.Device
{
    public delegate void AsyncTaskReadLineEventHandler(object sender, AsyncTaskReadLineEventArgs e);
}
