/*
 * Holds one calendar event as a record of public fields, with no methods of its own, so every
 * value is set and read from outside. Reminders and attendees are nested record types kept in
 * arrays on the event.
 */
using System;
using ZALRELIN.Device;

namespace MobileSync
{
    class CalendarEvent : DataRecord
    {
        public int Id;
        public string Title;
        public string Description;
        public string Place;
        public DateTime StartTime;
        public DateTime EndTime;
        public DateTime RepeatUntilTime;
        public CalendarEventRepeatType Repeat;
        public int Interval;
        public string AccountName;
        public string AccountType;
        public string SyncId;
        public string Notes;
        public int CalendarId;
        public string CalendarName;
        public CalendarEventStatus Status;

        public bool HasAlarm;

        public CalendarEventVisibility Visibility;

        public double Duration;
        public string TimeZone;

        public bool AllDay;

        public CalendarEventTransparency IsTransparency;

        public CalendarEvent.CalendarEventReminder[] Reminders;
        public CalendarEvent.CalendarEventAttendee[] Attendees;
        public int OriginID;
        public DateTime OriginDate;
        public int RepeatCount;

        /// <summary>
        /// A reminder carries only its own Id and a long minute count; the reminder array on the
        /// event links it to that event.
        /// </summary>
        internal class CalendarEventReminder : DataRecord
        {
            public int Id;
            public long Minutes;
        }

        internal class CalendarEventAttendee : DataRecord
        {
            public int Id;
            public string Name;
            public string Email;
        }
    }
}
