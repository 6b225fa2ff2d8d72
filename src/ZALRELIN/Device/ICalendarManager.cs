/*
 * Declares the calendar manager, which exposes the calendar list and the event list and supports
 * read and write sync.
 */
namespace ZALRELIN.Device
{
    public interface ICalendarManager : IMobileSync, IMobileReadSync, IMobileWriteSync
    {
        ICalendarList Calendars { get; }
        ICalendarEventList Events { get; }
    }
}
