/*
 * Reads a BlackBerry 10 calendar SQLite database (calendarModel.db) and turns its rows into
 * calendar items, event items and attendee items. The constructor only resolves the database path
 * and creates the SQLite helper. Nothing is loaded until GetCalendarListAndEvents runs. That
 * method queries the calendar folders first, then the events of each folder, then the attendees of
 * each event, and it rebuilds both result lists on every call. The two array properties return
 * copies of those lists, so they stay empty until the load has run.
 */
using System;
using System.IO;
using System.Diagnostics;
using ZALRELIN.Device;
using System.Collections.Generic;
using ZALRELIN.Common.Data;
using ZALRELIN.Device.BlackBerry;
using ZALRELIN.Common;
using System.Data.SQLite;

namespace ZALRELIN.Device.BlackBerry
{
    public class CalendarDB
    {
        string folderPath;
        SqliteHelper sqliteHelper;
        List<BB10CalendarItem> bb10CalendarList;
        List<BB10CalendarEventItem> bb10CalendarEventList;
        VersionKind kind;
        string dbPath;

        /// <summary>
        /// Tries the lower-case "calendar" folder first and falls back to "Calendar" only when
        /// calendarModel.db is missing there. The fallback path is not checked itself, so a
        /// database missing from both folders is reported later by GetCalendarListAndEvents.
        /// </summary>
        public CalendarDB(string rootFolderPath, VersionKind kind)
        {
            this.kind = kind;
            this.folderPath = Path.Combine(rootFolderPath, "calendar");
            this.dbPath = Path.Combine(this.folderPath, "calendarModel.db");

            if (!File.Exists(this.dbPath))
            {
                this.folderPath = Path.Combine(rootFolderPath, "Calendar");
            }

            // Recomputed because folderPath may have changed in the fallback above.
            this.dbPath = Path.Combine(this.folderPath, "calendarModel.db");

            // On non-Windows hosts, turns any backslashes into slashes, such as backslashes that
            // arrive inside rootFolderPath.
            if (!OSUtils.IsWindows)
            {
                this.folderPath = this.folderPath.Replace("\\", "/");
                this.dbPath = this.dbPath.Replace("\\", "/");
            }

            // The helper is created even when the file does not exist; it is queried only after
            // the existence check in GetCalendarListAndEvents.
            this.sqliteHelper = new SqliteHelper(this.dbPath);
            this.bb10CalendarList = new List<BB10CalendarItem>();
            this.bb10CalendarEventList = new List<BB10CalendarEventItem>();
        }

        /// <summary>
        /// Only folders of type 1 that are not public become calendars.
        /// </summary>
        static string SQL_GET_CALENDARS = @"select id, account_id, creation_date, modification_date, type, name, sync_config, visible, read_only, owner_email from folders where (type = 1) and (IS_PUBLIC = 0)";
        /// <summary>
        /// Selects only the events of one account and folder that have event_status 0 and whose
        /// timezone text does not contain "Taipei". GetCommonEvents binds both ids.
        /// </summary>
        static string SQL_GET_COMMON_EVENTS = @"select id, sensitivity, guid,account_id, folder_id, parent_id, sync_id, original_start_time, modification_date, creation_date, url, subject, location_description, timezone, start_time, end_time, body,busy_status, duration, reminder, rrule, rrule_end_date, meeting_status, all_day, notes, read_only from events where (account_id = @account_id) and (folder_id = @folder_id) and (timezone not like '%Taipei%') and (event_status = 0)";
        static string SQL_GET_ATTENDEES_OF_EVENT = @"select id, event_id, email, name, type,contact_id, status, creation_date, modification_date from attendees where event_id = @event_id ";

        /// <summary>
        /// Loads every matching calendar and its events, mapping each event row field by field. It
        /// converts the times to local time, decodes the busy status and the recurrence rule, and
        /// attaches the attendees. A failure in rule parsing is swallowed per event, so a malformed
        /// rule affects only that event's repeat fields.
        /// </summary>
        public void GetCalendarListAndEvents()
        {
            Trace.WriteLine("CalendarDB.GetCalendarListAndEvents ##");

            // New lists are made before the existence check, so a repeated call or a missing file
            // leaves no stale results from an earlier load.
            this.bb10CalendarList = new List<BB10CalendarItem>();
            this.bb10CalendarEventList = new List<BB10CalendarEventItem>();

            if (!File.Exists(this.dbPath))
            {
                Trace.WriteLine("CalendarDB record_service.sqlite not exists");
                return;
            }

            List<CalendarRecord> calendarFolders = this.GetFoldersWithType1();

            foreach (var calendarFolder in calendarFolders)
            {
                BB10CalendarItem bb10CalendarItem = new BB10CalendarItem();

                bb10CalendarItem.Id = calendarFolder.id;
                // Title and the account fields are fixed strings; the folder's name and
                // owner_email are not used.
                bb10CalendarItem.Title = "Title";
                bb10CalendarItem.AccountId = calendarFolder.account_id;
                bb10CalendarItem.AccountName = "phone";
                bb10CalendarItem.AccountType = "phone";
                this.bb10CalendarList.Add(bb10CalendarItem);


                // Events are queried per calendar, by its account and folder ids.
                List<EventDBItem> eventList = this.GetCommonEvents(bb10CalendarItem.AccountId, bb10CalendarItem.Id);

                foreach (var eventItem in eventList)
                {
                    BB10CalendarEventItem calendarEvent = new BB10CalendarEventItem();

                    calendarEvent.AllDay = eventItem.all_day;
                    calendarEvent.CalendarId = eventItem.folder_id;
                    calendarEvent.Notes = string.Empty;
                    calendarEvent.Place = eventItem.location_description;
                    calendarEvent.Description = eventItem.body;
                    calendarEvent.ReminderMinutes = eventItem.reminder;
                    // Derived from the end and start times, not from the duration column. A 09:00
                    // to 10:30 event gives 1 h 30 min, and an end before the start gives a
                    // negative span.
                    calendarEvent.Duration = new TimeSpan(eventItem.end_time.Subtract(eventItem.start_time).Ticks);

                    // A reminder of zero or more minutes, 0 included, counts as an alarm. A
                    // negative value, such as the field default −1, leaves HasAlarm false and
                    // ReminderArray null.
                    if (calendarEvent.ReminderMinutes >= 0)
                    {
                        calendarEvent.HasAlarm = true;

                        BB10ReminderItem reminderItem = new BB10ReminderItem();
                        // Id is still its default here, because calendarEvent.Id is assigned further
                        // down. The reminder therefore does not carry the row id.
                        reminderItem.Id = calendarEvent.Id;
                        reminderItem.Minutes = calendarEvent.ReminderMinutes;
                        calendarEvent.ReminderArray = new BB10ReminderItem[] { reminderItem };
                    }
                    else
                    {
                        calendarEvent.HasAlarm = false;
                    }

                    if (calendarEvent.AllDay)
                    {
                        // All-day times are taken as UTC and shifted to local time once. With a
                        // UTC+8 host, for example, 00:00 becomes 08:00 the same day.
                        calendarEvent.StartTime = DateTime.SpecifyKind(eventItem.start_time, DateTimeKind.Utc).ToLocalTime();
                        calendarEvent.EndTime = DateTime.SpecifyKind(eventItem.end_time, DateTimeKind.Utc).ToLocalTime();
                    }
                    else
                    {
                        // ToLocalTime treats a DateTime of Unspecified kind as UTC and leaves one
                        // of Local kind unchanged, so the result depends on the kind the SQLite
                        // helper gives the column.
                        calendarEvent.StartTime = eventItem.start_time.ToLocalTime();
                        calendarEvent.EndTime = eventItem.end_time.ToLocalTime();
                    }

                    calendarEvent.SyncId = eventItem.sync_id;
                    calendarEvent.Title = eventItem.subject;
                    calendarEvent.parentId = eventItem.parent_id;

                    // parentDateTime is set only for rows with a parent; for other rows it keeps
                    // its default.
                    if (eventItem.parent_id != -1)
                    {
                        calendarEvent.parentDateTime = DateTime.SpecifyKind(eventItem.original_start_time, DateTimeKind.Utc).ToLocalTime();
                    }

                    // busy status
                    // 0 = FREE, 1 = TENTATIVE, 2 = BUSY, 3 = OUT_OF_OFFICE
                    switch (eventItem.busy_status)
                    {
                        case 0:
                            {
                                calendarEvent.IsBusy = false;
                                calendarEvent.Status = CalendarEventStatus.Confirmed;
                            }
                            break;
                        case 1:
                            {
                                calendarEvent.IsBusy = false;
                                calendarEvent.Status = CalendarEventStatus.Tentative;
                            }
                            break;
                        case 2:
                            {
                                calendarEvent.IsBusy = true;
                                calendarEvent.Status = CalendarEventStatus.Confirmed;
                            }
                            break;
                        // OUT_OF_OFFICE is mapped the same way as BUSY. Any value outside 0 to 3,
                        // such as the −1 default, matches no case and leaves IsBusy false and
                        // Status at its default.
                        case 3:
                            {
                                calendarEvent.IsBusy = true;
                                calendarEvent.Status = CalendarEventStatus.Confirmed;
                            }
                            break;
                    }

                    #region repeat:freq = daily,weekly, monthly, or yearly

                    if (!string.IsNullOrEmpty(eventItem.rrule))
                    {
                        try
                        {
                            // "FREQ=WEEKLY;INTERVAL=2;COUNT=5" splits into FREQ, WEEKLY, INTERVAL,
                            // 2, COUNT, 5, which are read as name–value pairs. An odd token count
                            // makes args[i + 1] throw, and so does a repeated name in
                            // Dictionary.Add. The outer catch takes either error, and the fields
                            // set before it stay as they are.
                            string[] args = eventItem.rrule.Split(new char[] { ';', '=' }, StringSplitOptions.RemoveEmptyEntries);
                            Dictionary<string, string> dicRRule = new Dictionary<string, string>();

                            for (int i = 0; i < args.Length; i += 2)
                            {
                                dicRRule.Add(args[i], args[i + 1]);
                            }

                            if (dicRRule.ContainsKey("INTERVAL"))
                            {
                                int newInterval = 0;
                                // A value that does not parse gives 0, because TryParse sets its
                                // out value to 0 on failure.
                                int.TryParse(dicRRule["INTERVAL"], out newInterval);
                                calendarEvent.Interval = newInterval;
                            }

                            if (dicRRule.ContainsKey("COUNT"))
                            {
                                int newCount = 0;
                                int.TryParse(dicRRule["COUNT"], out newCount);
                                calendarEvent.RepeatCount = newCount;
                            }


                            if (dicRRule.ContainsKey("UNTIL"))
                            {
                                string until = dicRRule["UNTIL"];

                                // Only a date-time UNTIL is handled here. A date-only value such
                                // as 20091110 has no "T" and is skipped, so the rrule_end_date
                                // fallback below may supply the end.
                                if (until.Contains("T"))
                                {
                                    // 20091110T235900Z
                                    if (until.EndsWith("Z"))
                                    {
                                        // The first "T" must be at index 8 and the first "Z" at
                                        // index 15. For example, 20091110T235900Z becomes
                                        // 2009-11-10 23:59:00 UTC. That value keeps the Utc kind
                                        // and, unlike the start and end times, is not shifted to
                                        // local time.
                                        if (until.IndexOf("T") == 8 && until.IndexOf("Z") == 15)
                                        {
                                            // date="20091110" time="235900"
                                            try
                                            {
                                                int year = int.Parse(until.Substring(0, 4));
                                                int month = int.Parse(until.Substring(4, 2));
                                                int day = int.Parse(until.Substring(6, 2));

                                                int hour = int.Parse(until.Substring(9, 2));
                                                int minute = int.Parse(until.Substring(11, 2));
                                                int second = int.Parse(until.Substring(13, 2));

                                                // An out-of-range part, such as month 13, makes the
                                                // DateTime constructor throw. The empty catch then
                                                // leaves RepeatEndTime at MinValue.
                                                calendarEvent.RepeatEndTime = new DateTime(year, month, day, hour, minute, second, DateTimeKind.Utc);
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                }
                            }

                            // A rule without FREQ throws KeyNotFoundException here, which the
                            // outer catch swallows. Repeat then keeps its field default, while
                            // INTERVAL, COUNT and UNTIL, which were read earlier, are kept.
                            string repeat = dicRRule["FREQ"];

                            // DAILY|WEEKLY|MONTHLY|YEARLY
                            switch (repeat)
                            {
                                case "DAILY":
                                    calendarEvent.Repeat = CalendarEventRepeatType.EveryDay;
                                    break;
                                case "WEEKLY":
                                    calendarEvent.Repeat = CalendarEventRepeatType.EveryWeek;
                                    break;
                                case "MONTHLY":
                                    // Every MONTHLY rule maps to EveryMonth, whatever BYDAY or
                                    // BYMONTHDAY parts the rule has.
                                    calendarEvent.Repeat = CalendarEventRepeatType.EveryMonth;
                                    break;
                                case "YEARLY":
                                    calendarEvent.Repeat = CalendarEventRepeatType.EveryYear;
                                    break;
                                default:
                                    calendarEvent.Repeat = CalendarEventRepeatType.None;
                                    break;
                            }
                        }
                        catch { }
                    }
                    else
                    {
                        calendarEvent.Repeat = CalendarEventRepeatType.None;
                    }
                    #endregion

                    // 发现有的重复任务只有结束时间无count
                    if (calendarEvent.Repeat != CalendarEventRepeatType.None)
                    {
                        // The column is used only when UNTIL supplied no end time, so a parsed
                        // UNTIL always takes precedence over rrule_end_date.
                        if (eventItem.rrule_end_date != DateTime.MinValue)
                        {
                            if (calendarEvent.RepeatEndTime == DateTime.MinValue)
                            {
                                calendarEvent.RepeatEndTime = eventItem.rrule_end_date;
                            }
                        }
                    }

                    // Must stay ahead of the attendee query below, which looks attendees up by
                    // calendarEvent.Id.
                    calendarEvent.Id = eventItem.id;

                    // Only sensitivity 2 maps to Private; any other value, the −1 default
                    // included, maps to Public.
                    if (eventItem.sensitivity == 2)
                    {
                        calendarEvent.Visibility = CalendarEventVisibility.Private;
                    }
                    else
                    {
                        calendarEvent.Visibility = CalendarEventVisibility.Public;
                    }

                    #region 获取事件的参与者信息
                    List<BB10EventAttendeeItem> attendees = new List<BB10EventAttendeeItem>();
                    // Runs one query for each event, so the load takes one attendee query per
                    // event row.
                    List<AttendeeRecord> attendeeList = this.GetAttendeeOfEvent(calendarEvent.Id);

                    foreach (var attendee in attendeeList)
                    {
                        BB10EventAttendeeItem attendeeItem = new BB10EventAttendeeItem();
                        attendeeItem.Id = attendee.id;
                        attendeeItem.Name = attendee.name;
                        attendeeItem.Email = attendee.email;
                        attendees.Add(attendeeItem);
                    }
                    calendarEvent.AttendeeArray = attendees.ToArray();
                    #endregion

                    // The raw row is kept so callers can reach columns that the mapping above does
                    // not copy.
                    calendarEvent.EventDBItem = eventItem;

                    this.bb10CalendarEventList.Add(calendarEvent);
                }
            }

            Trace.WriteLine("CalendarDB.GetCalendarListAndEvents ##");
        }

        private List<CalendarRecord> GetFoldersWithType1()
        {
            return this.sqliteHelper.ExecuteDataList<CalendarRecord>(SQL_GET_CALENDARS);
        }

        private List<EventDBItem> GetCommonEvents(int accountId, int folderId)
        {
            // Passes the calendar's account id and folder id as the two bound parameters of
            // SQL_GET_COMMON_EVENTS.
            return this.sqliteHelper.ExecuteDataList<EventDBItem>(SQL_GET_COMMON_EVENTS, new SQLiteParameter[] { new SQLiteParameter("account_id", accountId), new SQLiteParameter("folder_id", folderId) });
        }

        private List<AttendeeRecord> GetAttendeeOfEvent(int eventId)
        {
            return this.sqliteHelper.ExecuteDataList<AttendeeRecord>(SQL_GET_ATTENDEES_OF_EVENT, new SQLiteParameter[] { new SQLiteParameter("event_id", eventId) });
        }

        /// <summary>
        /// Returns a new array on each call, so changing it does not affect the stored list.
        /// </summary>
        public BB10CalendarItem[] BB10CalendarArray
        {
            get
            {
                return this.bb10CalendarList.ToArray();
            }
        }

        public BB10CalendarEventItem[] BB10CalendarEventArray
        {
            get
            {
                return this.bb10CalendarEventList.ToArray();
            }
        }

        #region DB相关的类定义
        /// <summary>
        /// Field names match the column names selected by the queries. The initial values are the
        /// ones the row keeps when a column is not filled.
        /// </summary>
        class CalendarRecord
        {
            public int id = -1;
            public int account_id = -1;
            public DateTime creation_date = DateTime.MinValue;
            public DateTime modification_date = DateTime.MinValue;
            public int type = -1;
            public string name;
            public int sync_config = -1;
            public bool visible;
            public bool read_only;
            public string owner_email = String.Empty;
        }

        class AttendeeRecord
        {
            public int id = -1;
            public int event_id = -1;
            public string email = String.Empty;
            public string name = String.Empty;
            public string type = String.Empty;
            public int contact_id = -1;
            public int status = -1;
            public DateTime creation_date = DateTime.MinValue;
            public DateTime modification_date = DateTime.MinValue;
        }

        /// <summary>
        /// Public because BB10CalendarEventItem exposes it through its EventDBItem field.
        /// </summary>
        public class EventDBItem
        {
            public int id = -1;
            public int sensitivity = -1;
            public string guid = String.Empty;
            public int account_id = -1;
            public int folder_id = -1;
            /// <summary>
            /// −1 is the value GetCalendarListAndEvents treats as having no parent.
            /// </summary>
            public int parent_id = -1;
            public string sync_id = String.Empty;
            public DateTime original_start_time = DateTime.MinValue;
            public DateTime modification_date = DateTime.MinValue;
            public DateTime creation_date = DateTime.MinValue;
            public string url = String.Empty;
            public string subject = String.Empty;
            public string location_description = String.Empty;
            public string timezone = String.Empty;
            public DateTime start_time = DateTime.MinValue;
            public DateTime end_time = DateTime.MinValue;
            public string body = String.Empty;
            public int busy_status = -1;
            public int duration = -1;
            /// <summary>
            /// The −1 default falls on the no-alarm side of the reminder check.
            /// </summary>
            public int reminder = -1;
            public int meeting_status = -1;
            public string rrule = String.Empty;
            /// <summary>
            /// MinValue means no end date, and the repeat-end fallback is then skipped.
            /// </summary>
            public DateTime rrule_end_date = DateTime.MinValue;
            public bool all_day;
            public bool read_only;
        }
        #endregion
    }

    /// <summary>
    /// Calendars built by GetCalendarListAndEvents carry the folder id and account id, with Title
    /// "Title" and account name and type "phone".
    /// </summary>
    public class BB10CalendarItem : DataRecord
    {
        public int Id;
        public string Title;
        public int AccountId;
        public string AccountName;
        public string AccountType;

        public override string ToString()
        {
            return string.Format("BB10CalendarItem: Id = {0}, AccountId = {1}, Title = {2} ", this.Id, this.AccountId, this.Title);
        }
    }

    /// <summary>
    /// Id and Minutes are copied from the event when the reminder is created, so Id holds whatever
    /// calendarEvent.Id was at that moment.
    /// </summary>
    public class BB10ReminderItem
    {
        public int Id;
        public int Minutes;
    }

    public class BB10EventAttendeeItem : DataRecord
    {
        public int Id;
        public string Name;
        public string Email;

        public override string ToString()
        {
            return string.Format("BB10EventAttendeeItem: Id = {0}, Name = {1}, Email = {2} ", this.Id, this.Name, this.Email);
        }
    }

    /// <summary>
    /// GetCalendarListAndEvents does not set CalendarName, AccountId, AccountName, AccountType or
    /// TimeZone, so those keep their defaults, and it always sets Notes to an empty string.
    /// </summary>
    public class BB10CalendarEventItem : DataRecord
    {
        public string SyncId;

        public int Id;
        public string Title;
        public string Description;

        public int CalendarId;
        public string CalendarName;

        public int AccountId;
        public string AccountName;
        public string AccountType;

        public string Place;

        public string TimeZone;
        public DateTime StartTime;
        public DateTime EndTime;

        public int Interval;

        public string Notes;

        public CalendarEventStatus Status;
        public bool HasAlarm;
        public CalendarEventVisibility Visibility;
        public TimeSpan Duration;
        public bool AllDay;
        public bool IsBusy;
        public int ReminderMinutes;
        public BB10ReminderItem[] ReminderArray;
        public BB10EventAttendeeItem[] AttendeeArray;

        public CalendarEventRepeatType Repeat;
        /// <summary>
        /// MinValue means the recurrence has no known end. A value parsed from UNTIL has the Utc
        /// kind.
        /// </summary>
        public DateTime RepeatEndTime;
        public int RepeatCount;

        public CalendarDB.EventDBItem EventDBItem;
        /// <summary>
        /// parentId is −1 when the event has no parent, and only then does parentDateTime stay
        /// unset.
        /// </summary>
        public int parentId;
        public DateTime parentDateTime;

        public override string ToString()
        {
            return string.Format("BB10CalendarEventItem: Id = {0}, CalendarId = {1}, Title = {2}, Place = {3}, Notes = {4} ",
                this.Id, this.CalendarId, this.Title, this.Place, this.Notes);
        }
    }
}
