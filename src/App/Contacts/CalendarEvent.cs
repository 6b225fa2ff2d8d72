using System;

using ZALRELIN.Device;

namespace App.Contacts
{
	/// <summary>
	/// Represents a calendar event created in a calendar manager.
	/// </summary>
	internal class CalendarEvent : BaseCalendarEvent<BaseCalendarEventRecord>, ICalendarEvent, IAccount, IMobileItemSync
	{
		private CalendarManager manager;
		private CalendarReminderList reminders;
		private CalendarAttendeeList attendees;

#region CONSTRUCTORS
		/// <summary>
		/// Creates a new instance of CalendarEvent object.
		/// </summary>
		/// <param name="calendarManager"></param>
		public CalendarEvent(CalendarManager calendarManager)
		{
			manager = calendarManager;

			reminders = new CalendarReminderList();
			attendees = new CalendarAttendeeList();

			Random rand = new Random(Guid.NewGuid().GetHashCode());
			Record.Id = rand.Next();
		}
#endregion
#region PROPERTIES

		/// <summary>
		/// Gets the reminders of the event.
		/// </summary>
		public ICalendarReminderList Reminders
		{
			get
			{
				return reminders;
			}
		}

		/// <summary>
		/// Gets the attendees of the event.
		/// </summary>
		public ICalendarAttendeeList Attendees
		{
			get
			{
				return attendees;
			}
		}
#endregion
#region METHODS

		public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
		{
			throw new NotSupportedException();
		}
#endregion
	}
}
