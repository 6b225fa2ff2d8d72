using System;

namespace MobileSync {
	/// <summary>
	/// Data record whose pending changes are accepted once a sync finishes successfully.
	/// </summary>
	internal abstract class SyncableDataItem<T> : ZALRELIN.Device.DataItem<T> where T : class, ICloneable, new() {

		public ZALRELIN.Device.IAsyncTask BeginSync(ZALRELIN.Device.SyncItemCompletedHandler completed, object userState) {
			ZALRELIN.Device.SyncItemAsyncTask task = new ZALRELIN.Device.SyncItemAsyncTask(new ZALRELIN.Device.AsyncTaskWorkCallback(SyncItemWork), null,
				new ZALRELIN.Device.SyncCompletedHandler(OnSyncCompleted),
				userState, completed, this);
			bool ret = task.Start();
			System.Diagnostics.Debug.Assert(ret);
			return task;
		}

		/// <summary>
		/// A Deleted item is accepted already during the work step. OnSyncCompleted accepts every
		/// item again on Success.
		/// </summary>
		protected virtual bool SyncItemWork(ZALRELIN.Device.AsyncTask task, object userState) {
			if (ItemState == ZALRELIN.Device.DataItemState.Deleted) {
				AcceptChanges();
			}
			return true;
		}

		/// <summary>
		/// Any result other than Success leaves the changes pending, so the next sync retries them.
		/// </summary>
		private void OnSyncCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e) {
			if (e.Result == ZALRELIN.Device.SyncResult.Success) {
				AcceptChanges();
			}
		}
	}

}
