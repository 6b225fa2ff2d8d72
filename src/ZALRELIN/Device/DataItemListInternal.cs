/*
 * Base for item lists, carrying the change and commit events that items raise through their owner,
 * plus a version counter. Items and the list call the internal Notify methods, which build event
 * args and pass them to virtual On methods that invoke any handlers. OnItemCommited bumps the
 * version after its handlers run, so handlers see the old value and a throwing handler skips the
 * increment.
 */
#region Using directives


#endregion

namespace ZALRELIN.Device 
{
	public abstract class DataItemListInternal 
	{
		protected int version;	// incremented on ListClear() and after each commit

		// strong typed events

		public event DataItemChangeEventHandler ItemChanging;
		public event DataItemChangeEventHandler ItemChanged;
		public event DataItemCommitEventHandler ItemCommiting;
		public event DataItemCommitEventHandler ItemCommited;

		internal abstract void ListRemove(IDataItem item);

		protected DataItemListInternal() {}

		public int IncVersion()
		{
			return ++version;
		}

		/// <summary>
		/// Callers can compare this with a saved value to detect commits or a clear since then.
		/// </summary>
		public int SyncVersion
		{
			get { return version; }
		}

		internal void NotifyItemChanging(IDataItem item, DataItemAction action)
		{
			DataItemChangeEventArgs e = new DataItemChangeEventArgs(item, action);
			OnItemChanging(e);
		}

		internal void NotifyItemChanged(IDataItem item, DataItemAction action)
		{
			DataItemChangeEventArgs e = new DataItemChangeEventArgs(item, action);
			OnItemChanged(e);
		}

		internal void NotifyItemCommiting(IDataItem item, DataItemState state)
		{
			DataItemCommitEventArgs e = new DataItemCommitEventArgs(item, state);
			OnItemCommiting(e);
		}

		internal void NotifyItemCommited(IDataItem item, DataItemState state)
		{
			DataItemCommitEventArgs e = new DataItemCommitEventArgs(item, state);
			OnItemCommited(e);
		}

		protected virtual void OnItemChanging(DataItemChangeEventArgs e)
		{
			if (ItemChanging != null)
				ItemChanging(this, e);
		}

		protected virtual void OnItemChanged(DataItemChangeEventArgs e)
		{
			if (ItemChanged != null)
				ItemChanged(this, e);
		}

		protected virtual void OnItemCommiting(DataItemCommitEventArgs e)
		{
			if (ItemCommiting != null)
				ItemCommiting(this, e);
		}

		protected virtual void OnItemCommited(DataItemCommitEventArgs e)
		{
			if (ItemCommited != null)
				ItemCommited(this, e);

			this.IncVersion();
		}
	}
}
