/*
 * Read-only event data naming the item and the action (add, change, delete, commit or rollback)
 * being applied to it.
 */
using System;

namespace ZALRELIN.Device
{
	public class DataItemChangeEventArgs : EventArgs
	{
		public DataItemChangeEventArgs(IDataItem row, DataItemAction action)
		{
			this.dataRow = row;
			this.action = action;
		}

		public DataItemAction Action
		{
			get { return this.action; }
		}

		public IDataItem DataItem
		{
			get { return this.dataRow; }
		}

		private IDataItem dataRow;
		private DataItemAction action;
	}
}
