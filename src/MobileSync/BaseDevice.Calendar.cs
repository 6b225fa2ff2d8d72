/*
 * Wraps calendar and calendar-event records in item and list classes that expose them through the
 * ZALRELIN.Device interfaces and store them through the device's file manager. On load, each list
 * clears itself and reads one wrapper object (CalendarList2 or EventList). It then wraps every
 * record in an item, marks the item unchanged and raises its id counter. On sync it does the
 * reverse: it collects the records into a new wrapper, saves it, and accepts changes only if the
 * save succeeds. An event item keeps its duration, reminders and attendees in its own fields and
 * copies them into the record whenever Record is read, so those fields hold the current values.
 */
using System;
using System.Collections.Generic;
using System.Text;

using ZALRELIN.Device;

namespace MobileSync
{
    /// <summary>
    /// 스케쥴 데이터 아이템
    /// </summary>
    class CalendarItem : SyncableDataItem<Calendar>, ZALRELIN.Device.ICalendar
    {
        private CalendarSyncManager device = null;

        /// <summary>
        /// 스케쥴 데이터 아이템
        /// </summary>
        public CalendarItem(CalendarSyncManager device, Calendar record)
        {
            // Used by CalendarList.ExecuteLoad for each stored record; the record becomes the
            // item's Record, so the properties below read and write its fields.
            this.device = device;
            Record = record;
        }

        /// <summary>
        /// 스케쥴 데이터 아이템
        /// </summary>
        public CalendarItem(CalendarSyncManager device) : base()
        {
            // Leaves Record to the base constructor; CalendarList.Add uses this form and sets the
            // Id right after.
            this.device = device;
        }

        #region IMobileCalendar Members

        public void Assign(object src)
        {
            // A null source or one that is not an ICalendar makes the as-cast yield null, and
            // Assign then changes nothing; otherwise only these four fields are copied.
            ZALRELIN.Device.ICalendar origin = src as ZALRELIN.Device.ICalendar;

            if (origin != null)
            {
                this.Id = origin.Id;
                this.Title = origin.Title;
                this.AccountName = origin.AccountName;
                this.AccountType = origin.AccountType;
            }
        }

        public string AccountName
        {
            get { return this.Record.AccountName; }
            set { this.Record.AccountName = value; }
        }

        public string AccountType
        {
            get { return this.Record.AccountType; }
            set { this.Record.AccountType = value; }
        }

        public string Title
        {
            // Title is kept in the record's Name field, so Title and Record.Name are one value.
            get { return this.Record.Name; }
            set { this.Record.Name = value; }
        }

        public int Id
        {
            get { return this.Record.Id; }
            set { this.Record.Id = value; }
        }

        #endregion

        #region IMobileSync Members

        ZALRELIN.Device.IAsyncTask ZALRELIN.Device.IMobileItemSync.Save(ZALRELIN.Device.SyncItemCompletedHandler completed, object state)
        {
            // The explicit interface Save only starts the base class's BeginSync, passing the
            // callback and state through and returning its task.
            return this.BeginSync(completed, state);
        }

        #endregion
    }

    /// <summary>
    /// 스케쥴 데이터 리스트
    /// </summary>
    class CalendarList : DataItemListSyncBase<CalendarItem, ZALRELIN.Device.ICalendar>, ZALRELIN.Device.ICalendarList
    {
        private const string FILENAME = "Calendar.list";

        private CalendarSyncManager device = null;
        private int newId = 0;      // 신규로 추가되는 스케쥴ID (일시적인 값으로 , 마치 외래키와 같은 용도로만 이용됨)

        /// <summary>
        /// 스케쥴 데이터 리스트
        /// </summary>
        public CalendarList(CalendarSyncManager device)
        {
            this.device = device;
        }

        #region ImobileSync Members

        protected override bool ExecuteSync(ZALRELIN.Device.AsyncTask asyncTask, object state)
        {
            // Builds a fresh wrapper from the current records each time, so the whole list is
            // written in one SaveObject call.
            CalendarList2 calendarList = new CalendarList2();
            calendarList.Calendars = GetRecords<Calendar>();

            bool ok = device.device.FileManagerInternal.SaveObject(StringTable.GetString(607), calendarList);

            // AcceptChanges runs only after a successful save, so a failed save leaves the items'
            // change state as it was for a later attempt.
            if (ok) AcceptChanges();

            return ok;
        }

        protected override bool ExecuteLoad(ZALRELIN.Device.AsyncTask asyncTask, object state)
        {
            // 일단 비운다.
            ListClear();

            // ListClear above runs first so a repeated load replaces the list instead of appending
            // to it; newId is not reset, so it keeps the highest id ever seen.
            CalendarList2 calendarList = device.device.FileManagerInternal.LoadObject<CalendarList2>(StringTable.GetString(607));

            if (calendarList != null)
            {
                foreach (Calendar r in calendarList.Calendars)
                {
                    CalendarItem item = new CalendarItem(device, r);

                    ListAdd(item);

                    // Accepting changes right after adding makes each loaded item start with no
                    // pending changes of its own.
                    item.AcceptChanges();
                    // Example: stored ids 3, 7 and 5 raise newId to 7, so the next Add assigns 8.
                    if (item.Id > newId) newId = item.Id;
                }
            }

            // Returns true even when LoadObject gives null; the list is then left empty.
            return true;
        }

        #endregion

        #region ICalendarList Members

        /// <summary>
        /// 스케쥴 데이터 추가 (로컬 라인으로 추가)
        /// </summary>
        /// <returns></returns>
        public ZALRELIN.Device.ICalendar Add()
        {
            CalendarItem calendar = new CalendarItem(device);

            // Ids start at 1 and only increase for the life of this list; loading raises the
            // counter past the ids read from storage, so a new item does not share one.
            calendar.Id = ++newId;

            // Resolves to the inherited Add overload that takes a CalendarItem, not to this
            // parameterless method.
            Add(calendar);

            return calendar;
        }

        /// <summary>
        /// 스케쥴 데이터 검색
        /// </summary>
        public ZALRELIN.Device.ICalendar Find(int id)
        {
            // Linear scan through the interface enumeration; returns the first item with a
            // matching id, or null when none matches or the list is empty.
            foreach (ZALRELIN.Device.ICalendar item in (IEnumerable<ZALRELIN.Device.ICalendar>)this)
            {
                if (item.Id == id) return item;
            }

            return null;
        }

        #endregion

        #region ICalendarList Members


        void ZALRELIN.Device.ICalendarList.RemoveAt(int index)
        {
            // The explicit interface members forward to the base list's RemoveAt and indexer, so
            // index range rules are those of the base list.
            RemoveAt(index);
        }

        ZALRELIN.Device.ICalendar ZALRELIN.Device.ICalendarList.this[int index]
        {
            get { return this[index]; }
        }

        #endregion
    }

    /// <summary>
    /// 캘린더 이벤트데이터 아이템
    /// </summary>
    class CalendarEventItem : SyncableDataItem<CalendarEvent>, ZALRELIN.Device.ICalendarEvent
    {
        private CalendarSyncManager device = null;
        private ReminderList reminders;
        private AttendeeList attendees;
        /// <summary>
        /// Duration is held here as a TimeSpan and written to the record in seconds; the Record
        /// getter writes this field back on every read, so the field, not Record.Duration, is the
        /// current value.
        /// </summary>
        private TimeSpan duration;


        /// <summary>
        /// 캘린더 이벤트데이터 아이템
        /// </summary>
        public CalendarEventItem(CalendarSyncManager device)
        {
            // Both lists are created in every constructor, so Reminders and Attendees are never
            // null.
            this.device = device;
            reminders = new ReminderList();
            attendees = new AttendeeList();

        }

        /// <summary>
        /// 캘린더 이벤트데이터 아이템
        /// </summary>
        public CalendarEventItem(CalendarSyncManager device, CalendarEvent record) : this(device)
        {
            // The chained this(device) call has already created the empty lists that the loops
            // below fill.
            Record = record;

            // The record stores seconds: a stored 5400 becomes a TimeSpan of 1 hour 30 minutes.
            duration = TimeSpan.FromSeconds(record.Duration);

            // A null Reminders or Attendees array leaves the matching list empty.
            if (record.Reminders != null)
                foreach (CalendarEvent.CalendarEventReminder alarm in record.Reminders)
                {
                    reminders.Add(new ReminderItem(alarm.Id, alarm.Minutes));
                }

            if (record.Attendees != null)
                foreach (CalendarEvent.CalendarEventAttendee attendee in record.Attendees)
                {
                    attendees.Add(new AttendeeItem(attendee.Id, attendee.Name, attendee.Email));
                }
            // The four times are passed through PathHelper.ToLocal only here, when the item is
            // built from a stored record; items made by Add or filled by Assign skip this step.
            Record.StartTime = PathHelper.ToLocal(this.Record.StartTime);
            Record.EndTime = PathHelper.ToLocal(this.Record.EndTime);
            Record.OriginDate = PathHelper.ToLocal(this.Record.OriginDate);
            Record.RepeatUntilTime = PathHelper.ToLocal(this.Record.RepeatUntilTime);
        }

        public override CalendarEvent Record
        {
            get
            {
                // Every read rebuilds Duration, Reminders and Attendees on the base record from
                // this item's field and lists. Values written straight to those record members are
                // therefore overwritten on the next read, and each property accessor below
                // triggers this rebuild.
                CalendarEvent r = base.Record;

                r.Duration = duration.TotalSeconds;
                // 알람 설정
                r.Reminders = reminders.GetRecords<CalendarEvent.CalendarEventReminder>();
                // 참석자 정보
                r.Attendees = attendees.GetRecords<CalendarEvent.CalendarEventAttendee>();

                return r;
            }
        }

        #region ICalendarEvent Members

        public string Title
        {
            get { return this.Record.Title; }
            set { this.Record.Title = value; }
        }

        public string Description
        {
            get { return this.Record.Description; }
            set { this.Record.Description = value; }
        }

        public string Place
        {
            get { return this.Record.Place; }
            set { this.Record.Place = value; }
        }

        public DateTime StartTime
        {
            get { return this.Record.StartTime; }
            set { this.Record.StartTime = value; }
        }

        public DateTime EndTime
        {
            get { return this.Record.EndTime; }
            set { this.Record.EndTime = value; }
        }

        public ZALRELIN.Device.CalendarEventRepeatType Repeat
        {
            get { return this.Record.Repeat; }
            set { this.Record.Repeat = value; }
        }

        /// <summary>
        /// 일정 반복 주기
        /// </summary>
        public int Interval
        {
            get { return this.Record.Interval; }
            set { this.Record.Interval = value; }
        }

        public DateTime RepeatUntilTime
        {
            get { return this.Record.RepeatUntilTime; }
            set { this.Record.RepeatUntilTime = value; }
        }

        public string Notes
        {
            get { return this.Record.Notes; }
            set { this.Record.Notes = value; }
        }

        public int CalendarId
        {
            get { return this.Record.CalendarId; }
            set { this.Record.CalendarId = value; }
        }

        public string CalendarName
        {
            get { return this.Record.CalendarName; }
            set { this.Record.CalendarName = value; }
        }

        public string SyncId
        {
            get { return this.Record.SyncId; }
            set { this.Record.SyncId = value; }
        }

        public ZALRELIN.Device.CalendarEventStatus Status
        {
            get { return this.Record.Status; }
            set { this.Record.Status = value; }
        }

        public bool HasAlarm
        {
            get { return this.Record.HasAlarm; }
            set { this.Record.HasAlarm = value; }
        }

        public ZALRELIN.Device.CalendarEventVisibility Visibility
        {
            get { return this.Record.Visibility; }
            set { this.Record.Visibility = value; }
        }

        public TimeSpan Duration
        {
            get { return duration; }
            set
            {
                // Sets the field first because the Record getter used on the next line copies the
                // field into the record anyway.
                duration = value;

                this.Record.Duration = duration.TotalSeconds;
            }
        }
        public string TimeZone
        {
            get { return this.Record.TimeZone; }
            set { this.Record.TimeZone = value; }
        }

        public bool AllDay
        {
            get { return this.Record.AllDay; }
            set { this.Record.AllDay = value; }
        }

        public ZALRELIN.Device.CalendarEventTransparency IsTransparency
        {
            get { return this.Record.IsTransparency; }
            set { this.Record.IsTransparency = value; }
        }

        /// <summary>
        /// 알람 설정
        /// </summary>
        public ZALRELIN.Device.ICalendarReminderList Reminders
        {
            // Returns the live list, so callers' Add and RemoveAt calls change what the next
            // Record read reports.
            get { return this.reminders; }
        }

        /// <summary>
        /// 참석자 정보
        /// </summary>
        public ZALRELIN.Device.ICalendarAttendeeList Attendees
        {
            get { return this.attendees; }
        }

        public int OriginID
        {
            // OriginID and OriginDate are read-only here; Assign and the stored record are the
            // only ways they get values.
            get { return Record.OriginID; }
        }

        public DateTime OriginDate
        {
            get { return Record.OriginDate; }
        }

        #endregion

        #region IMobileCalendarEvent Members

        public int Id
        {
            get { return Record.Id; }
            set { Record.Id = value; }
        }

        public string AccountName
        {
            get { return Record.AccountName; }
            set { Record.AccountName = value; }
        }

        public string AccountType
        {
            get { return Record.AccountType; }
            set { Record.AccountType = value; }
        }

        public int RepeatCount
        {
            get { return Record.RepeatCount; }
            set { Record.RepeatCount = value; }
        }

        public void Assign(object src)
        {
            ZALRELIN.Device.ICalendarEvent item = src as ZALRELIN.Device.ICalendarEvent;

            if (item != null)
            {
                // Fields are copied through Record, except Duration, which goes through the
                // property so the field is updated; writing Record.Duration alone would be
                // overwritten by the getter.
                this.Record.Id = item.Id;
                this.Record.CalendarId = item.CalendarId;
                this.Record.CalendarName = item.CalendarName;
                this.Record.Title = item.Title;
                this.Record.Place = item.Place;
                this.Record.Description = item.Description;
                this.Record.AllDay = item.AllDay;
                this.Record.StartTime = item.StartTime;
                this.Record.EndTime = item.EndTime;
                this.Record.Repeat = item.Repeat;
                this.Record.RepeatUntilTime = item.RepeatUntilTime;
                this.Record.AccountName = item.AccountName;
                this.Record.AccountType = item.AccountType;
                this.Duration = item.Duration;
                this.Record.HasAlarm = item.HasAlarm;
                this.Record.IsTransparency = item.IsTransparency;
                this.Record.Notes = item.Notes;
                this.Record.Status = item.Status;
                this.Record.Visibility = item.Visibility;

                this.Record.OriginID = item.OriginID;
                this.Record.OriginDate = item.OriginDate;
                this.Record.RepeatCount = item.RepeatCount;

                this.Record.Interval = item.Interval;



                // Each source reminder and attendee is copied as a new item keeping its id and
                // added to this item's current lists, which are not cleared first.
                if (item.Reminders != null)
                {
                    foreach (ZALRELIN.Device.ICalendarReminderItem alarm in item.Reminders)
                    {
                        this.reminders.Add(new ReminderItem(alarm.Id, alarm.Minutes));
                    }
                }

                if (item.Attendees != null)
                {
                    foreach (ZALRELIN.Device.ICalendarAttendeeItem attendee in item.Attendees)
                    {
                        this.attendees.Add(new AttendeeItem(attendee.Id, attendee.Name, attendee.Email));
                    }
                }

            }
        }

        #endregion

        #region IMobileSync Members

        ZALRELIN.Device.IAsyncTask ZALRELIN.Device.IMobileItemSync.Save(ZALRELIN.Device.SyncItemCompletedHandler completed, object state)
        {
            // Same delegation to BeginSync as CalendarItem's explicit Save.
            return this.BeginSync(completed, state);
        }

        #endregion
    }

    class ReminderItem : DataItem<CalendarEvent.CalendarEventReminder>, ZALRELIN.Device.ICalendarReminderItem
    {
        public ReminderItem(int id, long minutes)
        {
            // The id is set only here, because the Id property has no setter; Minutes can change
            // later.
            this.Record.Id = id;
            this.Record.Minutes = minutes;
        }

        #region ICalendarReminderItem Members

        public int Id
        {
            get { return this.Record.Id; }
        }

        public long Minutes
        {
            get { return this.Record.Minutes; }
            set { this.Record.Minutes = value; }
        }

        #endregion
    }

    class ReminderList : DataItemList<ReminderItem, ZALRELIN.Device.ICalendarReminderItem>, ZALRELIN.Device.ICalendarReminderList
    {
        public ReminderList() : base()
        {

        }
        #region ICalendarReminderList Members

        public ZALRELIN.Device.ICalendarReminderItem Add(long minutes)
        {
            // A new Random seeded from a fresh Guid's hash yields an id from 0 to int.MaxValue -
            // 1; it is not compared with ids already in the list.
            ReminderItem reminder = new ReminderItem(new Random(Guid.NewGuid().GetHashCode()).Next(), minutes);

            Add(reminder);

            return reminder;
        }

        ZALRELIN.Device.ICalendarReminderItem ZALRELIN.Device.ICalendarReminderList.Find(int id)
        {
            // The interface Find forwards to FindById, which returns the concrete ReminderItem for
            // callers inside this code.
            return FindById(id);
        }

        public ReminderItem FindById(int id)
        {
            foreach (ZALRELIN.Device.ICalendarReminderItem entry in (IEnumerable<ZALRELIN.Device.ICalendarReminderItem>)this)
            {
                // The cast relies on the list's item type being ReminderItem. The scan returns the
                // first match, or null when nothing matches.
                ReminderItem item = (ReminderItem)entry;
                if (item.Id == id) return item;
            }

            return null;
        }

        #endregion

        #region ICalendarReminderList Members


        void ZALRELIN.Device.ICalendarReminderList.RemoveAt(int index)
        {
            // Forwards to the base list, as the indexer below does.
            RemoveAt(index);
        }

        ZALRELIN.Device.ICalendarReminderItem ZALRELIN.Device.ICalendarReminderList.this[int index]
        {
            get { return this[index]; }
        }

        #endregion
    }

    class AttendeeItem : DataItem<CalendarEvent.CalendarEventAttendee>, ZALRELIN.Device.ICalendarAttendeeItem
    {
        public AttendeeItem(int id, string name, string email)
        {
            // As with ReminderItem, the id is fixed at construction and only Name and Email can
            // change.
            this.Record.Id = id;
            this.Record.Name = name;
            this.Record.Email = email;
        }

        #region ICalendarAttendeeItem Members

        public int Id
        {
            get { return this.Record.Id; }
        }

        public string Name
        {
            get { return this.Record.Name; }
            set { this.Record.Name = value; }
        }

        public string Email
        {
            get { return this.Record.Email; }
            set { this.Record.Email = value; }
        }

        #endregion
    }

    class AttendeeList : DataItemList<AttendeeItem, ZALRELIN.Device.ICalendarAttendeeItem>, ZALRELIN.Device.ICalendarAttendeeList
    {
        public AttendeeList() : base()
        {

        }

        #region ICalendarAttendeeList Members

        public ZALRELIN.Device.ICalendarAttendeeItem Add(string name, string email)
        {
            // Same random id scheme as ReminderList.Add, giving a value from 0 to int.MaxValue -
            // 1.
            AttendeeItem attendee = new AttendeeItem(new Random(Guid.NewGuid().GetHashCode()).Next(), name, email);

            Add(attendee);

            return attendee;
        }

        ZALRELIN.Device.ICalendarAttendeeItem ZALRELIN.Device.ICalendarAttendeeList.Find(int id)
        {
            // Forwards to FindById so internal callers can get the concrete AttendeeItem.
            return FindById(id);
        }

        public AttendeeItem FindById(int id)
        {
            foreach (ZALRELIN.Device.ICalendarAttendeeItem entry in (IEnumerable<ZALRELIN.Device.ICalendarAttendeeItem>)this)
            {
                // The cast relies on the list's item type being AttendeeItem; the first match
                // wins, and null means none.
                AttendeeItem item = (AttendeeItem)entry;
                if (item.Id == id) return item;
            }

            return null;
        }

        #endregion

        #region ICalendarAttendeeList Members


        void ZALRELIN.Device.ICalendarAttendeeList.RemoveAt(int index)
        {
            // Forwards to the base list's RemoveAt, with its index rules.
            RemoveAt(index);
        }

        ZALRELIN.Device.ICalendarAttendeeItem ZALRELIN.Device.ICalendarAttendeeList.this[int index]
        {
            get { return this[index]; }
        }

        #endregion
    }

    /// <summary>
    /// 캘린더 이벤트자료 목록
    /// </summary>
    class CalendarEventList : DataItemListSyncBase<CalendarEventItem, ZALRELIN.Device.ICalendarEvent>, ZALRELIN.Device.ICalendarEventList
    {
        private const string FILENAME = "CalendarEvent.list";

        private CalendarSyncManager device = null;
        private int newId = 0;      // 신규로 추가되는 스케쥴ID (일시적인 값으로, 마치 외래키와 같은 용도로만 이용됨)

        /// <summary>
        /// 캘린더 이벤트자료 목록
        /// </summary>
        public CalendarEventList(CalendarSyncManager device)
        {
            this.device = device;
        }

        protected override bool ExecuteSync(ZALRELIN.Device.AsyncTask asyncTask, object state)
        {
            // Works like CalendarList.ExecuteSync, but with the EventList wrapper.
            EventList eventList = new EventList();

            eventList.Events = this.GetRecords<CalendarEvent>();

            bool ok = device.device.FileManagerInternal.SaveObject(StringTable.GetString(634), eventList);

            // Changes are accepted only when the save reports success.
            if (ok) AcceptChanges();

            return ok;
        }

        protected override bool ExecuteLoad(ZALRELIN.Device.AsyncTask asyncTask, object state)
        {
            // 일단 비운다.
            ListClear();

            // The clear above runs first so a reload replaces the list; newId keeps its highest
            // value across reloads.
            EventList eventList = device.device.FileManagerInternal.LoadObject<EventList>(StringTable.GetString(634));

            if (eventList != null)
            {
                foreach (CalendarEvent r in eventList.Events)
                {
                    // Built through the record constructor, so each stored event's times pass
                    // through PathHelper.ToLocal and its reminders and attendees become list
                    // items.
                    CalendarEventItem item = new CalendarEventItem(device, r);

                    ListAdd(item);

                    // Accepted right away so loaded events start with no pending changes.
                    item.AcceptChanges();
                    // Example: stored event ids 2 and 9 raise newId to 9, so the next Add gives
                    // 10.
                    if (item.Id > newId) newId = item.Id;
                }
            }

            // A null wrapper still counts as a successful load and leaves the list empty.
            return true;
        }

        #region ICalendarEventList Members

        /// <summary>
        /// 캘린더 이벤트자료 추가 (로컬 라인으로 추가)
        /// </summary>
        /// <returns></returns>
        public ZALRELIN.Device.ICalendarEvent Add()
        {
            // The device-only constructor gives a zero duration and empty reminder and attendee
            // lists.
            CalendarEventItem calendarEvent = new CalendarEventItem(device);

            // Same id rule as CalendarList.Add: the counter starts at 0 per list and is raised
            // past the loaded ids.
            calendarEvent.Id = ++newId;

            // Resolves to the inherited Add overload that takes a CalendarEventItem.
            Add(calendarEvent);

            return calendarEvent;
        }

        /// <summary>
        /// 캘린더 이벤트자료 검색
        /// </summary>
        public ZALRELIN.Device.ICalendarEvent Find(int id)
        {
            // Linear scan returning the first event with the id, or null when none matches.
            foreach (ZALRELIN.Device.ICalendarEvent item in (IEnumerable<ZALRELIN.Device.ICalendarEvent>)this)
            {
                if (item.Id == id) return item;
            }

            return null;
        }

        #endregion

        #region ICalendarEventList Members


        void ZALRELIN.Device.ICalendarEventList.RemoveAt(int index)
        {
            // The explicit interface members forward to the base list's RemoveAt and indexer.
            RemoveAt(index);
        }

        ZALRELIN.Device.ICalendarEvent ZALRELIN.Device.ICalendarEventList.this[int index]
        {
            get { return this[index]; }
        }

        #endregion
    }
}
