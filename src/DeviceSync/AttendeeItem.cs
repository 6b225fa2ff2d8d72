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
        /// <summary>
        /// A locally created attendee gets a random id from a GUID-seeded generator.
        /// </summary>
        public AttendeeItem(string name, string email)
        {
            Record.Id2 = new Random(Guid.NewGuid().GetHashCode()).Next();
            Record.Name2 = name;
            Record.Email2 = email;
        }

        public AttendeeItem(BB10EventAttendeeItem item)
        {
            Record.Id2 = item.Id;
            Record.Name2 = item.Name;
            Record.Email2 = item.Email;
        }

        #region ICalendarAttendee Members

        /// <summary>
        /// Id is read-only; it can only be set through a constructor.
        /// </summary>
        public int Id
        {
            get { return Record.Id2; }
        }

        public string Name
        {
            set { Record.Name2 = value; }
            get { return Record.Name2; }
        }

        public string Email
        {
            set { Record.Email2 = value; }
            get { return Record.Email2; }
        }
        #endregion

        /// <summary>
        /// Plain field record that holds the attendee data behind the Id, Name and Email
        /// properties.
        /// </summary>
        public class AttendeeRecord : DataRecord
        {
            public int Id2;
            public string Name2;
            public string Email2;
        }
    }
}
