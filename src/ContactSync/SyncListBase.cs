using ZALRELIN.Device;

namespace ContactSync
{
	/// <summary>
	/// A list of data items that is loaded from and saved to the phone as a whole: Load runs
	/// ExecuteLoad and Save runs ExecuteSync on a started task.
	/// </summary>
	internal abstract class SyncListBase<TItem, TI> : DataItemList<TItem, TI>, IMobileListSync
		where TItem : class, IDataItem, TI
	{
		protected SyncState syncState;

		protected abstract bool ExecuteLoad(AsyncTask task, object userState);

		protected abstract bool ExecuteSync(AsyncTask task, object userState);

		public IAsyncTask Load(SyncCompletedHandler completed, object userState)
		{
			syncState = SyncState.Loading;
			AsyncTask task = new AsyncTask(new AsyncTaskWorkCallback(LoadWorker), null, completed, userState);
			task.Start();
			return task;
		}

		private bool LoadWorker(AsyncTask task, object userState)
		{
			bool success = ExecuteLoad(task, userState);
			syncState = success ? SyncState.Loaded : SyncState.Error;
			IncVersion();
			return success;
		}

		public IAsyncTask Save(SyncCompletedHandler completed, object userState)
		{
			return Save(completed, null, userState);
		}

		public IAsyncTask Save(SyncCompletedHandler completed, SyncItemCompletedHandler itemCompleted, object userState)
		{
			AsyncTask task = new AsyncTask(new AsyncTaskWorkCallback(ExecuteSync), itemCompleted, completed, userState);
			task.Start();
			return task;
		}

		public SyncState SyncState
		{
			get { return syncState; }
		}

		public virtual MobileSyncSupports SyncSupports
		{
			get { return MobileSyncSupports.ReadWrite; }
		}

		public virtual MobileSyncMethods SupportSyncMethods
		{
			get { return MobileSyncMethods.Load | MobileSyncMethods.ListSave; }
		}
	}
}
