/*
 * Provides the shared load cycle for read-only sync sources. Load sets the state to Loading and
 * starts an AsyncTask around LoadWork. LoadWork runs the subclass's RunSync, records Success or
 * Error and then bumps the version counter. ExecuteSynchronously runs the same work on the
 * caller's thread, either directly or through a supplied runner task.
 */
using System.Runtime;

using ZALRELIN.Device;

namespace App.Contacts
{
    internal abstract class ReadSyncBase : IMobileReadSync
    {
        protected SyncState CurrentState;
        /// <summary>
        /// Rises by one after each load that returns, whether it succeeded or not, so a changed
        /// SyncVersion shows a load ran in between.
        /// </summary>
        protected int VersionCounter;

        protected ReadSyncBase()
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
            // Runs after the state is set, even on failure. If RunSync throws, neither the state
            // nor the counter changes.
            VersionCounter++;
            return succeeded;
        }

        protected abstract bool RunSync(AsyncTask task, object userState);

        public bool ExecuteSynchronously(AsyncTask runner)
        {
            // Unlike Load, this does not set Loading first. The state keeps its earlier value
            // until LoadWork finishes.
            AsyncTask t = CreateTask(null, null);
            if (runner != null)
            {
                return runner.ExecuteTask(t);
            }
            return t.Run();
        }

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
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
