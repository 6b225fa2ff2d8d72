/*
 * Extends AsyncTask so that a per-item completion handler is also told which SyncItemAction the
 * task carried.
 */
using ZALRELIN.Device;

namespace Contacts
{
	using ZALRELIN.Device;



	internal class SyncItemTask : ZALRELIN.Device.AsyncTask
	{
		ZALRELIN.Device.SyncItemAction action;
		ZALRELIN.Device.SyncItemCompletedHandler itemCallback;





		/// <summary>
		/// The base gets a null completion callback here, and the item handler receives the result
		/// in OnCompleted.
		/// </summary>
		public SyncItemTask(ZALRELIN.Device.SyncItemAction action, ZALRELIN.Device.AsyncTaskWorkCallback work, object workState, ZALRELIN.Device.SyncItemCompletedHandler callback, object userState)
			: base(work, workState, null, userState)
		{
			this.action = action;
			this.itemCallback = callback;
		}
		/// <summary>
		/// This form leaves action at its default and itemCallback null, so OnCompleted just passes
		/// on to the base.
		/// </summary>
		public SyncItemTask(ZALRELIN.Device.AsyncTaskWorkCallback work, object workState, ZALRELIN.Device.SyncCompletedHandler callback, object userState)
			: base(work, workState, callback, userState)
		{
		}

		protected override void OnCompleted(ZALRELIN.Device.SyncCompletedEventArgs e)
		{
			ZALRELIN.Device.SyncItemCompletedHandler callback = this.itemCallback;
			if (callback != null)
			{
				// The item args copy each field of e and add the action. The item handler runs
				// before base.OnCompleted.
				ZALRELIN.Device.SyncItemCompletedEventArgs args = new ZALRELIN.Device.SyncItemCompletedEventArgs(e.UserState, e.SyncObject, e.Result, e.ErrorCode, e.ErrorText, this.action);
				callback(this, args);
			}

			base.OnCompleted(e);
		}

		public ZALRELIN.Device.SyncItemAction ItemAction
		{
			get { return this.action; }
		}



	}
}
