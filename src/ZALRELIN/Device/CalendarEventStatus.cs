/*
 * Calendar event status values, numbered from zero, held in BaseCalendarEventRecord.Status.
 */
namespace ZALRELIN.Device
{
    public enum CalendarEventStatus
    {
        Tentative = 0,
        Confirmed = 1,
        Cancelled = 2,
        NeedsAction = 3
    }
}
