/*
 * Holds one reminder as an id, a minute count and, when it is read from the device, the owning
 * event's id. Assign copies only the minutes from another reminder.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.BlackBerry;

namespace DeviceSync
{
    /// <summary>
    /// Provides access to blackberry 10 calendar reminder.
    /// </summary>
    internal class ReminderItem : BaseReminder<BaseReminderRecord>, IMobileAssignable
    {
        public ReminderItem(int calendarEventId, BB10ReminderItem item)
        {
            Record.id = item.Id;
            Record.minutes = item.Minutes;
            Record.calendarEventId = calendarEventId;
        }

        public ReminderItem(long minutes)
        {
            // A reminder built from minutes alone gets a random id from a Random seeded by a Guid,
            // and no event id is set.
            Record.id = new Random(Guid.NewGuid().GetHashCode()).Next();
            Record.minutes = minutes;
        }

        #region IMobileAssignable Members

        public void Assign(object src)
        {
            if (src is ICalendarReminderItem)
            {
                var iReminder = src as ICalendarReminderItem;
                Minutes = iReminder.Minutes;
            }
        }
        #endregion

    }
}
