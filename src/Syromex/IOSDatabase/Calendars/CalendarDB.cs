/*
 * Reads calendars, events and alarms out of an iOS calendar SQLite database, and writes a new set
 * of them back into it. The read methods run fixed SELECT statements and map the rows onto the
 * shared record types, converting stored times with DateTimeFrom2001. SaveCalendar does the
 * writing: it inserts each calendar and then, for each of that calendar's events, the event row
 * followed by its recurrence, alarms, occurrence cache rows and location. Each insert that needs a
 * new row id reads it back with GetLastInsertRowId right after running. ClearAll, SaveCalendar and
 * Dispose close the single SqliteHelper that every method shares and that is created on first use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.Text;
using ZALRELIN.Common.Data;
using ZALRELIN.Device;

/// <summary>
/// the database file which store the calendar event information.
/// </summary>
namespace Syromex.IOSDatabase.Calendars
{
    /// <summary>
    /// Wraps one database file path. Every query and insert goes through the lazily created helper,
    /// so nothing touches the file until the first call.
    /// </summary>
    public class CalendarDB : ICalendarDB, IDisposable
    {
        /// <summary>
        /// The left joins keep events that have no location, recurrence or calendar, with those
        /// columns null. An event that matches several Location or Recurrence rows comes back once
        /// per match.
        /// </summary>
        private const string C_CALENDAY_SQL = @"select a.RowId as ID,a.summary,a.description,a.start_tz,a.start_date,a.end_date,a.all_day,a.calendar_id,a.url,a.birthday_id,a.hidden,a.availability, a.has_recurrences,a.has_attendees,a.priority,a.due_date,a.due_all_day,a.completion_date,a.birthday_id, a.orig_item_id,a.orig_date, b.Title as Location,c.Frequency,c.Interval,c.End_date as Recurrence_End_Date,d.title as calendarName,c.count as Recurrence_Cout,c.week_start as weekStart,c.specifier as specifier  from CalendarItem a left join location b on a.ROWID=b.item_owner_id left join Recurrence c on a.ROWID=c.owner_id left join Calendar d on a.calendar_id=d.ROWID";

        /// <summary>
        /// Used when the iOS major version is 9 or higher, where the alarm's owner is read from the
        /// owner_id column.
        /// </summary>
        private const string C_REMINDER_SQL = @"select ROWID as ID,Trigger_Date,Trigger_interval,Type,Owner_Id,Proximity,Disabled from Alarm";

        /// <summary>
        /// Used below iOS 9. It reads calendaritem_owner_id under the alias Owner_Id, so
        /// DBCalendarReminderItem maps rows from both versions the same way.
        /// </summary>
        private const string C_REMINDER_LT_IOS9 = @"select ROWID as ID,Trigger_Date,Trigger_interval,Type,calendaritem_owner_id as Owner_Id,Proximity,Disabled from Alarm";

        /// <summary>
        /// Only calendars whose supported_entity_types is 4 or 0 are returned. accountName and
        /// accountType are both filled from the store's name column.
        /// </summary>
        private const string C_CALENDAR_SQL = @"select a.ROWID as ID,a.Title,a.Flags,a.supported_entity_types as types,b.name as accountName,b.name as accountType from Calendar a left join Store as b on b.ROWID==a.store_id where (supported_entity_types=4 or supported_entity_types=0)";

        /// <summary>
        /// create new calendar
        /// </summary>
        private const string C_SAVE_TO_CALEDAR_SQL = @"INSERT INTO Calendar(store_id,title,flags,supported_entity_types,UUID,color,color_is_display) VALUES(1,@title,0,4,@uuid,'#1BADF8',1)";

        /// <summary>
        /// crete new location.
        /// </summary>
        private const string C_SAVE_TO_LOCATION_SQL = @"INSERT INTO Location(title,item_owner_id,alarm_owner_id) VALUES(@title,@item_owner_id,0)";

        /// <summary>
        /// create recurrence.
        /// </summary>
        private const string C_SAVE_TO_RECURRENCE_SQL = @"INSERT INTO Recurrence(frequency,interval,week_start,count,end_date,owner_id,UUID)  VALUES(@frequency,@interval,7,0,@end_date,@owner_id,@UUID)";

        /// <summary>
        /// create alarm
        /// </summary>
        private const string C_SAVE_TO_ALARM_SQL = @"INSERT INTO Alarm(trigger_interval,type,owner_id,external_id,UUID,proximity,disabled,location_id)  VALUES(@trigger_interval,0,@owner_id,@UUID,@UUID,0,0,0)";

        /// <summary>
        /// create new calendar event.
        /// </summary>
        private const string C_SAVE_TO_CALENDARITEM_SQL = @"INSERT INTO CalendarItem(summary,location_id,description,start_date,start_tz,end_date,all_day,calendar_id,orig_item_id,organizer_id,self_attendee_id, status,availability,privacy_level,url,sequence_num,birthday_id,modified_properties,external_tracking_status,unique_identifier,hidden, has_recurrences,has_attendees,UUID,entity_type,priority,due_all_day,creation_date) values(@summary,0,@description,@start_date,null,@end_date,@all_day,@calendar_id,0,0,0,0,0,0,@url,0,0,0,0,@unique_identifier,0, @has_recurrences,@has_attendees,@UUID,2,0,@due_all_day,@creation_date)";

        /// <summary>
        /// create new occurrence date.
        /// </summary>
        private const string C_SAVE_TO_OCCURRENCE_SQL = @"INSERT INTO OccurrenceCache(day,event_id,calendar_id,store_id,occurrence_date,occurrence_start_date,occurrence_end_date)  VALUES(@day,@event_id,@calendar_id,1,@occurrence_date,@occurrence_start_date,@occurrence_end_date)";


        /// <summary>
        /// Created on the first access to CalendarEventSqlite. Dispose only closes it when it has
        /// been created.
        /// </summary>
        private SqliteHelper m_calendarEventSqlite = null;

        private String mDBPath;
        private Version mIOSVersion;
        /// <summary>
        /// Cache built from sqlite_master by the Tables property. It uses the first column of each
        /// row as the key and the second as the value.
        /// </summary>
        private Dictionary<string, string> mTablesName = null;

        /// <summary>
        /// Run in this order by ClearAll. The Calendar and CalendarItem deletes are limited to
        /// store 1 and the entity types filtered here, while the other four tables are emptied
        /// completely.
        /// </summary>
        private string[] mExecuteSqls = new string[] {
            "delete from Calendar where  supported_entity_types=4 and store_id=1",
            "delete from CalendarItem where  entity_type=2 and store_id=1",
            "delete from Alarm",
            "delete from Location",
            "delete from Recurrence",
            "delete from OccurrenceCache",
        };

        /// <summary>
        /// Only stores the version and path. The version later chooses the alarm query in
        /// GetCalendarReminderList.
        /// </summary>
        public CalendarDB(Version IOSVersion, string calendarDBPath)
        {
            mIOSVersion = IOSVersion;
            mDBPath = calendarDBPath;
        }

        private SqliteHelper CalendarEventSqlite
        {
            get
            {
                // Creates the helper on first use and returns the same instance on every later
                // access.
                if (m_calendarEventSqlite == null)
                {
                    m_calendarEventSqlite = new SqliteHelper(DBPath);
                }

                return m_calendarEventSqlite;
            }
        }

        private Dictionary<string, string> Tables
        {
            get
            {
                // A cache that is empty is treated like a missing one, so a database with no
                // tables is queried again on every access.
                if (mTablesName == null || mTablesName.Count == 0)
                {
                    var dt = CalendarEventSqlite.ExecuteDataTable("Select * From Sqlite_Master Where type='table';");

                    if (dt != null)
                    {
                        // If the query returns null, this is skipped and the property returns the
                        // previous cache, which is null or empty.
                        mTablesName = new Dictionary<string, string>(dt.Rows.Count);

                        foreach (System.Data.DataRow dr in dt.Rows)
                        {
                            try
                            {
                                // Add throws on a repeated key, and the empty catch drops that
                                // row, so the first row with a given key wins.
                                mTablesName.Add(dr[0].ToString(), dr[1].ToString());
                            }
                            catch { }
                        }
                    }
                }

                return mTablesName;
            }
        }

        public string DBPath { get { return this.mDBPath; } }

        public Version IOSVersion { get { return this.mIOSVersion; } }

        #region ICalendarDB 成员

        /// <summary>
        /// Maps each row from C_CALENDAR_SQL onto BaseCalendarRecord through ExecuteDataList.
        /// </summary>
        public IList<BaseCalendarRecord> GetCalendarList()
        {
            return CalendarEventSqlite.ExecuteDataList<BaseCalendarRecord>(C_CALENDAR_SQL);
        }

        /// <summary>
        /// Returns null, not an empty list, when the query yields no rows. One record is built per
        /// joined row.
        /// </summary>
        public IList<BaseCalendarEventRecord> GetCalendarEventList()
        {
            IList<DBCalendarEvent> dbCalendars = CalendarEventSqlite.ExecuteDataList<DBCalendarEvent>(C_CALENDAY_SQL);
            if (dbCalendars != null && dbCalendars.Count > 0)
            {
                List<BaseCalendarEventRecord> result;
                result = new List<BaseCalendarEventRecord>(dbCalendars.Count);

                foreach (var db in dbCalendars)
                {
                    BaseCalendarEventRecord record = new BaseCalendarEventRecord();
                    record.Id = db.ID;
                    // Any nonzero all_day counts as an all-day event.
                    record.AllDay = db.all_day != 0 ? true : false;
                    record.CalendarId = db.calendar_id;
                    record.CalendarName = db.calendarName;
                    record.Description = db.description;
                    record.Duration = TimeSpan.Zero;
                    record.Transparency = CalendarEventTransparency.Unknown;
                    record.Notes = db.description;
                    record.Place = db.Location;
                    // The repeat type is derived from the recurrence frequency, interval and
                    // specifier columns, which are null for events with no Recurrence row.
                    record.Repeat = CalendarCommon.GetCalendarEventRepeatType(db.Frequency, db.Interval, db.specifier);
                    record.Interval = db.Interval;

                    if (!string.IsNullOrEmpty(db.start_tz) && !db.start_tz.ToLower().Contains("gmt"))
                     {
                        record.StartTime = db.start_date.DateTimeFrom2001();
                        record.EndTime = db.end_date.DateTimeFrom2001();
                        record.OriginDate = db.orig_date.DateTimeFrom2001();
                        record.RepeatUtilTime = db.Recurrence_End_Date.DateTimeFrom2001();
                    }
                    else
                    {
                        record.StartTime = db.start_date.DateTimeFrom2001();
                        record.EndTime = db.end_date.DateTimeFrom2001();
                        record.OriginDate = db.orig_date.DateTimeFrom2001();
                        record.RepeatUtilTime = db.Recurrence_End_Date.DateTimeFrom2001();
                    }
                    
                    // Status and visibility are fixed values here and are not read from the
                    // database.
                    record.Status = CalendarEventStatus.NeedsAction;
                    record.Title = db.summary;
                    record.Visibility = CalendarEventVisibility.Private;
                    // Replaces the Notes taken from description a few lines above. The final Notes
                    // comes from the url column, which is where SavedCalendarEvent stores an
                    // event's Notes.
                    record.Notes = CalendarCommon.UrlDecode(db.url, Encoding.UTF8);
                    record.IsBirthDayEvent = db.birthday_id > 0 ? true : false;
                    record.OriginID = db.orig_item_id;
                    record.RepeatCount = db.Recurrence_Cout;

                    // When there is no recurrence end date but a repeat count is set, the end is
                    // estimated as count minus one steps after the start. For example, EveryWeek
                    // with a count of 3 gives the start plus 2 × 7 = 14 days.
                    if (record.RepeatUtilTime.Date == DateTime.MinValue && db.Recurrence_Cout > 0)
                    {
                        record.RepeatUtilTime = GetRepeatEndDateTime(record.StartTime, record.Repeat, db.Recurrence_Cout - 1);
                    }

                    result.Add(record);
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Steps forward in fixed lengths of seconds: 86,400 per day, 7 days per week, 31 days per
        /// month and 365 days per year. For example, EveryMonth with an offset of 2 adds 62 days.
        /// Repeat types not listed, such as EveryTwoWeeks, return the start unchanged.
        /// </summary>
        private DateTime GetRepeatEndDateTime(DateTime startTime, CalendarEventRepeatType repeatType, int offset)
        {
            DateTime date = startTime;

            long seconds = 60 * 60 * 24;

            switch (repeatType)
            {
                case CalendarEventRepeatType.EveryDay:
                case CalendarEventRepeatType.EveryWorkingDay:
                    {
                        date = date.AddSeconds(seconds * offset);
                    }
                    break;

                case CalendarEventRepeatType.EveryWeek:
                    {
                        date = date.AddSeconds(seconds * 7 * offset);
                    }
                    break;

                case CalendarEventRepeatType.EveryMonth:
                    {
                        date = date.AddSeconds(seconds * 31 * offset);
                    }
                    break;

                case CalendarEventRepeatType.EveryYear:
                    {
                        date = date.AddSeconds(seconds * 365 * offset);
                    }
                    break;
            }

            return date;
        }

        public IList<BaseReminderRecord> GetCalendarReminderList()
        {
            string sql;
            // Chooses between the two alarm queries, which differ only in the column read as
            // Owner_Id.
            if (mIOSVersion.Major >= 9)
            {
                sql = C_REMINDER_SQL;
            }
            else
            {
                sql = C_REMINDER_LT_IOS9;
            }

            // Returns null when there are no rows, matching GetCalendarEventList.
            IList<DBCalendarReminderItem> dbCalendars = CalendarEventSqlite.ExecuteDataList<DBCalendarReminderItem>(sql);
            if (dbCalendars != null && dbCalendars.Count > 0)
            {
                List<BaseReminderRecord> result;
                result = new List<BaseReminderRecord>(dbCalendars.Count);

                foreach (var db in dbCalendars)
                {
                    BaseReminderRecord record = new BaseReminderRecord();
                    record.id = db.ID;
                    record.calendarEventId = db.Owner_Id;
                    // Trigger_interval is in seconds and is turned into whole minutes by integer
                    // division, which truncates toward zero. For example, 900 gives 15, 90 gives 1
                    // and -90 gives -1. SavedReminder stores the reverse, Minutes × 60.
                    record.minutes = (int)db.Trigger_interval / 60;

                    result.Add(record);
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Runs the delete statements from mExecuteSqls and then closes the helper. It reports
        /// success when the returned count is zero or more, and returns false if any exception is
        /// thrown.
        /// </summary>
        public bool ClearAll()
        {
            try
            {
                var rows = CalendarEventSqlite.ExecuteNonQuery(this.mExecuteSqls, null);
                this.CalendarEventSqlite.Close();
                return rows >= 0;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Calendars in calendarList are matched to their events through the old CalendarId. Events
        /// whose CalendarId matches no calendar in the list are not written. The results of the
        /// recurrence, reminder and occurrence helpers are ignored. Those helpers catch their own
        /// errors, so false comes back only for exceptions raised here, such as from the location
        /// update. The helper is closed on every path.
        /// </summary>
        public bool SaveCalendar(ICalendarList calendarList, ICalendarEventList calendarEventList)
        {
            try
            {
                // Copies the events once into a List so FindAll can search them for every
                // calendar.
                List<ICalendarEvent> events = new List<ICalendarEvent>(calendarEventList);

                foreach (var item in calendarList)
                {
                    // The calendar's new row id differs from its incoming id. The old id is kept
                    // only for finding its events, and the new id is what the event rows store.
                    long oldCalendarId = item.Id;
                    long newCalendarId = SavedCalendar(item);
                    // Zero means the calendar insert failed, so all of that calendar's events are
                    // skipped.
                    if (newCalendarId == 0) continue;

                    var eventList = events.FindAll((c) => { return c.CalendarId == oldCalendarId; });

                    //保存新建的日历。
                    foreach (ICalendarEvent e in eventList)
                    {
                        long newCalendarEventId = SavedCalendarEvent(newCalendarId, e);
                        // Zero means the event insert failed, so no dependent rows are written for
                        // it.
                        if (newCalendarEventId == 0) continue;

                        SavedRecurrence(newCalendarEventId, e);

                        SavedReminder(newCalendarEventId, e);

                        SavedCalendarEventOccurrenceDate(newCalendarId, newCalendarEventId, e);

                        // The location is inserted last because the CalendarItem row was written
                        // with location_id 0. Its new row id is patched in afterwards. A Location
                        // row is inserted even when Place is empty.
                        long newCalendarEventLocationId = SavedCalendarEventLocation(newCalendarEventId, e);

                        if (newCalendarEventLocationId > 0)
                        {
                            // Both ids are longs produced by the database, formatted straight into
                            // the statement text.
                            CalendarEventSqlite.ExecuteQuery(string.Format("update CalendarItem set location_id={0} where ROWID={1}", newCalendarEventLocationId, newCalendarEventId));
                        }
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
            }
            finally
            {
                this.CalendarEventSqlite.Close();
            }

            return false;
        }

        /// <summary>
        /// Adds a calendar to store 1 with entity type 4 and a fixed colour, under a new upper-case
        /// GUID. It returns the new row id, or 0 when no row was inserted or an exception was
        /// thrown.
        /// </summary>
        private long SavedCalendar(ICalendar calendarList)
        {
            try
            {
                SQLiteParameter[] spList =
                {
                    new SQLiteParameter("@title", calendarList.Title), 
                    new SQLiteParameter("@uuid", Guid.NewGuid().ToString().ToUpper())
                };

                var rows = CalendarEventSqlite.ExecuteNonQuery(C_SAVE_TO_CALEDAR_SQL, spList);

                if (rows > 0)
                {
                    // Read at once after the insert, because the next statement on the same
                    // connection would change the last inserted row id.
                    long calendarId = CalendarEventSqlite.GetLastInsertRowId();
                    return calendarId;
                }
            }
            catch
            {
            }

            return 0;
        }

        /// <summary>
        /// Inserts the event with start, end and creation times converted by ToEpoch2001. The
        /// creation time is the local clock. Notes goes into the url column and is read back
        /// through UrlDecode. has_recurrences is 0 only for CalendarEventRepeatType.None. It
        /// returns the new row id, or 0 on failure.
        /// </summary>
        private long SavedCalendarEvent(long calendarId, ICalendarEvent calendarEvent)
        {
            try
            {
                SQLiteParameter[] spList =
                {
                    new SQLiteParameter("@summary", calendarEvent.Title), 
                    new SQLiteParameter("@description", calendarEvent.Description), 
                    new SQLiteParameter("@end_date", calendarEvent.EndTime.ToEpoch2001()),
                    new SQLiteParameter("@all_day", calendarEvent.AllDay ? 1 : 0), 
                    new SQLiteParameter("@calendar_id", calendarId),
                    new SQLiteParameter("@url", calendarEvent.Notes),
                    new SQLiteParameter("@has_recurrences", calendarEvent.Repeat == CalendarEventRepeatType.None || calendarEvent.Repeat == CalendarEventRepeatType.None ? 0 : 1), 
                    new SQLiteParameter("@has_attendees", DbType.AnsiString), 
                    new SQLiteParameter("@UUID", Guid.NewGuid().ToString().ToUpper()), 
                    new SQLiteParameter("@unique_identifier", Guid.NewGuid().ToString().ToUpper()), 
                    new SQLiteParameter("@due_all_day", DbType.AnsiString), 
                    new SQLiteParameter("@creation_date", DateTime.Now.ToEpoch2001()), 
                    new SQLiteParameter("@start_date", calendarEvent.StartTime.ToEpoch2001()) 
                };

                var rows = CalendarEventSqlite.ExecuteNonQuery(C_SAVE_TO_CALENDARITEM_SQL, spList);

                if (rows > 0)
                {
                    long calendarEventId = CalendarEventSqlite.GetLastInsertRowId();
                    return calendarEventId;
                }
            }
            catch
            {
            }

            return 0;
        }

        /// <summary>
        /// Writes at most one Recurrence row. When the repeat type maps to a frequency of zero or
        /// less, nothing is written and the result is true. The interval is 2 for EveryTwoWeeks and
        /// 1 for every other type. week_start 7 and count 0 are fixed in the SQL.
        /// </summary>
        private bool SavedRecurrence(long calendarEventId, ICalendarEvent calendarEvent)
        {
            try
            {
                int frequency = CalendarCommon.GetCalendarEventRepeatTypeValue(calendarEvent.Repeat);

                //save recurrence
                if (frequency > 0)
                {
                    SQLiteParameter[] spList =
                    {
                        new SQLiteParameter("@frequency", frequency), 
                        new SQLiteParameter("@end_date"),
                        new SQLiteParameter("@UUID", Guid.NewGuid().ToString().ToUpper()), 
                        new SQLiteParameter("@owner_id", calendarEventId), 
                        new SQLiteParameter("@interval", calendarEvent.Repeat != CalendarEventRepeatType.EveryTwoWeeks ? 1 : 2)
                    };

                    // A RepeatUntilTime of DateTime.MinValue means no end date and is stored as
                    // NULL. GetCalendarEventList reads that back as no end date, so it estimates
                    // one from the repeat count.
                    if (calendarEvent.RepeatUntilTime == DateTime.MinValue)
                    {
                        spList[1].Value = DBNull.Value;
                    }
                    else
                    {
                        spList[1].Value = calendarEvent.RepeatUntilTime.ToEpoch2001();
                    }

                    var rows = CalendarEventSqlite.ExecuteNonQuery(C_SAVE_TO_RECURRENCE_SQL, spList);

                    return rows > 0 ? true : false;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Inserts one Location row titled with the event's Place and owned by the event. It
        /// returns the new row id, or 0 on failure or exception.
        /// </summary>
        private long SavedCalendarEventLocation(long calendarEventId, ICalendarEvent calendarEvent)
        {
            try
            {
                SQLiteParameter[] spList =
                {
                    new SQLiteParameter("@title", calendarEvent.Place), 
                    new SQLiteParameter("@item_owner_id", calendarEventId), 
                };

                var rows = CalendarEventSqlite.ExecuteNonQuery(C_SAVE_TO_LOCATION_SQL, spList);

                if (rows > 0)
                {
                    long CalendarEventLocationsId = CalendarEventSqlite.GetLastInsertRowId();

                    return CalendarEventLocationsId;
                }
            }
            catch
            {

            }

            return 0;
        }

        /// <summary>
        /// Inserts one Alarm per reminder, with trigger_interval in seconds. For example, 15
        /// minutes is stored as 900. A failed insert does not stop the rest, but the result turns
        /// false. An event with no reminders gives true.
        /// </summary>
        private bool SavedReminder(long calendarEventId, ICalendarEvent calendarEvent)
        {
            try
            {
                bool allSaved = true;

                if (calendarEvent.Reminders != null && calendarEvent.Reminders.Count > 0)
                {
                    foreach (var reminder in calendarEvent.Reminders)
                    {
                        SQLiteParameter[] spList =
                        {
                            new SQLiteParameter("@trigger_interval", reminder.Minutes * 60), 
                            new SQLiteParameter("@owner_id", calendarEventId), 
                            new SQLiteParameter("@UUID", Guid.NewGuid().ToString().ToUpper()) 
                        };

                        int rows = CalendarEventSqlite.ExecuteNonQuery(C_SAVE_TO_ALARM_SQL, spList);

                        allSaved = allSaved && rows > 0;
                    }
                }

                return allSaved;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Fills OccurrenceCache for repeating events only. Events whose repeat type maps to
        /// frequency 0 or less get no rows and the result is true.
        /// </summary>
        private bool SavedCalendarEventOccurrenceDate(long calendarId, long newCalendarEventId, ICalendarEvent calendarEvent)
        {
            int frequency;
            bool result;
            try
            {
                frequency = CalendarCommon.GetCalendarEventRepeatTypeValue(calendarEvent.Repeat);

                if (frequency > 0)
                {
                    //重复日期
                    DateTime tempStartTime = calendarEvent.StartTime;
                    DateTime tempEndTime = calendarEvent.EndTime;
                    // Always replaced by one of the branches below before it is used.
                    DateTime tempUntilTime = DateTime.Now;

                    #region 计算得到重复日期

                    // Stays true only while every insert succeeds and the repeat type has a step.
                    // Either failure ends the loop.
                    bool repeatTimelOk = true;

                    //计算 时间
                    if (calendarEvent.Repeat == CalendarEventRepeatType.None
                        || calendarEvent.Repeat == CalendarEventRepeatType.None
                        || calendarEvent.RepeatUntilTime == DateTime.MinValue)
                    {
                        // A rule with no until date runs as far as the two-year cap that follows.
                        tempUntilTime = DateTime.MaxValue;
                    }
                    else
                    {
                        tempUntilTime = calendarEvent.RepeatUntilTime.Date;
                    }

                    // Caps generation at two years from today, so a far-off or unbounded rule
                    // cannot make the loop write rows without end. Every day from today gives about
                    // 731 rows.
                    if (tempUntilTime > DateTime.Today.AddYears(2))
                    {
                        tempUntilTime = DateTime.Today.AddYears(2);
                    }

                    #endregion

                    // One parameter array is reused for every occurrence, with only the four date
                    // values changed on each pass.
                    SQLiteParameter[] spList =
                    {
                        new SQLiteParameter("@day"), 
                        new SQLiteParameter("@event_id", newCalendarEventId), 
                        new SQLiteParameter("@calendar_id", calendarId), 
                        new SQLiteParameter("@occurrence_date"),
                        new SQLiteParameter("@occurrence_start_date"), 
                        new SQLiteParameter("@occurrence_end_date") 
                    };

                    // Always writes at least one OccurrenceCache row, even when the until date is
                    // before the start. The loop then stops after the first step once the start
                    // date passes tempUntilTime.Date. With no until date, occurrences are written
                    // up to the two-year cap.
                    do
                    {
                        //计算对应的值。
                        spList[0].Value = tempStartTime.Date.ToEpoch2001();
                        // day holds the midnight of the occurrence, while occurrence_date and
                        // occurrence_start_date both hold its full start time.
                        spList[3].Value = tempStartTime.ToEpoch2001();
                        spList[4].Value = tempStartTime.ToEpoch2001();
                        spList[5].Value = tempEndTime.ToEpoch2001();
                        int rows = CalendarEventSqlite.ExecuteNonQuery(C_SAVE_TO_OCCURRENCE_SQL, spList);
                        repeatTimelOk = repeatTimelOk && rows > 0;

                        // The end moves by the same step as the start, so each occurrence keeps
                        // the original duration. A weekly rule whose until date is three weeks
                        // after the start writes four rows, at 0, 7, 14 and 21 days.
                        switch (calendarEvent.Repeat)
                        {
                            case CalendarEventRepeatType.EveryDay:
                                tempStartTime = tempStartTime.AddDays(1);
                                tempEndTime = tempEndTime.AddDays(1);
                                break;

                            case CalendarEventRepeatType.EveryWeek:
                                tempStartTime = tempStartTime.AddDays(7);
                                tempEndTime = tempEndTime.AddDays(7);
                                break;

                            case CalendarEventRepeatType.EveryTwoWeeks:
                                tempStartTime = tempStartTime.AddDays(14);
                                tempEndTime = tempEndTime.AddDays(14);
                                break;

                            case CalendarEventRepeatType.EveryMonth:
                                // AddMonths keeps the day of the month where it can and falls back
                                // to the month's last day. A start on the 31st moves to the 30th
                                // or earlier and stays there for later months.
                                tempStartTime = tempStartTime.AddMonths(1);
                                tempEndTime = tempEndTime.AddMonths(1);
                                break;

                            case CalendarEventRepeatType.EveryYear:
                                tempStartTime = tempStartTime.AddYears(1);
                                tempEndTime = tempEndTime.AddYears(1);
                                break;

                            // Repeat types with no step here end the loop after the first row, and
                            // the method reports false for them. EveryWorkingDay is one such type, even
                            // though GetRepeatEndDateTime treats it like EveryDay.
                            default:
                                repeatTimelOk = false;
                                break;
                        }
                    }
                    while (repeatTimelOk && tempStartTime.Date <= tempUntilTime.Date);

                    result = repeatTimelOk;
                }
                else
                {
                    result = true;
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }

        #endregion

        #region IDisposable 成员

        /// <summary>
        /// Closes the helper if it was created. The field keeps its reference after the close.
        /// </summary>
        public void Dispose()
        {
            if (this.m_calendarEventSqlite != null)
            {
                this.m_calendarEventSqlite.Close();
            }
        }

        #endregion
    }
}
