using System;

namespace MobileSync {
	using I = ZALRELIN.Device;

	/// <summary>
	/// Data record whose pending changes are accepted once a sync finishes successfully.
	/// </summary>
	internal abstract class SyncableDataItem<T> : I.DataItem<T> where T : class, ICloneable, new() {

		public ZALRELIN.Device.IAsyncTask BeginSync(I.SyncItemCompletedHandler completed, object userState) {
			I.SyncItemAsyncTask task = new I.SyncItemAsyncTask(new I.AsyncTaskWorkCallback(SyncItemWork), null,
				new I.SyncCompletedHandler(OnSyncCompleted),
				userState, completed, this);
			bool ret = task.Start();
			System.Diagnostics.Debug.Assert(ret);
			return task;
		}

		/// <summary>
		/// A Deleted item is accepted already during the work step. OnSyncCompleted accepts every
		/// item again on Success.
		/// </summary>
		protected virtual bool SyncItemWork(I.AsyncTask task, object userState) {
			I.DataItemState dataState = ItemState;
			if (dataState == I.DataItemState.Deleted) {
				AcceptChanges();
			}
			return true;
		}

		/// <summary>
		/// Any result other than Success leaves the changes pending, so the next sync retries them.
		/// </summary>
		private void OnSyncCompleted(object sender, I.SyncCompletedEventArgs e) {
			if (e.Result == I.SyncResult.Success) {
				AcceptChanges();
			}
		}
	}

}
