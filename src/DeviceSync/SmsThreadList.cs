using System;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace DeviceSync
{
	/// <summary>
	/// A read-only list: the Add and Save methods return null, and only Load does any work.
	/// </summary>
	class SmsThreadList : DataItemList<SmsThread, ISmsThread>, ISmsThreadList
	{
		readonly SmsManager m_Manager;
		SyncState m_SyncState;

		public SmsThreadList(SmsManager manager)
		{
			this.m_Manager = manager;
		}

		void ISmsThreadList.Clear()
		{
			base.Clear();
		}

		public ISmsThread Add(int id)
		{
			return null;
		}

		public ISmsThread Add(int id, string[] numbers, DateTime lastTime)
		{
			return null;
		}

		public ISmsThread Find(int id)
		{
			foreach (ISmsThread thread in this)
			{
				// Ids are matched by a linear scan, so the cost grows with the number of threads.
				if (((IIntIdKeyDataItem)thread).Id == id)
					return thread;
			}
			return null;
		}

		public ISmsThread Find(string[] numbers)
		{
			foreach (ISmsThread thread in this)
			{
				// Compares the numbers the arrays contain, element by element and in order.
				if (StringUtils.StringArrayEquals(thread.Numbers, numbers))
					return thread;
			}
			return null;
		}

		bool ISmsThreadList.Remove(ISmsThread item)
		{
			return base.Remove(item);
		}

		void ISmsThreadList.RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		/// <summary>
		/// Gets the item of the specified index.
		/// </summary>
		/// <param name="index">The zero-based index of the element to get.</param>
		/// <returns>The item at the specified index.</returns>
		ISmsThread ISmsThreadList.this[int index]
		{
			get
			{
				return base[index];
			}
		}

		public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
		{
			return null;
		}

		/// <summary>
		/// Loads the synchronized items from the device.
		/// </summary>
		/// <param name="completed">The asynchronous operation callback.</param>
		/// <param name="userState">An object that contains state information for this asynchronous operation.</param>
		/// <returns>The task of asynchronous operation.</returns>
		public IAsyncTask Load(SyncCompletedHandler completed, object userState)
		{
			// Before the backup is ready, Load returns a task that is never started and the
			// completed callback is not called.
			if (m_Manager.Device.IsConnected)
			{
				// Starting the task here means the caller must not call Start again.
				SmsThreadSyncTask task = new SmsThreadSyncTask(m_Manager, completed, userState);
				task.Start();
				return task;
			}
			else
			{
				return new AsyncTask();
			}
		}

		public IAsyncTask Save(SyncCompletedHandler completed, object userState)
		{
			return null;
		}

		public SmsManager Manager
		{
			get { return m_Manager; }
		}

		/// <summary>
		/// Gets what types of the synchronization operation the list supports.
		/// </summary>
		public MobileSyncMethods SupportSyncMethods
		{
			get
			{
				// Must stay consistent with the Save methods, which do nothing.
				return MobileSyncMethods.Load | MobileSyncMethods.ReadQuery;
			}
		}

		/// <summary>
		/// Gets the current synchronization state.
		/// </summary>
		public SyncState SyncState
		{
			get { return m_SyncState; }
			// Set from inside the assembly; SmsManager.SMSCount relies on it reaching Complete.
			internal set { m_SyncState = value; }
		}

		/// <summary>
		/// Gets the collection sync support.
		/// </summary>
		public MobileSyncSupports SyncSupports
		{
			get { return MobileSyncSupports.LoadIntId; }
		}

		int IMobileReadSync.SyncVersion
		{
			get { return this.SyncVersion; }
		}
	}
}
