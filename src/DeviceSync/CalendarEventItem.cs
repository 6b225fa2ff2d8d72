/*
 * Builds one calendar event from a device event record by copying its fields into the base record
 * and turning its attendee and reminder arrays into AttendeeList and ReminderList entries. The
 * event keeps the CalendarSyncManager that created it, and Save returns null, so changes are not
 * written back to the device.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.BlackBerry;

namespace DeviceSync
{
    /// <summary>
    /// Provides access to blackberry 10 calendar event.
    /// </summary>
    internal class CalendarEventItem : BaseCalendarEvent<BaseCalendarEventRecord>, ICalendarEvent, IAccount
    {
        public CalendarEventItem(CalendarSyncManager manager)
        {
            this.manager = manager;
            this.reminders = new ReminderList();
            attendees = new AttendeeList();
            // An event made here has no device id, so it gets a random non-negative id from a
            // Random seeded by a fresh Guid's hash.
            Record.Id = new Random(Guid.NewGuid().GetHashCode()).Next();
        }

        public CalendarEventItem(CalendarSyncManager manager, BB10CalendarEventItem item)
        {
            this.manager = manager;
            this.reminders = new ReminderList();
            attendees = new AttendeeList();

            // Both lists are created before LoadFrom runs because LoadFrom fills them.
            LoadFrom(item);
        }

        private void LoadFrom(BB10CalendarEventItem item)
        {
            Record.AccountName = item.AccountName;
            Record.AccountType = item.AccountType;
            Record.AllDay = item.AllDay;

            foreach (BB10EventAttendeeItem attendeeItem in item.AttendeeArray)
            {
                // Each device attendee becomes its own AttendeeItem and keeps the device's
                // attendee id.
                AttendeeItem calendarAttendee = new AttendeeItem(attendeeItem);
                attendees.Add(calendarAttendee);
            }

            Record.CalendarId = item.CalendarId;
            Record.CalendarName = item.CalendarName;
            Record.Description = item.Description;
            Record.Duration = item.Duration;
            Record.EndTime = item.EndTime;
            Record.HasAlarm = item.HasAlarm;
            // Record.Id is set before the reminder loop because each ReminderItem is given it as
            // its owning event id; moving this line below the loop would link the reminders to the
            // old id.
            Record.Id = item.Id;
            Record.Interval = item.Interval;
            Record.Notes = item.Notes;
            Record.Place = item.Place; //address

            // When ReminderArray is null, the reminder list stays empty.
            if (item.ReminderArray != null)
            {
                foreach (BB10ReminderItem reminderItem in item.ReminderArray)
                {
                    ReminderItem reminder = new ReminderItem(Record.Id, reminderItem);
                    reminders.Add(reminder);
                }
            }
            Record.Repeat = item.Repeat;
            Record.RepeatCount = item.RepeatCount;
            // The device's repeat end time is stored in RepeatUtilTime.
            Record.RepeatUtilTime = item.RepeatEndTime;
            Record.StartTime = item.StartTime;
            Record.Status = item.Status;
            Record.SyncId = item.SyncId;
            Record.Title = item.Title;
            Record.Visibility = item.Visibility;

            // When parentId is -1, the origin fields are left untouched. Any other value, such as
            // 42, is copied to OriginID, and parentDateTime is copied to OriginDate.
            if (item.parentId != -1)
            {
                Record.OriginID = item.parentId;
                Record.OriginDate = item.parentDateTime;
            }
        }

        #region ICalendarEvent Members

        public ICalendarReminderList Reminders
        {
            get { return reminders; }
        }

        public ICalendarAttendeeList Attendees
        {
            get { return attendees; }
        }

        /// <summary>
        /// A backup is read only: nothing is saved.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            return null;
        }

        #endregion

        private CalendarSyncManager manager;
        private ReminderList reminders;
        private AttendeeList attendees;
    }
}
