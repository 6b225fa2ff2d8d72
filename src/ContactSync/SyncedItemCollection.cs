using System;
using System.Collections;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace ContactSync
{
	/// <summary>
	/// A collection whose items are made on this side and only checked against the phone: Load runs
	/// a task that asks ShouldStart, marks the collection loaded and asks ShouldComplete.
	/// </summary>
	internal abstract class SyncedItemCollection<T> : ICollection, IEnumerable<T>, IMobileReadSync
	{
		private readonly List<T> items = new List<T>();
		private SyncState syncState;
		private int syncVersion;

		protected abstract bool ShouldStart(AsyncTask task, object state);

		protected abstract bool ShouldComplete(AsyncTask task, object state);

		public IAsyncTask Load(SyncCompletedHandler completed, object userState)
		{
			AsyncTask task = new AsyncTask(new AsyncTaskWorkCallback(LoadWorker), null, completed, userState);
			task.Start();
			return task;
		}

		private bool LoadWorker(AsyncTask task, object state)
		{
			if (!ShouldStart(task, state))
			{
				return false;
			}
			syncState = SyncState.Loaded;
			syncVersion++;
			return ShouldComplete(task, state);
		}

		public void Add(T item)
		{
			items.Add(item);
		}

		public void Clear()
		{
			items.Clear();
			syncState = SyncState.None;
			syncVersion++;
		}

		public T this[int index]
		{
			get { return items[index]; }
		}

		public int Count
		{
			get { return items.Count; }
		}

		public void CopyTo(Array array, int index)
		{
			((ICollection)items).CopyTo(array, index);
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

		public object SyncRoot
		{
			get { return ((ICollection)items).SyncRoot; }
		}

		public IEnumerator<T> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return items.GetEnumerator();
		}

		public SyncState SyncState
		{
			get { return syncState; }
		}

		public MobileSyncSupports SyncSupports
		{
			get { return MobileSyncSupports.Read; }
		}

		public MobileSyncMethods SupportSyncMethods
		{
			get { return MobileSyncMethods.Load; }
		}

		public int SyncVersion
		{
			get { return syncVersion; }
		}
	}
}
