using System;
using System.Collections.ObjectModel;
using ZALRELIN.Device;

namespace App.Backup.Internal
{
    /// <summary>
    /// A plain collection of the contact manager (accounts, labels) whose Load runs OnRead and whose
    /// Save runs OnWrite, each on a task; each successful read raises SyncVersion.
    /// </summary>
    internal abstract class SyncedCollection<T> : Collection<T>
    {
        private SyncState syncState;
        private int syncVersion;

        public SyncState SyncState
        {
            get { return syncState; }
        }

        public int SyncVersion
        {
            get { return syncVersion; }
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
            return SyncTask.Start(OnRead, true, SetReadState, completed, userState);
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            return SyncTask.Start(OnWrite, false, s => syncState = s, completed, userState);
        }

        private void SetReadState(SyncState state)
        {
            syncState = state;
            if (state == SyncState.Loaded)
            {
                syncVersion++;
            }
        }

        protected abstract bool OnRead(AsyncTask task, object state);

        protected abstract bool OnWrite(AsyncTask task, object state);
    }

    /// <summary>
    /// The load and save tasks of the backup device's lists and managers.
    /// </summary>
    internal static class SyncTask
    {
        /// <summary>
        /// Starts a task that runs the work, reporting Loading or Saving while it runs, then Loaded
        /// or Error.
        /// </summary>
        internal static IAsyncTask Start(AsyncTaskWorkCallback work, bool read, Action<SyncState> setState,
            SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = new AsyncTask(delegate(AsyncTask t, object state)
            {
                bool ret = false;
                setState(read ? SyncState.Loading : SyncState.Saving);
                try
                {
                    ret = work(t, state);
                }
                finally
                {
                    setState(ret ? SyncState.Loaded : SyncState.Error);
                }
                return ret;
            }, null, completed, userState);
            task.Start();
            return task;
        }
    }
}
