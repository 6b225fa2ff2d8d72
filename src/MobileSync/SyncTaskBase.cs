/*
 * Base for sync objects that load from the device. Load and RunTask both wrap the subclass's
 * ExecuteLoad in a task run by LoadWorker, which records the outcome in syncState and counts loads
 * in syncVersion. Subclasses read and write both fields.
 */
namespace MobileSync {
    internal abstract class SyncTaskBase : ZALRELIN.Device.IMobileReadSync {
        /// <summary>
        /// Set to Running by Load and to Complete or Error by LoadWorker; subclasses such as
        /// PreparableSyncBase also change it.
        /// </summary>
        protected ZALRELIN.Device.SyncState syncState;
        /// <summary>
        /// Raised once per finished load, whether it succeeded or failed.
        /// </summary>
        protected int syncVersion;

        protected abstract bool ExecuteLoad(ZALRELIN.Device.AsyncTask task, object userState);

        protected SyncTaskBase() {
        }

        /// <summary>
        ///   Creates the task that loads the index list.
        /// </summary>
        internal ZALRELIN.Device.AsyncTask CreateLoadTask(ZALRELIN.Device.SyncCompletedHandler completed, object userState) {
            return new ZALRELIN.Device.AsyncTask(new ZALRELIN.Device.AsyncTaskWorkCallback(LoadWorker), null, completed, userState);
        }

        /// <summary>
        /// If ExecuteLoad throws, neither field is updated, so a Running state set by Load stays as
        /// it is.
        /// </summary>
        private bool LoadWorker(ZALRELIN.Device.AsyncTask task, object userState) {
            bool success = ExecuteLoad(task, userState);
            if (success) {
                syncState = ZALRELIN.Device.SyncState.Complete;
            } else {
                syncState = ZALRELIN.Device.SyncState.Error;
            }
            // Failed loads are counted too, so a version change alone does not mean new data.
            ++syncVersion;
            return success;
        }

        /// <summary>
        /// Loads with no handlers, inside parentTask when one is given, otherwise through the
        /// task's own Run, and returns what that call reports; unlike Load it does not set Running
        /// first.
        /// </summary>
        public bool RunTask(ZALRELIN.Device.AsyncTask parentTask) {
            ZALRELIN.Device.AsyncTask task = CreateLoadTask(null, null);
            if (parentTask != null) {
                return parentTask.ExecuteTask(task);
            } else {
                return task.Run();
            }
        }

        /// <summary>
        ///   Loads the index list.
        /// </summary>
        public ZALRELIN.Device.IAsyncTask Load(ZALRELIN.Device.SyncCompletedHandler callback, object userState) {
            // Set before the task exists, so the state reads Running as soon as Load returns.
            syncState = ZALRELIN.Device.SyncState.Running;
            ZALRELIN.Device.AsyncTask task = CreateLoadTask(callback, userState);
            task.Start();
            return task;
        }

        /// <summary>
        ///   Gets the sync state.
        /// </summary>
        /// <value> The sync state. </value>
        public ZALRELIN.Device.SyncState SyncState {
            // Read-only here; subclasses write the field directly.
            get {
                return syncState;
            }
        }

        public int SyncVersion {
            get {
                return syncVersion;
            }
        }

        public virtual ZALRELIN.Device.MobileSyncSupports SyncSupports {
            get {
                // Read support only; write-capable subclasses add WriteSync.
                return ZALRELIN.Device.MobileSyncSupports.ReadSync;
            }
        }

        public virtual ZALRELIN.Device.MobileSyncMethods SupportSyncMethods {
            get {
                return ZALRELIN.Device.MobileSyncMethods.Load;
            }
        }
    }
}
