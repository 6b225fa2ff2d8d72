using System;
using ZALRELIN.Device;

namespace App.Contacts
{
    /// <summary>
    /// Attendee created in memory; its Id is random, not read from a backup row.
    /// </summary>
    class CalendarAttendeeItem : DataItem<CalendarAttendeeItem.AttendeeRecord>, ICalendarAttendeeItem
    {
        public class AttendeeRecord : DataRecord
        {
            public int Id2;
            public string Name2;
            public string Email2;
        }
        public CalendarAttendeeItem(string name, string email)
        {
            // Seeding from a fresh Guid hash keeps two attendees made in the same tick from
            // sharing a seed, but Ids can still collide and are not stable across runs.
            this.Record.Id2 = (new Random(Guid.NewGuid().GetHashCode())).Next();

            Record.Name2 = name;
            Record.Email2 = email;
        }

        #region ICalendarAttendeeItem Members

        public int Id
        {
            get { return Record.Id2; }
        }

        public string Name
        {
            get { return Record.Name2; }
            set { Record.Name2 = value; }
        }

        public string Email
        {
            get { return Record.Email2; }
            set { Record.Email2 = value; }
        }

        #endregion
    }

}
