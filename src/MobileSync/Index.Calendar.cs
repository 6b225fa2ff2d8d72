/*
 * Data holders for calendars and events: list wrappers around arrays, and a Calendar record with
 * an id, account name, account type and name.
 */
using ZALRELIN.Device;

namespace MobileSync
{
    internal class CalendarList2
    {
        public Calendar[] Calendars;
    }

    internal class EventList
    {
        public CalendarEvent[] Events;
    }

    internal class Calendar : DataRecord
    {
        public int Id;

        public string AccountName;

        public string AccountType;

        public string Name;
    }
}
