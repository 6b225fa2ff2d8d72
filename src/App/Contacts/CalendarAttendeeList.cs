/*
 * Keeps calendar attendees, creating new items from a name and email and mapping the attendee-list
 * interface onto the base list's add, index and remove operations.
 */
using ZALRELIN.Device;

namespace App.Contacts
{
    class CalendarAttendeeList : DataItemList<CalendarAttendeeItem, ICalendarAttendeeItem>, ICalendarAttendeeList
    {
        public ICalendarAttendeeItem Add(string name, string email)
        {
            CalendarAttendeeItem item = new CalendarAttendeeItem(name, email);
            Add(item);
            return item;
        }

        ICalendarAttendeeItem ICalendarAttendeeList.Find(int id)
        {
            return FindById(id);
        }

        /// <summary>
        /// Linear scan in list order; returns the first item whose Id matches, or null when none
        /// does.
        /// </summary>
        public CalendarAttendeeItem FindById(int id)
        {
            foreach (CalendarAttendeeItem item in this)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }
            return null;
        }

        void ICalendarAttendeeList.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        ICalendarAttendeeItem ICalendarAttendeeList.this[int index]
        {
            get { return this[index]; }
        }
    }
}
