/*
 * Owns one calendar list and one event list for a backup device and fills both from the device's
 * calendar database in an asynchronous task. Load builds that task with CreateLoadTask and starts
 * it. The worker clears both lists, runs a CalendarSyncTask as a child task, accepts the changes
 * and records Loaded or LoadError in SyncState. The combined SyncVersion lets a caller see a
 * change in either list.
 */
using ZALRELIN.Device;

namespace App.Contacts
{
	/// <summary>
	/// Helper class for accessing Calendar database on iTunes backup device. 
	/// </summary>
	internal class CalendarManager : ICalendarManager, IMobileSync, IMobileReadSync, IMobileWriteSync
	{
#region CONSTRUCTORS
		/// <summary>
		/// Creates a new instance of CalendarManager.
		/// </summary>
		/// <param name="device">A Device object where this instancd is created from.</param>
		public CalendarManager(BackupMobileDevice device)
		{
			Device = device;

			// Both lists receive this manager, so items they create through Add refer back to it.
			Calendars = new CalendarList(this);
			Events    = new CalendarEventList(this);
		}
#endregion
#region PROPERTIES
		/// <summary>
		/// Gets the calendar events collection.
		/// </summary>
		public CalendarEventList Events
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the calendars collection.
		/// </summary>
		public CalendarList Calendars
		{
			get;
			private set;
		}

		ICalendarList ICalendarManager.Calendars
		{
			get
			{
				return Calendars;
			}
		}

		ICalendarEventList ICalendarManager.Events
		{
			get
			{
				return Events;
			}
		}

		/// <summary>
		/// Gets the Device object associated with this CalendarManager instance.
		/// </summary>
		public BackupMobileDevice Device
		{
			get;
			private set;
		}

		public SyncState SyncState
		{
			get;
			private set;
		}

		public int SyncVersion
		{
			get 
			{
				// Sum of the two list versions; for example, events at 3 and calendars at 2 give
				// 5.
				return Events.SyncVersion + Calendars.SyncVersion;
			}
		}

		public MobileSyncSupports SyncSupports
		{
			get
			{
				return MobileSyncSupports.ReadSync | MobileSyncSupports.WriteSync;
			}
		}

#endregion
#region METHODS

		public IAsyncTask Load(SyncCompletedHandler completed, object userState)
		{
			AsyncTask task = CreateLoadTask(true, completed, userState);
			task.Start();

			return task;
		}

		public AsyncTask CreateLoadTask(bool firstLoad, SyncCompletedHandler completed, object userState)
		{ 
			return new AsyncTask(new AsyncTaskWorkCallback(InternalOnLoad), firstLoad, completed, userState);
		}

		private bool InternalOnLoad(AsyncTask taskToChildTask, object userState)
		{
			SyncState = SyncState.Loading;

			// The worker's state is the firstLoad flag passed to CreateLoadTask, which is why it
			// is cast to bool.
			bool firstLoad = (bool)userState;
			bool result = false;

			// Clearing first makes a load replace the previous contents instead of appending to
			// them.
			Calendars.ListClear();
			Events.ListClear();

			CalendarSyncTask calDB = new CalendarSyncTask(this, Device.BackupInfo.CalendarDBFullPath);
			result = taskToChildTask.ExecuteTask(calDB);

			// Runs whether or not the child task succeeded, so whatever it added is accepted even
			// on a LoadError.
			Calendars.AcceptChanges();
			Events.AcceptChanges();

			if (result)
				SyncState = SyncState.Loaded;
			else
				SyncState = SyncState.LoadError;

			return result;
		}

		public IAsyncTask PrepareLoad(SyncCompletedHandler completed, object userState)
		{
			return null;
		}

		public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
		{
			return null;
		}

		public MobileSyncMethods SupportSyncMethods
		{
			get
			{
				return MobileSyncMethods.DirectAsync;
			}
		}

		public IAsyncTask Save(SyncCompletedHandler completed, object userState)
		{
			return null;
		}
#endregion
	}
}
