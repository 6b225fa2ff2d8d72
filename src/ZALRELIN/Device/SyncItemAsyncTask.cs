namespace ZALRELIN.Device
{
    /// <summary>
    /// A task that saves one item: the item is the task's SyncObject, and when the task completes
    /// its completion handler runs first, then the item handler gets the item with the result.
    /// </summary>
    public class SyncItemAsyncTask : AsyncTask
    {
        private readonly SyncItemCompletedHandler itemCompleted;

        public SyncItemAsyncTask(AsyncTaskWorkCallback work, object argument, SyncCompletedHandler completed,
            object userState, SyncItemCompletedHandler itemCompleted, object item)
            : base(work, argument, completed, userState)
        {
            this.itemCompleted = itemCompleted;
            this.SyncObject = item;
        }

        protected override void OnCompleted(SyncCompletedEventArgs e)
        {
            base.OnCompleted(e);
            SyncItemCompletedHandler handler = this.itemCompleted;
            if (handler != null)
            {
                handler(this, new SyncItemCompletedEventArgs(e, SyncItemAction.None));
            }
        }
    }
}
