/*
 * Holds the calendar events of one CalendarManager, creates new events bound to that manager and
 * finds them by id with a linear scan. The list keeps its own sync state, which only ResetSync
 * changes. Its own load and save members throw NotSupportedException, so filling the list is left
 * to the manager.
 */
using System;
using System.Collections.Generic;

using ZALRELIN.Device;

namespace App.Contacts
{
	/// <summary>
	/// Collection of iTunes backup device calendar events created in a CalendarManager.
	/// </summary>
	internal class CalendarEventList : 
		DataItemList<CalendarEvent, ICalendarEvent>, 
		ICalendarEventList, ICollection<ICalendarEvent>, IEnumerable<ICalendarEvent>, 
		IMobileListSync
	{
		private SyncState syncState;
		private CalendarManager manager;

#region CONSTRUCTORS
		internal CalendarEventList(CalendarManager calendarManager)
		{
			manager = calendarManager;
		}
#endregion
#region METHODS

		/// <summary>
		/// Returns the list to Unloaded and empties it through the base ListClear, so a later load
		/// starts from no items.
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

#region ICalendarEventList Members

		/// <summary>
		/// The new event receives this list's manager and a random id from its constructor, and is
		/// added to the list before it is returned.
		/// </summary>
		public ICalendarEvent Add()
		{
			CalendarEvent e = new CalendarEvent(manager);
			Add(e);

			return e;
		}

		ICalendarEvent ICalendarEventList.Find(int id)
		{
			return FindById(id);
		}

		/// <summary>
		/// Checks items in list order and returns the first event whose Id matches, or null when
		/// none does; with duplicate ids the earliest one wins.
		/// </summary>
		public CalendarEvent FindById(int id)
		{
			foreach (CalendarEvent item in this)
			{
				if (item.Id == id)
				{
					return item;
				}
			}

			return null;
		}

		void ICalendarEventList.RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		ICalendarEvent ICalendarEventList.this[int index]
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

		/// <summary>
		/// Passes the base list's SyncVersion through the explicit interface member.
		/// </summary>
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
