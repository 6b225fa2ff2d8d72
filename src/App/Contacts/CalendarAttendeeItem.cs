/*
 * Holds one calendar attendee as a name and email kept in a data record and exposed through the
 * attendee interface.
 */
using System;
using ZALRELIN.Device;

namespace App.Contacts
{
    class CalendarAttendeeItem : DataItem<CalendarAttendeeItem.AttendeeRecord>, ICalendarAttendeeItem
    {
        public class AttendeeRecord : DataRecord
        {
            public int Id;
            public string Name;
            public string Email;
        }
        public CalendarAttendeeItem(string name, string email)
        {
            // The id is a random non-negative int from a generator seeded by a fresh Guid's hash;
            // it is not checked against other attendees.
            this.Record.Id = (new Random(Guid.NewGuid().GetHashCode())).Next();

            Record.Name = name;
            Record.Email = email;
        }

        #region ICalendarAttendeeItem Members

        public int Id
        {
            get { return Record.Id; }
        }

        public string Name
        {
            get { return Record.Name; }
            set { Record.Name = value; }
        }

        public string Email
        {
            get { return Record.Email; }
            set { Record.Email = value; }
        }

        #endregion
    }

}
