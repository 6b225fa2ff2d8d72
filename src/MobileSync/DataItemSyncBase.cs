/*
 * Gives a data-item list an asynchronous load with a tracked sync state. Load marks the state
 * Running and starts a task whose worker, LoadWorker, raises the list version, runs the subclass's
 * ExecuteLoad and sets Complete or Error from its outcome.
 */
namespace MobileSync {
    internal abstract class DataItemSyncBase<TItem, TInterface> : ZALRELIN.Device.DataItemList<TItem, TInterface>, ZALRELIN.Device.IMobileReadSync where TItem
         : class, ZALRELIN.Device.IDataItem, TInterface {
        /// <summary>
        /// Shared with subclasses; it is Running between Load and the end of LoadWorker, then
        /// Complete or Error.
        /// </summary>
        protected ZALRELIN.Device.SyncState syncState;

        protected abstract bool ExecuteLoad(ZALRELIN.Device.AsyncTask task, object userState);

        protected DataItemSyncBase() {
        }

        internal ZALRELIN.Device.AsyncTask CreateLoadTask(ZALRELIN.Device.SyncCompletedHandler completed, object userState) {
            return new ZALRELIN.Device.AsyncTask(new ZALRELIN.Device.AsyncTaskWorkCallback(LoadWorker), null, completed, 
                userState);
        }

        private bool LoadWorker(ZALRELIN.Device.AsyncTask task, object userState) {
            // The version is raised before loading, so it changes even when the load fails or
            // throws.
            IncVersion();
            bool success = false;
            try {
                success = ExecuteLoad(task, userState);
            } catch (System.Exception ) {
                syncState = ZALRELIN.Device.SyncState.Error;
                throw;
            }
            if (success) {
                syncState = ZALRELIN.Device.SyncState.Complete;
            } else {
                syncState = ZALRELIN.Device.SyncState.Error;
            }
            return success;
        }

        public ZALRELIN.Device.IAsyncTask Load(ZALRELIN.Device.SyncCompletedHandler callback, object userState) {
            // Set before the task is created, so a caller sees Running from the moment Load
            // returns.
            syncState = ZALRELIN.Device.SyncState.Running;
            ZALRELIN.Device.AsyncTask task = CreateLoadTask(callback, userState);
            task.Start();
            return task;
        }

        public ZALRELIN.Device.SyncState SyncState {
            get {
                return syncState;
            }
            // The public setter lets outside code overwrite the state directly, without a load.
            set {
                syncState = value;
            }
        }

        public virtual ZALRELIN.Device.MobileSyncSupports SyncSupports {
            get {
                return ZALRELIN.Device.MobileSyncSupports.ReadSync;
            }
        }

        public virtual ZALRELIN.Device.MobileSyncMethods SupportSyncMethods {
            get {
                return ZALRELIN.Device.MobileSyncMethods.Load;
            }
        }

        /// <summary>
        /// Explicit implementation that forwards to the version kept by the base list.
        /// </summary>
        int ZALRELIN.Device.IMobileReadSync.SyncVersion {
            get {
                return base.SyncVersion;
            }
        }
    }
}
