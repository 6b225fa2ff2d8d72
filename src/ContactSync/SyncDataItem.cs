/*
 * Lets cloneable data items create a sync task carrying the caller's completion handler and state.
 */
using System;
using System.Windows;
using ZALRELIN.Device;

namespace ContactSync
{
	internal abstract class SyncDataItem<TItem>
		: ZALRELIN.Device.DataItem<TItem> where TItem : class, ICloneable, new()
	{
		public IAsyncTask CreateSyncTask(SyncItemCompletedHandler completedHandler, object state)
		{
			// Each call builds a new task rather than reusing one.
			return new DummyAsyncTask(false, completedHandler, state);
		}
	}
}
