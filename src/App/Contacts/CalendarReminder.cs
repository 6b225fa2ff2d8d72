using System;

using ZALRELIN.Device;

namespace App.Contacts
{
	/// <summary>
	/// Represents a reminder of a calendar event of a iTunes backup device.
	/// </summary>
	internal class CalendarReminder : BaseReminder<BaseReminderRecord>, IMobileAssignable
	{
#region CONSTRUCTORS
		/// <summary>
		/// Creates a new instance of CalendarReminder object.
		/// </summary>
		/// <param name="minutes"></param>
		public CalendarReminder(long minutes)
		{
			// Seeding from a fresh GUID gives each instance its own seed, so reminders created in
			// quick succession do not share a time-based seed. Next() yields a non-negative id.
			Random rand = new Random(Guid.NewGuid().GetHashCode());

			Record.id		= rand.Next();
			Record.minutes	= minutes;
		}
#endregion
#region METHODS

		/// <summary>
		/// Copies the minutes of another reminder.
		/// </summary>
		/// <param name="src"></param>
		public void Assign(object src)
		{
			// Sources that are not reminder items are ignored, and only the minutes are copied, so
			// the id stays the same.
			ICalendarReminderItem item = src as ICalendarReminderItem;
			if (item != null)
			{
				Minutes	= item.Minutes;
			}
		}
#endregion
	}
}
