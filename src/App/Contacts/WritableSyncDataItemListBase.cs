/*
 * Adds saving and clearing to a loadable DataItemList. Save starts an AsyncTask around SaveWork.
 * SaveWork runs the subclass's SaveItem, turns the result into one SyncResult and, when a per-item
 * handler is found, reports each item with an action taken from its ItemState. ClearItems empties
 * the list directly, without a task.
 */
using System.Runtime;

using ZALRELIN.Device;

namespace App.Contacts
{
    internal abstract class WritableSyncDataItemListBase<TItem, TInterface> : SyncDataItemListBase<TItem, TInterface>, IMobileWriteSync, IMobileListSync, IMobileSync, IMobileReadSync where TItem : class, IDataItem, TInterface
    {
        protected WritableSyncDataItemListBase()
        {
        }

        public void ClearItems()
        {
            // Resets the state to Uninit and bumps the version, so readers see an unloaded list
            // whose version differs from the one read before the clear.
            ListClear();
            CurrentState = SyncState.Uninit;
            IncVersion();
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
            // Cancellation is checked only when the save failed. A true result is Success even on
            // a cancelled task, and a false one is Cancelled or Failure.
            SyncResult syncResult = (saved ? SyncResult.Success : (task.IsCancelled ? SyncResult.Cancelled : SyncResult.Failure));
            // Per-item reports run only when userState is itself a SyncItemCompletedHandler.
            // Otherwise the loop is skipped.
            SyncItemCompletedHandler itemCompleted = userState as SyncItemCompletedHandler;
            if (itemCompleted != null)
            {
                foreach (TInterface isyncItem in this)
                {
                    // The cast goes through object because C# allows no direct conversion from
                    // TInterface to TItem. ItemState comes from IDataItem.
                    TItem syncItem = (TItem)(object)isyncItem;
                    SyncItemAction syncItemAction;
                    switch (syncItem.ItemState)
                    {
                        case DataItemState.Added:
                            syncItemAction = SyncItemAction.Add;
                            break;
                        case DataItemState.Modified:
                            syncItemAction = SyncItemAction.Modify;
                            break;
                        case DataItemState.Deleted:
                            syncItemAction = SyncItemAction.Delete;
                            break;
                        default:
                            // Items in any other state are still reported, with action None.
                            syncItemAction = SyncItemAction.None;
                            break;
                    }
                    var e = new SyncItemCompletedEventArgs(userState, syncItem, syncResult, task.ErrorCode, task.ErrorText,syncItemAction);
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
                return MobileSyncMethods.Save;
            }
        }
    }
}
