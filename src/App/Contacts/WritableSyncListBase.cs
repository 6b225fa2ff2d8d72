/*
 * Adds saving to a SyncListBase list. Save starts an AsyncTask around SaveWork. SaveWork runs
 * SaveItem, derives one shared SyncResult and, when userState is a per-item handler, reports every
 * list item with that result.
 */
using System.Runtime;

using ZALRELIN.Device;

namespace App.Contacts
{
    internal abstract class WritableSyncListBase<TItem> : SyncListBase<TItem>, IMobileWriteSync, IMobileListSync, IMobileSync, IMobileReadSync where TItem : class
    {
        protected WritableSyncListBase()
        {
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            AsyncTask task = CreateSaveTask(allCompleted, itemCompleted, userState);
            task.Start();
            return task;
        }

        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return Save(callback, null, userState);
        }

        internal AsyncTask CreateSaveTask(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            return new AsyncTask(new AsyncTaskWorkCallback(SaveWork), itemCompleted, allCompleted, userState);
        }

        private bool SaveWork(AsyncTask task, object userState)
        {
            bool saved = SaveItem(task, userState);
            // Example: false from SaveItem on a cancelled task gives Cancelled, and false on an
            // uncancelled task gives Failure. True gives Success whatever the cancel flag says.
            SyncResult syncResult = (!saved) ? (task.IsCancelled ? SyncResult.Cancelled : SyncResult.Failure) : SyncResult.Success;
            SyncItemCompletedHandler itemCompleted = userState as SyncItemCompletedHandler;
            if (itemCompleted != null)
            {
                foreach (TItem syncItem in this)
                {
                    // Plain list items carry no change state, so every report uses action None
                    // along with the task's error code and text.
                    var e = new SyncItemCompletedEventArgs(userState, syncItem, syncResult, task.ErrorCode, task.ErrorText, SyncItemAction.None);
                    itemCompleted.Invoke(task, e);
                }
            }
            return saved;
        }

        protected abstract bool SaveItem(AsyncTask task, object userState);

        public override MobileSyncSupports SyncSupports
        {
            get
            {
                return base.SyncSupports | MobileSyncSupports.Write;
            }
        }

        public virtual MobileSyncMethods SupportSyncMethods
        {
            get
            {
                // Unlike the other writable bases, this one advertises SaveAll as well as Save.
                return MobileSyncMethods.Save | MobileSyncMethods.SaveAll;
            }
        }
    }
}
