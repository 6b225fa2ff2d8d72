/*
 * Gives a List<TItem> the same read-only load cycle as ReadSyncBase. Load sets the state to
 * Loading and starts an AsyncTask around LoadWork. LoadWork runs the subclass's RunSync, stores
 * Success or Error and increments VersionCounter. Nothing in this class changes the list's items.
 */
using System.Collections.Generic;
using ZALRELIN.Device;

namespace App.Contacts
{
    internal abstract class SyncListBase<TItem> : List<TItem>, IMobileReadSync
    {
        protected SyncState CurrentState;
        /// <summary>
        /// Rises by one after each load that returns, successful or not. A throwing RunSync leaves
        /// both this counter and the state untouched.
        /// </summary>
        protected int VersionCounter;

        protected SyncListBase()
        {
        }

        internal AsyncTask CreateTask(SyncCompletedHandler callback, object userState)
        {
            return new AsyncTask(new AsyncTaskWorkCallback(LoadWork), null, callback, userState);
        }

        private bool LoadWork(AsyncTask task, object userState)
        {
            bool succeeded = RunSync(task, userState);
            if (succeeded)
            {
                CurrentState = SyncState.Success;
            }
            else
            {
                CurrentState = SyncState.Error;
            }
            VersionCounter++;
            return succeeded;
        }

        protected abstract bool RunSync(AsyncTask task, object userState);

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // Set before the task starts, so a caller reading SyncState right after Load sees
            // Loading.
            CurrentState = SyncState.Loading;
            AsyncTask task = CreateTask(callback, userState);
            task.Start();
            return task;
        }

        public SyncState SyncState
        {
            get
            {
                return this.CurrentState;
            }
        }

        public int SyncVersion
        {
            get
            {
                return this.VersionCounter;
            }
        }

        /// <summary>
        /// A backup is only read; writable lists say more.
        /// </summary>
        public virtual MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Load; }
        }

        public virtual MobileSyncSupports SyncSupports
        {
            get
            {
                return MobileSyncSupports.Read;
            }
        }
    }
}
