using System;
using ZALRELIN.Device;

namespace App.Backup.Internal
{
    /// <summary>
    /// A read-only list of the backup device: Load runs ExecuteTask, which fills the list from the
    /// archive, on a task. A backup is not written, so Save is not supported.
    /// </summary>
    internal abstract class ReadOnlyDataItemList<T, TI> : DataItemList<T, TI> where T : IDataItem, TI
    {
        private SyncState syncState;

        public SyncState SyncState
        {
            get { return syncState; }
            set { syncState = value; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Read; }
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            return SyncTask.Start(ExecuteTask, true, s => syncState = s, completed, userState);
        }

        protected abstract bool ExecuteTask(AsyncTask task, object userState);

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Save(SyncCompletedHandler completed, SyncItemCompletedHandler itemCompleted, object userState)
        {
            throw new NotSupportedException();
        }
    }
}
