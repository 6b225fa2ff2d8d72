/*
 * Base for lists filled by a background load. Load marks the list Syncing and starts a task that
 * runs RunSync, which calls the subclass's ExecuteSync, records Synced or Failed, and bumps the
 * version. By default only Load is reported as supported.
 */
using ZALRELIN.Device;
using DORLAVIO;

namespace MobileSync
{
	#region DataItemList
	internal abstract class SyncableList<T>
		: System.Collections.Generic.List<T>, ZALRELIN.Device.IMobileReadSync
	{
		#region Declaration

		#region Variables

		protected ZALRELIN.Device.SyncState currentState;
		protected int versionCount;
		#endregion
		#endregion
		
		#region Methods

		protected SyncableList()
		{
		}

		protected abstract bool ExecuteSync(AsyncTask task, object userState);

		internal AsyncTask CreateTask(SyncCompletedHandler callback, object userState)
		{
			return new AsyncTask(RunSync, null, callback, userState);
		}
        private bool RunSync(AsyncTask task, object userState)
        {
            bool success = this.ExecuteSync(task, userState);
            if (success)
            {
                this.currentState = ZALRELIN.Device.SyncState.Synced;
            }
            else
            {
                this.currentState = ZALRELIN.Device.SyncState.Failed;
            }
            // The version counts every finished attempt, successful or not: it is 0 before any
            // load and 1 after the first.
            this.versionCount++;
            return success;
        }

		public IAsyncTask Load(SyncCompletedHandler callback, object userState)
		{
			// The state is set before the task starts, so callers see Syncing at once. CreateTask
			// alone does not change the state.
			this.currentState = ZALRELIN.Device.SyncState.Syncing;
			AsyncTask task = this.CreateTask(callback, userState);
			task.Start();
			return task;
		}
		#endregion

		#region Properties

		public ZALRELIN.Device.SyncState SyncState
		{
			get
			{
				return this.currentState;
			}
		}
		public int SyncVersion
		{
			get
			{
				return this.versionCount;
			}
		}
		public virtual ZALRELIN.Device.MobileSyncSupports SyncSupports
		{
			get
			{
				return MobileSyncSupports.Load;
			}
		}
		public virtual ZALRELIN.Device.MobileSyncMethods SupportSyncMethods
		{
			get
			{
				return MobileSyncMethods.Load;
			}
		}
		#endregion

	}
	#endregion
}
