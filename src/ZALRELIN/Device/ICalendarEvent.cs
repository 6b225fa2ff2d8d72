/*
 * Extends the calendar event data with item sync and gives access to the event's reminder and
 * attendee lists.
 */
namespace ZALRELIN.Device
{
    public interface ICalendarEvent : ICalendarEventData, IMobileItemSync, IDataItem, IIntIdKeyDataItem, IAccount
    {
        ICalendarReminderList Reminders { get; }

        ICalendarAttendeeList Attendees { get; }
    }
}
