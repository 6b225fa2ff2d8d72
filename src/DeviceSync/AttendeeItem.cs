/*
 * Holds one calendar attendee's id, name and email in an AttendeeRecord and exposes them through
 * ICalendarAttendeeItem. The record is filled either from a plain name and email or from an
 * attendee read off the device, and the Id property has no setter.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.BlackBerry;

namespace DeviceSync
{
    /// <summary>
    /// Provides access to blackberry 10 calendar attendee.
    /// </summary>
    internal class AttendeeItem : DataItem<AttendeeItem.AttendeeRecord>, ICalendarAttendeeItem
    {
        public AttendeeItem(string name, string email)
        {
            // A new attendee has no device id, so it gets a random non-negative one from a Random
            // seeded by a fresh Guid's hash; nothing here checks it against other ids.
            Record.Id = new Random(Guid.NewGuid().GetHashCode()).Next();
            Record.Name = name;
            Record.Email = email;
        }

        public AttendeeItem(BB10EventAttendeeItem item)
        {
            Record.Id = item.Id;
            Record.Name = item.Name;
            Record.Email = item.Email;
        }

        #region ICalendarAttendee Members

        public int Id
        {
            get { return Record.Id; }
        }

        public string Name
        {
            set { Record.Name = value; }
            get { return Record.Name; }
        }

        public string Email
        {
            set { Record.Email = value; }
            get { return Record.Email; }
        }
        #endregion

        public class AttendeeRecord : DataRecord
        {
            public int Id;
            public string Name;
            public string Email;
        }
    }
}
