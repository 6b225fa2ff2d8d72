/*
 * Adds asynchronous, read-only loading to a DataItemList. Load sets the state to Loading and
 * starts an AsyncTask whose work, LoadWork, bumps the inherited version, runs the subclass's
 * RunSync and records Success or Error. Unlike the plain sync bases, the version counter lives in
 * DataItemList and is exposed here only through the explicit IMobileReadSync.SyncVersion.
 */
using System;
using System.Runtime;

using ZALRELIN.Device;

namespace App.Contacts
{
    internal abstract class SyncDataItemListBase<TItem, TInterface> : DataItemList<TItem, TInterface>, IMobileReadSync where TItem : class, IDataItem, TInterface
    {
        protected SyncState CurrentState;

        protected SyncDataItemListBase()
        {
        }

        internal AsyncTask CreateTask(SyncCompletedHandler callback, object userState)
        {
            return new AsyncTask(new AsyncTaskWorkCallback(LoadWork), null, callback, userState);
        }

        private bool LoadWork(AsyncTask task, object userState)
        {
            // The version is bumped before the work runs, so it changes even when RunSync fails or
            // throws.
            IncVersion();
            bool result = false;
            try
            {
                result = RunSync(task, userState);
            }
            catch (Exception)
            {
                // An exception still leaves the state at Error rather than Loading, and it is then
                // rethrown to the task.
                CurrentState = SyncState.Error;
                throw;
            }
            if (result)
            {
                CurrentState = SyncState.Success;
            }
            else
            {
                CurrentState = SyncState.Error;
            }
            return result;
        }

        protected abstract bool RunSync(AsyncTask task, object userState);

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
            // Unlike the other sync bases, this state can also be set from outside the class.
            set { CurrentState = value; }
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

        int IMobileReadSync.SyncVersion
        {
            get { return base.SyncVersion; }
        }
    }
}
