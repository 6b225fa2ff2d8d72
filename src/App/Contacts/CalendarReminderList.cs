/*
 * Keeps calendar reminders, building each from a minute count and mapping the reminder-list
 * interface onto the base list's add, index and remove operations.
 */
using ZALRELIN.Device;

namespace App.Contacts
{
    class CalendarReminderList : DataItemList<CalendarReminder, ICalendarReminderItem>, ICalendarReminderList
    {

        public ICalendarReminderItem Add(long minutes)
        {
            CalendarReminder info = new CalendarReminder(minutes);
            Add(info);
            return info;
        }

        ICalendarReminderItem ICalendarReminderList.Find(int id)
        {
            return this.FindById(id);
        }

        /// <summary>
        /// Linear scan returning the first reminder with the given Id, or null if no reminder
        /// matches or the list is empty.
        /// </summary>
        public CalendarReminder FindById(int id)
        {
            foreach (CalendarReminder item in this)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }
            return null;
        }

        void ICalendarReminderList.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        ICalendarReminderItem ICalendarReminderList.this[int index]
        {
            get { return this[index]; }
        }
    }
}
