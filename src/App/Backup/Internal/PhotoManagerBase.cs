using ZALRELIN.Device;

namespace App.Backup.Internal
{
    /// <summary>
    /// The photo manager's read side: Load runs ExecuteTask, which reads the photos from the
    /// archive, on a task; each successful load raises SyncVersion.
    /// </summary>
    internal abstract class PhotoManagerBase
    {
        private int syncVersion;

        public SyncState SyncState { get; protected set; }

        public int SyncVersion
        {
            get { return syncVersion; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Read; }
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            return SyncTask.Start(ExecuteTask, true, SetLoadState, completed, userState);
        }

        private void SetLoadState(SyncState state)
        {
            SyncState = state;
            if (state == SyncState.Loaded)
            {
                syncVersion++;
            }
        }

        protected abstract bool ExecuteTask(AsyncTask sender, object userState);
    }
}
