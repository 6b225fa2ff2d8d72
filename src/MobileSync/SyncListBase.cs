/*
 * Adds saving to a SyncableList. Save starts a task whose SaveWorker runs the subclass's
 * ExecuteSave, maps its outcome to a SyncResult and may then report each element. Besides
 * whole-list saves, it advertises per-item syncing.
 */
namespace MobileSync {
    internal abstract class SyncListBase<T> : SyncableList<T>, ZALRELIN.Device.IMobileWriteSync, ZALRELIN.Device.IMobileListSync, ZALRELIN.Device.IMobileSync, ZALRELIN.Device.IMobileReadSync where T : class {
        /// <summary>
        ///   Saves the index list.
        /// </summary>
        protected abstract bool ExecuteSave(ZALRELIN.Device.AsyncTask task, object userState);

        protected SyncListBase() {
        }

        /// <summary>
        ///   Saves the synchronize item.
        /// </summary>
        public ZALRELIN.Device.IAsyncTask Save(ZALRELIN.Device.SyncCompletedHandler allCompleted, ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, 
            object userState) {
            // Starts the task before returning it.
            ZALRELIN.Device.AsyncTask task = CreateSaveTask(allCompleted, itemCompleted, userState);
            task.Start();
            return task;
        }

        /// <summary>
        ///   Saves the synchronize item.
        /// </summary>
        public ZALRELIN.Device.IAsyncTask Save(ZALRELIN.Device.SyncCompletedHandler callback, object userState) {
            return Save(callback, null, userState);
        }

        internal ZALRELIN.Device.AsyncTask CreateSaveTask(ZALRELIN.Device.SyncCompletedHandler allCompleted, 
            ZALRELIN.Device.SyncItemCompletedHandler
            itemCompleted, object userState) {
            // AsyncTask takes the worker, the item handler, the completion handler and the user
            // state, in that order.
            return new ZALRELIN.Device.AsyncTask(new ZALRELIN.Device.AsyncTaskWorkCallback(SaveWorker), itemCompleted, allCompleted, userState);
        }

        private bool SaveWorker(ZALRELIN.Device.AsyncTask task, object userState) {
            bool success = ExecuteSave(task, userState);
            // Example: ExecuteSave returning false on a cancelled task gives Cancelled, false
            // without cancellation gives Failure, and true gives Success.
            ZALRELIN.Device.SyncResult result = (success ? ZALRELIN.Device.SyncResult.Success : (task.IsCancelled ? ZALRELIN.Device.SyncResult.Cancelled : ZALRELIN.Device.SyncResult.Failure));
            ZALRELIN.Device.SyncItemCompletedHandler syncItemCompleted = userState as ZALRELIN.Device.SyncItemCompletedHandler;
            if (syncItemCompleted != null) {
                // Every element is reported with the same overall result and the Unknown action,
                // since T carries no item state that could be mapped as DataItemListSyncBase does.
                foreach (T syncItem in this) {
                    ZALRELIN.Device.SyncItemCompletedEventArgs e = new ZALRELIN.Device.SyncItemCompletedEventArgs(userState, syncItem, result, 
                        task.ErrorCode, task.ErrorText, 
                        ZALRELIN.Device.SyncItemAction.Unknown);
                    syncItemCompleted(task, e);
                }
            }
            return success;
        }

        /// <summary>
        ///   Gets the sync support.
        /// </summary>
        /// <value> The sync support. </value>
        public override ZALRELIN.Device.MobileSyncSupports SyncSupports {
            get {
                // Adds WriteSync to whatever flags the base list reports.
                return base.SyncSupports | ZALRELIN.Device.MobileSyncSupports.WriteSync;
            }
        }

        public virtual ZALRELIN.Device.MobileSyncMethods SupportSyncMethods {
            get {
                // Both whole-list saving and per-item syncing are advertised.
                return ZALRELIN.Device.MobileSyncMethods.SaveSync | ZALRELIN.Device.MobileSyncMethods.ItemSync;
            }
        }
    }
}
