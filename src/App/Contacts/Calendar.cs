using System;

using ZALRELIN.Device;

namespace App.Contacts
{
	/// <summary>
	/// Represents a calendar created in a calendar manager.
	/// </summary>
	internal class Calendar : BaseCalendar<BaseCalendarRecord>, ICalendar, IMobileAssignable, IMobileItemSync
	{
		private CalendarManager manager;

#region CONSTRUCTORS
		/// <summary>
		/// Creates a new instance of Calendar object.
		/// </summary>
		/// <param name="calendarManager"></param>
		public Calendar(CalendarManager calendarManager)
		{
			manager = calendarManager;

			Random rand = new Random(Guid.NewGuid().GetHashCode());
			Record.id = rand.Next();
		}

		internal Calendar(CalendarManager calendarManager, BaseCalendarRecord record) : this(calendarManager)
		{
			Record = record;
		}
#endregion
#region PROPERTIES

		public bool IsLocal
		{
			get;
			set;
		}

		public bool IsReminder
		{
			get;
			set;
		}
#endregion
#region METHODS

		public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Copies the id and title of another calendar.
		/// </summary>
		/// <param name="src"></param>
		public void Assign(object src)
		{
			ICalendar c = src as ICalendar;
			if (c != null)
			{
				Id	  = c.Id;
                Title = c.Title;
            }
        }
#endregion
	}
}
