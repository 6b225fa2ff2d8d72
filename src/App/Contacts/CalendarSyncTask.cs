/*
 * Reads calendars, events and reminders from a calendar database file into a CalendarManager's
 * collections when the task runs. DoWork opens the database with the device's iOS version and
 * fills the manager in three passes that depend on each other: events need their calendar already
 * present, and reminders attach only to events already present. Items whose id is already in the
 * manager are skipped, so running it again only adds what is new.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRELIN.Device;
using Syromex.IOSDatabase.Calendars;

namespace App.Contacts
{
     /// <summary>
    /// a task to execute to retrieve calendars from iTunes backup
    /// </summary>
    class CalendarSyncTask : AsyncTask
    {
        private CalendarManager m_manager;
        private string m_calendarDBPath;

        public CalendarSyncTask(CalendarManager manager, string calendarDBPath)
        {
            m_manager = manager;
            m_calendarDBPath = calendarDBPath;
        }

        protected override bool OnWork(object workUserState)
        {
            return DoWork();
        }

        private bool DoWork()
        {
            // The database is disposed when the passes finish or one fails; a failing pass stops
            // the later ones.
            using (Syromex.IOSDatabase.Calendars.ICalendarDB db = new CalendarDB(m_manager.Device.ProductVersion, m_calendarDBPath))
            {
                if (!FetchCalendars(db))
                {
                    return false;
                }
                if (!FetchEvents(db))
                {
                    return false;
                }
                if (!FetchEventReminders(db))
                {
                    return false;
                }
                return true;
            }
        }

        private bool FetchCalendars(ICalendarDB db)
        {
            IList<BaseCalendarRecord> list = db.GetCalendarList();
            // A null or empty list counts as success, not failure.
            if (list == null)
            {
                return true;
            }
            if (list.Count <= 0)
            {
                return true;
            }
            foreach (BaseCalendarRecord record in list)
            {
                // Calendars already known by id keep their current object and record.
                ICalendar c = m_manager.Calendars.Find(record.id);
                if (c != null)
                {
                    continue;
                }
                Calendar calendar = new Calendar(m_manager);
                calendar.Record = record;
                m_manager.Calendars.Add(calendar);
            }
            return true;
        }


        private bool FetchEvents(ICalendarDB db)
        {
            IList<BaseCalendarEventRecord> list = db.GetCalendarEventList();

            if (list == null)
            {
                return true;
            }
            if (list.Count <= 0)
            {
                return true;
            }
            foreach (BaseCalendarEventRecord record in list)
            {

                int calendarID = record.CalendarId;
                ICalendar calendar = m_manager.Calendars.Find(calendarID);
                // Events whose calendar was not loaded are dropped, which is why FetchCalendars
                // must run first.
                if (calendar == null)
                {
                    continue;
                }
                ICalendarEvent existing = m_manager.Events.FindById(record.Id);
                if (existing != null)
                {
                    continue;
                }
                CalendarEvent calendarEvent = new CalendarEvent(m_manager);
                calendarEvent.Record = record;
                m_manager.Events.Add(calendarEvent);
            }
            return true;
        }


        private bool FetchEventReminders(ICalendarDB db)
        {
            IList<BaseReminderRecord> list = db.GetCalendarReminderList();
            if (list == null)
            {
                return true;
            }
            if (list.Count <= 0)
            {
                return true;
            }
            // Each event scans the full reminder list, so the work grows as events times
            // reminders.
            foreach (CalendarEvent calendarevent in m_manager.Events)
            {
                // Events that already have reminders are skipped so a repeated sync doesn't add
                // them twice.
                if (calendarevent.Reminders != null)
                    if (calendarevent.Reminders.Count > 0)
                        continue;
                foreach (BaseReminderRecord reminder in list)
                {
                    if (reminder.calendarEventId == calendarevent.Id)
                    {
                        // The stored minutes value is negated before adding, so a record of -15
                        // becomes a reminder of 15 minutes.
                        calendarevent.Reminders.Add(-reminder.minutes);
                    }
                }
            }
            return true;
        }
    }
}
