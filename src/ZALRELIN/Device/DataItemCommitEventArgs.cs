/*
 * Event data for the commit events, carrying the item and the state it had before AcceptChanges
 * moved it on, such as Deleted.
 */
using System;

namespace ZALRELIN.Device
{
	public class DataItemCommitEventArgs : EventArgs
	{
		public DataItemCommitEventArgs(IDataItem item, DataItemState state)
		{
			this.dataRow = item;
			this.state = state;
		}

		public IDataItem DataItem
		{
			get { return this.dataRow; }
		}

		public DataItemState ItemState
		{
			get { return this.state; }
		}

		private IDataItem dataRow;
		private DataItemState state;
	}
}
