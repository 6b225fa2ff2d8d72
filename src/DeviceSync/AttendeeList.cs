/*
 * Keeps a calendar event's attendees as a list of AttendeeItem objects. It also serves the
 * ICalendarAttendeeList interface, whose explicit members forward to the list's base methods or to
 * the id lookup.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.BlackBerry;
namespace DeviceSync
{
    internal class AttendeeList:DataItemList<AttendeeItem,ICalendarAttendeeItem>,ICalendarAttendeeList
    {
        public AttendeeList()
        {
        }
        /// <summary>
        /// Builds the attendee, appends it to the end of the list and returns that same instance,
        /// so the caller can edit the stored item.
        /// </summary>
        public ICalendarAttendeeItem Add(string name, string email)
        {
            AttendeeItem attendee = new AttendeeItem(name, email);
            base.Add(attendee);
            return attendee;
        }
        ICalendarAttendeeItem ICalendarAttendeeList.Find(int id)
        {
            return this.FindById(id);
        }
        /// <summary>
        /// Scans the list in order and returns the first attendee with a matching Id, or null if
        /// none matches.
        /// </summary>
        public AttendeeItem FindById(int id)
        {
            foreach (AttendeeItem attendee in this)
            {
                if (attendee.Id == id)
                {
                    return attendee;
                }
            }
            return null;
        }
        void ICalendarAttendeeList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }
        ICalendarAttendeeItem ICalendarAttendeeList.this[int index]
        {
            get
            {
                return base[index];
            }
        }
    }
}
