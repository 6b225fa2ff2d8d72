/*
 * Represents one Android calendar event on the desktop side and keeps it in step with the device
 * over IQ packets. An item is either loaded from a device node or created empty with a random id,
 * and can be filled from any ICalendarEvent through Assign. Sync or Save turns the item's pending
 * state (added, modified, deleted) into a set packet built by ToNode and ToNodeForState.
 * OnSaveResponse then copies the ids the device returns back into the item, its exception events
 * and its attendees, and accepts all pending changes. The nested record maps fields to and from
 * the wire node, including the repeat rule string.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace App.Sms
{
    /// <summary>
    /// Item state (Added, Modified, Deleted) comes from the base class and decides whether a sync
    /// happens and which packet action is sent. The reminder and attendee lists are synced inside
    /// the same event packet, not as separate items.
    /// </summary>
    internal class CalendarEventItem : BaseCalendarEvent<CalendarEventItem.CalendarEventRecord>, ICalendarEvent, IMobileAssignable, ICalendarEventData, IDataItem, IIntIdKeyDataItem, IAccount, IMobileItemSync
    {
        /// <summary>
        /// Owning calendar sync object: supplies the session that save tasks start on, the event
        /// list searched by origin id, and the device time zone used as a fallback.
        /// </summary>
        private AndroidCalendarSync calendar;
        private CalendarReminderList reminders;
        private CalendarAttendeeList attendees;
        /// <summary>
        /// Starts true. Assign sets it to false on every copied event.
        /// </summary>
        private bool shouldSync = true;

        internal CalendarEventItem(AndroidCalendarSync calendar, CalendarEventNode calnode)
        {
            this.calendar = calendar;
            // Reads every record field from the device node, and parses its repeat rule, before
            // the child lists are built from the same node.
            Record.LoadFromNode(calnode);
            reminders = new CalendarReminderList(calnode.reminders);
            attendees = new CalendarAttendeeList(calnode.attendees);
        }

        internal CalendarEventItem(AndroidCalendarSync calendar)
        {
            this.calendar = calendar;
            reminders = new CalendarReminderList(null);
            attendees = new CalendarAttendeeList(null);
            // A new event has no device id yet, so a random positive int seeded from a fresh Guid
            // hash serves as its temporary id. OnSaveResponse replaces it with the id the device
            // returns.
            Record.Id = new Random(Guid.NewGuid().GetHashCode()).Next();
            Record.Duration = TimeSpan.Zero;
        }

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            // Sync returns null when nothing needs sending, such as an unchanged item or a delete
            // that was finished locally. In that case no task is started and null is returned to
            // the caller.
            PageReadTask task = Sync(completed, userState);
            if (task != null)
            {
                task.Start(calendar.Session);
            }
            return task;
        }

        /// <summary>
        /// Builds, but does not start, the task for this item's pending change. Save starts it on
        /// the calendar session, or the caller may start it as part of a larger batch.
        /// </summary>
        public PageReadTask Sync(SyncItemCompletedHandler completed, object userState)
        {
            switch (ItemState)
            {
                case DataItemState.Added:
                case DataItemState.Modified:
                    // Added and modified items are sent with OnSaveResponse attached, so that ids
                    // assigned by the device are copied back and changes are accepted.
                    return CreateSyncTask(new IQResponseEventHandler(OnSaveResponse), completed, userState);
                case DataItemState.Deleted:
                    if (Id != 0)
                    {
                        // A delete of an item with a nonzero id is sent with no response handler,
                        // so OnSaveResponse does not run for deletes.
                        return CreateSyncTask(null, completed, userState);
                    }
                    // An item with Id 0 has nothing to remove on the device. Its changes are
                    // accepted locally and completion is reported at once as a successful delete,
                    // with no task returned.
                    AcceptChanges();
                    if (completed != null)
                    {
                        completed(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.Success, 0, string.Empty, SyncItemAction.Delete));
                    }
                    return null;
                default:
                    return null;
            }
        }

        private PageReadTask CreateSyncTask(IQResponseEventHandler responseHandler, SyncItemCompletedHandler completed, object userState)
        {
            // The packet is built lazily through the BuildPacket delegate, so it reflects the
            // item's state when the task asks for it rather than when the task is created.
            return new QueryPacketSyncTask(this, new GetIQQueryHandler(BuildPacket), responseHandler, completed, userState);
        }

        /// <summary>
        /// The item argument is not used; the packet always describes this item. States other than
        /// Added, Deleted and Modified map to none, and then no packet is returned.
        /// </summary>
        private IQPacket BuildPacket(IDataItem item)
        {
            MediaAction action = MediaAction.none;
            switch (ItemState)
            {
                case DataItemState.Added:
                    action = MediaAction.add;
                    break;
                case DataItemState.Deleted:
                    action = MediaAction.remove;
                    break;
                case DataItemState.Modified:
                    action = MediaAction.update;
                    break;
            }

            if (action != MediaAction.none)
            {
                return new IQPacket(IQPacketType.set, new CalendarEventQuery(action, ToNode()));
            }
            return null;
        }

        /// <summary>
        /// Returns the first event in the calendar whose OriginID matches, or null when none
        /// matches, when the event list is null, or when the match is not a CalendarEventItem.
        /// </summary>
        private CalendarEventItem FindByOriginId(int id)
        {
            if (calendar.Events != null)
            {
                foreach (ICalendarEvent item in calendar.Events)
                {
                    if (item.OriginID == id)
                    {
                        return item as CalendarEventItem;
                    }
                }
            }
            return null;
        }

        private void OnSaveResponse(object sender, IQResponseEventArgs e)
        {
            // Any state other than a normal response returns early without accepting changes, so
            // the item stays pending and can be synced again.
            if (e.State != IQResponseType.response)
            {
                return;
            }

            CalendarEventResponse response = e.GetResponse<CalendarEventResponse>();
            if (response.items != null)
            {
                foreach (CalendarEventNode node in response.items)
                {
                    // Nodes without a device id carry nothing to apply and are skipped.
                    if (node.id == 0)
                    {
                        continue;
                    }

                    // oldid is the id the item had before the save, and id is the one the device
                    // assigned. Events pointing at the old id through OriginID (their parent) are
                    // moved over to the new id.
                    if (node.oldid != 0 && node.id != 0)
                    {
                        CalendarEventItem exceptionItem = FindByOriginId(node.oldid);
                        // FindByOriginId returns only the first match, so the search is repeated
                        // after each reassignment until no event still points at the old id. For
                        // example, two exceptions with OriginID 7 and a response of oldid 7, id 42
                        // both end with OriginID 42. The loop does not run when the two ids are
                        // equal.
                        while (exceptionItem != null && node.id != node.oldid)
                        {
                            exceptionItem.OriginID = node.id;
                            exceptionItem = FindByOriginId(node.oldid);
                        }
                        Record.Id = node.id;
                    }

                    if (node.attendees != null)
                    {
                        foreach (CalendarAttendeeNode attendeeNode in node.attendees)
                        {
                            // Attendees are matched by their old id and given the device-assigned
                            // id, just as the event itself is.
                            if (attendeeNode.oldid != 0)
                            {
                                CalendarAttendeeItem attendee = attendees.FindById(attendeeNode.oldid);
                                if (attendee != null)
                                {
                                    attendee.Record.AttendeeId = attendeeNode.id;
                                }
                            }
                        }
                    }
                }
            }

            // Children are accepted first, then the event itself, so the next ToNode call sends no
            // leftover reminder or attendee changes.
            reminders.AcceptChanges();
            attendees.AcceptChanges();
            AcceptChanges();
        }

        public CalendarEventNode ToNode()
        {
            // For a delete the node carries only the id. Reminders, attendees and alerts are
            // attached only for adds and modifies.
            CalendarEventNode node = Record.ToNodeForState(this, ItemState);

            if (ItemState == DataItemState.Added || ItemState == DataItemState.Modified)
            {
                node.reminders = reminders.GetNodes(ItemState);
                node.attendees = attendees.GetNodes(ItemState);
                if (node.reminders != null && node.reminders.Length > 0)
                {
                    List<CalendarAlertTimeNode> alerts = new List<CalendarAlertTimeNode>();
                    foreach (CalendarReminderNode reminder in node.reminders)
                    {
                        // Each reminder yields one absolute alarm time, its minutes before the
                        // start. For example, a 10:00 start with a 15-minute reminder gives 09:45.
                        DateTime alarm = StartTime.AddMinutes(-(int)reminder.minutes);
                        CalendarAlertTimeNode alert = new CalendarAlertTimeNode();
                        // The ticks are re-wrapped as Local kind before conversion, so the alarm
                        // is treated as local wall-clock time whatever kind StartTime had.
                        alert.alarmtime = DataConverter.ToUnixMilliseconds(new DateTime(alarm.Ticks, DateTimeKind.Local));
                        alerts.Add(alert);
                    }
                    node.alerts = alerts.ToArray();
                }
            }

            return node;
        }

        /// <summary>
        /// Copies an event from another source into this item. A source that is not an
        /// ICalendarEvent is ignored and nothing changes.
        /// </summary>
        public virtual void Assign(object src)
        {
            ICalendarEvent source = src as ICalendarEvent;
            if (source == null)
            {
                return;
            }

            CalendarName = source.CalendarName;
            // A zero source duration is derived from the end and start times, but only when both
            // are set. For example, 09:00 to 10:30 gives 1h30m. If either time is unset, Duration
            // keeps its current value.
            if (source.Duration == TimeSpan.Zero)
            {
                if (source.StartTime != default(DateTime) && source.EndTime != default(DateTime))
                {
                    Duration = source.EndTime - source.StartTime;
                }
            }
            else
            {
                Duration = source.Duration;
            }
            CalendarId = source.CalendarId;
            Id = source.Id;
            CalendarName = source.CalendarName;
            AccountName = source.AccountName;
            AccountType = source.AccountType;
            RepeatUntilTime = source.RepeatUntilTime;
            IsTransparency = source.IsTransparency;
            Place = source.Place;
            Description = source.Description;
            EndTime = source.EndTime;
            AllDay = source.AllDay;
            HasAlarm = source.HasAlarm;
            Notes = source.Notes;
            Repeat = source.Repeat;
            StartTime = source.StartTime;
            Status = source.Status;
            Title = source.Title;
            Visibility = source.Visibility;
            Interval = source.Interval;
            RepeatCount = source.RepeatCount;
            // Marks the copied item as one not to be synced.
            ShouldSync = false;
            OriginID = source.OriginID;

            if (source.Reminders != null)
            {
                foreach (ICalendarReminderItem reminder in source.Reminders)
                {
                    // Negative reminder offsets are clamped to 0, so the alarm never falls after
                    // the start time. Copied reminders and attendees are added to the existing
                    // lists, not put in place of them.
                    long minutes = reminder.Minutes > 0L ? reminder.Minutes : 0L;
                    reminders.Add(new CalendarReminderItem(minutes));
                }
            }

            if (source.Attendees != null)
            {
                foreach (ICalendarAttendeeItem attendee in source.Attendees)
                {
                    attendees.Add(new CalendarAttendeeItem(attendee.Name, attendee.Email));
                }
            }
        }

        public bool ShouldSync
        {
            get { return shouldSync; }
            set { shouldSync = value; }
        }

        public ICalendarReminderList Reminders
        {
            get { return reminders; }
        }

        public ICalendarAttendeeList Attendees
        {
            get { return attendees; }
        }

        /// <summary>
        /// Holds the event's field values and converts them to and from the device's
        /// CalendarEventNode wire shape.
        /// </summary>
        public class CalendarEventRecord : BaseCalendarEventRecord
        {

            public CalendarEventRecord()
            {

            }

            public void LoadFromNode(CalendarEventNode calnode)
            {
                // SetRRule runs before the fields are copied because it writes repeat, interval,
                // repeat count and until time back into calnode. The assignments below then read
                // those parsed values.
                if (!string.IsNullOrEmpty(calnode.rrule))
                {
                    SetRRule(calnode.rrule, calnode);
                }

                Id = calnode.id;
                Title = calnode.name;
                Place = calnode.place;
                Description = calnode.desc;
                CalendarId = calnode.calendarid;
                CalendarName = calnode.calendarname;
                Repeat = (CalendarEventRepeatType)calnode.repeat;
                Transparency = (CalendarEventTransparency)calnode.transparency;
                Interval = calnode.interval;
                // The node's original id is text. Empty means no parent (0). Otherwise it is
                // parsed as an int, and int.Parse throws on non-numeric text.
                OriginID = !string.IsNullOrEmpty(calnode.originalid) ? int.Parse(calnode.originalid) : 0;
                RepeatCount = calnode.repeatcount;
                AccountName = calnode.accountname;
                AccountType = calnode.accounttype;
                SyncId = calnode.syncid;
                AllDay = calnode.allday != 0;
                HasAlarm = calnode.hasalarm != 0;
                Visibility = (CalendarEventVisibility)calnode.visibility;
                Status = (CalendarEventStatus)calnode.status;
                TimeZone = calnode.timezone;
                Duration = DataConverter.ParseTimeSpan(calnode.duration);
                StartTime = DateTimeUtils.DateTimeFrom1970M(calnode.starttime);
                RepeatUtilTime = calnode.repeatuntiltime;

                // An end time of 0 means the node sent none, so the end is derived as start plus
                // duration. All-day events end one second earlier. For example, a midnight start
                // with a one-day duration ends at 23:59:59 that day.
                if (calnode.endtime == 0)
                {
                    if (this.AllDay)
                    {
                        DateTime end = StartTime + Duration;
                        // The one-second step back is skipped when the sum is DateTime.MinValue,
                        // so AddSeconds cannot go below the earliest DateTime.
                        if (end != DateTime.MinValue)
                        {
                            EndTime = end.AddSeconds(-1d);
                        }
                    }
                    else
                    {
                        EndTime = StartTime + Duration;
                    }
                }
                else
                {
                    EndTime = DateTimeUtils.DateTimeFrom1970M(calnode.endtime);
                }
            }

            /// <summary>
            /// Builds the wire node for the given state. Only Added and Modified fill in the
            /// fields; any other state yields a node holding only the id. Any exception while
            /// filling returns the node as filled so far.
            /// </summary>
            public CalendarEventNode ToNodeForState(CalendarEventItem calendaritem, DataItemState state)
            {
                CalendarEventNode @eventnode = new CalendarEventNode();

                @eventnode.id = Id;

                try
                {
                    switch (state)
                    {
                        case DataItemState.Added:
                        case DataItemState.Modified:
                            {
                                @eventnode.name = this.Title;
                                @eventnode.place = this.Place;
                                // Notes and description share one desc field on the device. When
                                // notes are present they come first, followed by a newline.
                                @eventnode.desc = string.IsNullOrEmpty(this.Notes)
                                    ? this.Description
                                    : this.Notes + Environment.NewLine + this.Description;
                                @eventnode.calendarid = this.CalendarId;
                                @eventnode.calendarname = this.CalendarName;
                                @eventnode.repeat = (EventRepeatType)this.Repeat;
                                @eventnode.repeatuntiltime = this.RepeatUtilTime;
                                @eventnode.accountname = this.AccountName;
                                @eventnode.accounttype = this.AccountType;
                                @eventnode.allday = AllDay ? 1 : 0;
                                // The alarm flag follows the actual reminder list, not the
                                // HasAlarm property, so an event with no reminders is sent with
                                // hasalarm 0.
                                if (calendaritem.Reminders != null && calendaritem.Reminders.Count > 0)
                                {
                                    @eventnode.hasalarm = 1;
                                }
                                else
                                {
                                    @eventnode.hasalarm = 0;
                                }
                                @eventnode.visibility = (int)this.Visibility;
                                @eventnode.status = (EventStatus)this.Status;
                                @eventnode.duration = DataConverter.FormatTimeSpan(this.Duration);
                                @eventnode.transparency = (int)this.Transparency;
                                @eventnode.interval = this.Interval;
                                // The rule is built from UTC values of the until time and start.
                                // Its weekday and day-of-month parts come from the UTC start,
                                // which may differ from the local date.
                                @eventnode.rrule = BuildRRuleString(@eventnode.repeatuntiltime.ToUniversalTime(), @eventnode.interval, StartTime.ToUniversalTime(), @eventnode.repeat);
                                @eventnode.originalid = OriginID > 0 ? OriginID.ToString() : null;
                                if (this.AllDay)
                                {
                                    @eventnode.starttime = DataConverter.ToUnixMilliseconds(this.StartTime);
                                    @eventnode.endtime = DataConverter.ToUnixMilliseconds(this.EndTime);
                                    // All-day end times that are a whole number of days after the
                                    // start are moved back one second, matching the end
                                    // LoadFromNode derives. For example, start 0 and end 86400000
                                    // become end 86399000.
                                    if (@eventnode.endtime > @eventnode.starttime &&
                                        (@eventnode.endtime - @eventnode.starttime) % 86400000L == 0)
                                    {
                                        @eventnode.endtime -= 1000;
                                    }


                                    // All-day events always get this fixed embedded time zone,
                                    // whatever time zone the record holds.
                                    @eventnode.timezone = EmbeddedStrings.DecodeString(918);
                                }
                                else
                                {
                                    @eventnode.starttime = DataConverter.ToUnixMilliseconds(this.StartTime);
                                    @eventnode.endtime = DataConverter.ToUnixMilliseconds(this.EndTime);
                                    @eventnode.timezone = this.TimeZone;

                                    // The time zone falls back from the record's own value to the
                                    // device's time zone and then to the embedded default, so a
                                    // timed event is never sent with a blank zone.
                                    if (StringUtils.IsNullOrWhiteSpace(@eventnode.timezone))
                                    {
                                        @eventnode.timezone = calendaritem.calendar.Device.DeviceInfo.TimeZone;
                                    }
                                    if (StringUtils.IsNullOrWhiteSpace(@eventnode.timezone))
                                    {
                                        @eventnode.timezone = EmbeddedStrings.DecodeString(918);
                                    }
                                }
                                // The chosen zone is written back to the record, so later saves
                                // reuse it.
                                this.TimeZone = @eventnode.timezone;
                            }
                            break;
                    }

                    return @eventnode;
                }
                catch
                {
                    return @eventnode;
                }
            }

            /// <summary>
            /// Puts together the repeat rule text from embedded format pieces. The count and
            /// interval parts are empty unless the value is above 1, and the until part is empty
            /// when the until date is DateTime.MinValue.
            /// </summary>
            private string BuildRRuleString(DateTime untilTime, int interval, DateTime starttime, EventRepeatType repeattype)
            {
                string untilPart = untilTime.Date != DateTime.MinValue ? string.Format(EmbeddedStrings.DecodeString(925), untilTime.ToString(EmbeddedStrings.DecodeString(946))) : string.Empty;
                string dayPart = string.Empty;
                // Chooses the weekday string from the start day. The weekly and monthly-by-week
                // rules use it.
                switch (starttime.DayOfWeek)
                {
                    case DayOfWeek.Monday:
                        dayPart = EmbeddedStrings.DecodeString(979);
                        break;
                    case DayOfWeek.Tuesday:
                        dayPart = EmbeddedStrings.DecodeString(984);
                        break;
                    case DayOfWeek.Wednesday:
                        dayPart = EmbeddedStrings.DecodeString(989);
                        break;
                    case DayOfWeek.Thursday:
                        dayPart = EmbeddedStrings.DecodeString(994);
                        break;
                    case DayOfWeek.Friday:
                        dayPart = EmbeddedStrings.DecodeString(999);
                        break;
                    case DayOfWeek.Saturday:
                        dayPart = EmbeddedStrings.DecodeString(1004);
                        break;
                    case DayOfWeek.Sunday:
                        dayPart = EmbeddedStrings.DecodeString(1009);
                        break;
                }
                string sep = EmbeddedStrings.DecodeString(1014);

                string sInterval = interval <= 1 ? string.Empty : string.Format(EmbeddedStrings.DecodeString(1029), interval);
                string sCount = RepeatCount <= 1 ? string.Empty : string.Format(EmbeddedStrings.DecodeString(1056), RepeatCount);
                switch (repeattype)
                {
                    case EventRepeatType.once:
                        return null;
                    case EventRepeatType.everyDay:
                        return EmbeddedStrings.DecodeString(1077) + sCount + sInterval + untilPart + sep;
                    case EventRepeatType.everyWorkingDay:
                        return EmbeddedStrings.DecodeString(1100) + sCount + untilPart + sInterval + sep + EmbeddedStrings.DecodeString(1125);
                    case EventRepeatType.everyWeek:
                        return EmbeddedStrings.DecodeString(1100) + sCount + untilPart + sInterval + sep + EmbeddedStrings.DecodeString(1168) + dayPart;
                    case EventRepeatType.every2Week:
                        // The two-weekly rule always writes a fixed embedded interval piece
                        // instead of sInterval.
                        return EmbeddedStrings.DecodeString(1100) + sCount + untilPart + EmbeddedStrings.DecodeString(1183) + sep + EmbeddedStrings.DecodeString(1168) + dayPart;
                    case EventRepeatType.everyMonthWeek:
                        // Week of the month counted from 1 by rounding Day/7 up. Day 15 gives 2 +
                        // 1 = 3, day 14 gives 2, and day 7 gives 1.
                        int week = (starttime.Day / 7) + ((starttime.Day % 7) > 0 ? 1 : 0);
                        return EmbeddedStrings.DecodeString(1206) + sCount + untilPart + sInterval + sep + EmbeddedStrings.DecodeString(1168) + week.ToString() + dayPart;
                    case EventRepeatType.everyMonth:
                        return EmbeddedStrings.DecodeString(1206) + sCount + untilPart + sInterval + sep + EmbeddedStrings.DecodeString(1233) + starttime.Day;
                    case EventRepeatType.everyYear:
                        // Yearly rules embed the start day and month through a format string.
                        return EmbeddedStrings.DecodeString(1258) + sCount + untilPart + sInterval + sep + string.Format(EmbeddedStrings.DecodeString(1283), starttime.Day, starttime.Month);
                    default:
                        return null;
                }
            }

            /// <summary>
            /// Parses the rule text into calnode's repeat, interval, repeatcount and
            /// repeatuntiltime. The repeat type is reset to once first, so an unrecognised
            /// frequency leaves the event non-repeating.
            /// </summary>
            private void SetRRule(string rrule, CalendarEventNode calnode)
            {
                try
                {
                    calnode.repeat = EventRepeatType.once;
                    if (string.IsNullOrEmpty(rrule))
                    {
                        return;
                    }
                    // Parts are separated by ';'. Each part is matched against the prefixes in
                    // turn, and the first prefix it starts with decides how it is read.
                    string[] rules = rrule.Split(';');
                    string freqprefix = EmbeddedStrings.DecodeString(1338);
                    string untilprefix = EmbeddedStrings.DecodeString(1349);
                    string intervalprefix = EmbeddedStrings.DecodeString(1362);
                    string byday = EmbeddedStrings.DecodeString(1381);
                    string countprefix = EmbeddedStrings.DecodeString(1394);

                    string freq = null;
                    string interval = null;
                    string sday = null;

                    foreach (string rule in rules)
                    {
                        try
                        {
                            // Each part is parsed in its own try block, so one bad part, such as
                            // an unparsable until date, is logged and the rest are still read.
                            if (rule.StartsWith(freqprefix))
                            {
                                freq = rule.Substring(freqprefix.Length);
                            }
                            else if (rule.StartsWith(untilprefix))
                            {
                                string untilText = rule.Substring(untilprefix.Length);
                                // Until text that contains either embedded marker has the markers
                                // removed and is parsed leniently with TryParseExact. On failure
                                // the until time becomes DateTime.MinValue. Any other text must
                                // match the second format exactly, or an exception is thrown and
                                // the part is logged.
                                if (untilText.Contains(EmbeddedStrings.DecodeString(1407)) || untilText.Contains(EmbeddedStrings.DecodeString(1410)))
                                {
                                    untilText = untilText.Replace(EmbeddedStrings.DecodeString(1407), string.Empty).Replace(EmbeddedStrings.DecodeString(1410), string.Empty);

                                    DateTime.TryParseExact(
                                        untilText,
                                        EmbeddedStrings.DecodeString(1413),
                                        CultureInfo.InvariantCulture,
                                        DateTimeStyles.AdjustToUniversal, out calnode.repeatuntiltime);
                                }
                                else
                                {
                                    calnode.repeatuntiltime = DateTime.ParseExact(untilText,
                                        EmbeddedStrings.DecodeString(1442),
                                        CultureInfo.InvariantCulture,
                                        DateTimeStyles.AdjustToUniversal);
                                }
                            }
                            else if (rule.StartsWith(intervalprefix))
                            {
                                interval = rule.Substring(intervalprefix.Length);
                            }
                            else if (rule.StartsWith(byday))
                            {
                                sday = rule.Substring(byday.Length);
                            }
                            else if (rule.StartsWith(countprefix))
                            {
                                int count = 0;
                                // The count is stored only when it parses as an int. Otherwise
                                // repeatcount keeps its current value.
                                if (int.TryParse(rule.Substring(countprefix.Length), out count))
                                {
                                    calnode.repeatcount = count;
                                }
                            }
                        }
                        catch (Exception ruleError)
                        {
                            Loger.WriteLine(EmbeddedStrings.DecodeString(1459) + ruleError.Message, LogLevel.Error);
                        }
                    }

                    if (EmbeddedStrings.DecodeString(1482).Equals(freq))
                    {
                        calnode.repeat = EventRepeatType.everyDay;
                    }
                    else if (EmbeddedStrings.DecodeString(1493).Equals(freq))
                    {
                        // A weekly rule whose by-day part equals one specific embedded value is
                        // read as every working day. For other weekly rules, any interval part at
                        // all selects two-weekly, and no interval selects weekly.
                        if (EmbeddedStrings.DecodeString(1534).Equals(sday))
                        {
                            calnode.repeat = EventRepeatType.everyWorkingDay;
                        }
                        else
                        {
                            calnode.repeat = interval == null ? EventRepeatType.everyWeek : EventRepeatType.every2Week;
                        }
                    }
                    else if (EmbeddedStrings.DecodeString(1506).Equals(freq))
                    {
                        // A monthly rule with any by-day part repeats on a weekday of a given
                        // week. Without one it repeats on a day of the month.
                        calnode.repeat = sday != null ? EventRepeatType.everyMonthWeek : EventRepeatType.everyMonth;
                    }
                    else if (EmbeddedStrings.DecodeString(1521).Equals(freq))
                    {
                        calnode.repeat = EventRepeatType.everyYear;
                    }

                    // A missing or non-numeric interval leaves calnode.interval at 0, since
                    // int.TryParse sets its output to 0 on failure.
                    int.TryParse(interval, out calnode.interval);
                }
                catch (Exception exp)
                {
                    Loger.WriteLine(EmbeddedStrings.DecodeString(1563), exp);
                }
            }

        }

    }
}
