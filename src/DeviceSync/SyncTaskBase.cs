using ZALRELIN.Device;

namespace DeviceSync
{
    /// <summary>
    /// Base for a manager whose data is loaded as a whole by one task; keeps its own state and
    /// version counter.
    /// </summary>
    internal abstract class SyncTaskBase
    {
        protected SyncState syncState;
        protected int syncVersion;

        protected abstract bool ExecuteLoad(AsyncTask task, object userState);

        private bool LoadWorker(AsyncTask task, object userState)
        {
            bool success = ExecuteLoad(task, userState);
            syncState = success ? SyncState.Loaded : SyncState.Error;
            // The version is raised when a load finishes, whether it succeeded or not.
            ++syncVersion;
            return success;
        }

        /// <summary>
        /// Starts the load; the state is Loading from here until the task ends.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            syncState = SyncState.Loading;
            AsyncTask task = new AsyncTask(LoadWorker, null, completed, userState);
            task.Start();
            return task;
        }

        public SyncState SyncState
        {
            get { return syncState; }
        }

        public int SyncVersion
        {
            get { return syncVersion; }
        }

        public virtual MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Read; }
        }
    }
}
