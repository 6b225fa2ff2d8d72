/*
 * Holds the calendars of one CalendarManager, creates calendars bound to that manager and finds
 * them by id. Like the event list, it reports sync flags and a local sync state, while its own
 * load and save members throw NotSupportedException.
 */
using System;
using System.Collections.Generic;

using ZALRELIN.Device;

namespace App.Contacts
{
	/// <summary>
	/// Collection of iTunes backup device calendars created in a CalendarManager.
	/// </summary>
	internal class CalendarList : 
		DataItemList<Calendar, ICalendar>, 
		ICalendarList, ICollection<ICalendar>, IEnumerable<ICalendar>, 
		IMobileListSync
	{
		private CalendarManager manager;
		private SyncState syncState;

#region CONSTRUCTORS
		internal CalendarList(CalendarManager calendarManager)
		{
			manager = calendarManager;
		}
#endregion
#region METHODS

		/// <summary>
		/// Marks the list Unloaded and empties it through the base ListClear.
		/// </summary>
		internal void ResetSync()
		{
			syncState = SyncState.Unloaded;
			base.ListClear();
		}
#endregion

#region IMobileSync Members

		public MobileSyncMethods SupportSyncMethods
		{
			get
			{
				return MobileSyncMethods.Direct;
			}
		}

		public SyncState SyncState
		{
			get 
			{
				return syncState;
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

#region ICalendarList Members

		/// <summary>
		/// Each new calendar gets a random id in its constructor and is appended to the list before
		/// it is returned.
		/// </summary>
		public ICalendar Add()
		{
			Calendar c = new Calendar(manager);
			Add(c);

			return c;
		}

		/// <summary>
		/// Scans in list order and returns the first calendar with a matching Id, or null if none
		/// matches.
		/// </summary>
		public ICalendar Find(int id)
		{
			foreach (Calendar item in this)
			{
				if (item.Id == id)
				{
					return item;
				}
			}

			return null;
		}

		void ICalendarList.RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		ICalendar ICalendarList.this[int index]
		{
			get
			{
				return base[index];
			}
		}

#endregion

#region IMobileListSync Members

		public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
		{
			throw new NotSupportedException();
		}

		public IAsyncTask Load(SyncCompletedHandler completed, object userState)
		{
			throw new NotSupportedException();
		}

		public IAsyncTask Save(SyncCompletedHandler completed, object userState)
		{
			throw new NotSupportedException();
		}

		int IMobileReadSync.SyncVersion
		{
			get
			{
				return base.SyncVersion;
			}
		}

#endregion
	}
}
