/*
 * Declares the editable fields of a calendar event, grouped as text details, timing and repeat
 * rules, calendar link, and status and alarm settings, plus a few read-only origin values.
 */
using System;

namespace ZALRELIN.Device
{
    public interface ICalendarEventData : IDataItem, IIntIdKeyDataItem, IAccount
    {
        string SyncId { get; set; }

        string Title { get; set; }

        string Description { get; set; }

        string Place { get; set; }

        DateTime StartTime { get; set; }

        DateTime EndTime { get; set; }

        CalendarEventRepeatType Repeat { get; set; }

        int Interval { get; set; }

        DateTime RepeatUntilTime { get; set; }

        string Notes { get; set; }

        /// <summary>
        /// CalendarId is an int, which matches the int Id that ICalendarData exposes.
        /// </summary>
        int CalendarId { get; set; }

        string CalendarName { get; set; }

        CalendarEventStatus Status { get; set; }

        bool HasAlarm { get; set; }

        CalendarEventVisibility Visibility { get; set; }

        TimeSpan Duration { get; set; }

        bool AllDay { get; set; }

        CalendarEventTransparency IsTransparency { get; set; }

        /// <summary>
        /// OriginID, OriginDate and RepeatCount have only getters, so callers cannot set them
        /// through this interface.
        /// </summary>
        int OriginID { get; }

        DateTime OriginDate { get; }

        int RepeatCount { get; }
    }
}
