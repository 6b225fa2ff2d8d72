using ZALRELIN.Device;

namespace App.Backup.Internal
{
    /// <summary>
    /// A list of the contact manager whose Load runs OnRead and whose Save runs OnWrite, each on a
    /// task.
    /// </summary>
    internal abstract class DataItemCollection<T, TI> : DataItemList<T, TI> where T : IDataItem, TI
    {
        private SyncState syncState;

        public SyncState SyncState
        {
            get { return syncState; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.ReadWrite; }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Load | MobileSyncMethods.ListSave; }
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            return SyncTask.Start(OnRead, true, s => syncState = s, completed, userState);
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            return SyncTask.Start(OnWrite, false, s => syncState = s, completed, userState);
        }

        public IAsyncTask Save(SyncCompletedHandler completed, SyncItemCompletedHandler itemCompleted, object userState)
        {
            return Save(completed, userState);
        }

        protected abstract bool OnRead(AsyncTask task, object state);

        protected abstract bool OnWrite(AsyncTask task, object state);
    }
}
