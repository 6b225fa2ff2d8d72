/*
 * Mutable field bag for one calendar event, wrapped by BaseCalendarEvent. TimeZone and
 * IsBirthDayEvent have no matching property on that wrapper, so they are only reachable through
 * the record itself.
 */
namespace ZALRELIN.Device
{
    using System;    

    public class BaseCalendarEventRecord : DataRecord
    {
        public bool AllDay;
        public string CalendarName;
        public int CalendarId;
        public string TimeZone;
        public bool IsBirthDayEvent;
        public string AccountName;
        public string AccountType;
        public int OriginID;
        public DateTime OriginDate;
        public int RepeatCount;
        // Fields
        public string Description;
        public TimeSpan Duration;
        public DateTime EndTime;
        public bool HasAlarm;
        public int Id;
        public int Interval;
        public string Notes;
        public string Place;
        public CalendarEventRepeatType Repeat;
        /// <summary>
        /// Spelled RepeatUtilTime here; BaseCalendarEvent exposes it as RepeatUntilTime.
        /// </summary>
        public DateTime RepeatUtilTime;
        public CalendarEventStatus Status;
        public DateTime StartTime;
        public string SyncId;
        public string Title;
        public CalendarEventTransparency Transparency;
        public CalendarEventVisibility Visibility;
    }
}
