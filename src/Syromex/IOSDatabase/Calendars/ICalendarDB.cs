/*
 * Contract for a disposable calendar database at DBPath for a given iOS version. It lists
 * calendars, events and reminders, and clears or saves calendars together with their events,
 * reporting success as a bool.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace Syromex.IOSDatabase.Calendars
{
    public interface ICalendarDB : IDisposable
    {
        string DBPath { get; }
        Version IOSVersion { get; }
        IList<BaseCalendarRecord> GetCalendarList();
        IList<BaseCalendarEventRecord> GetCalendarEventList();
        IList<BaseReminderRecord> GetCalendarReminderList();
        bool ClearAll();
        bool SaveCalendar(ICalendarList calendarList, ICalendarEventList calendarEventList);
    }
}
