/*
 * Wraps one calendar attendee (an id, a name and an email) as a change-tracked DataItem whose
 * fields live in a nested AttendeeRecord. An attendee is built either fresh for an add, with a
 * random id, or from a CalendarAttendeeNode received from the device. ToNode turns it back into a
 * node whose content depends on ItemState.
 */
namespace App.Sms {
    using System;
    using ZALRELIN.Device;
    using ZALRELIN.Device.Android.Protocols.Packets;
	
	
	internal class CalendarAttendeeItem : DataItem<CalendarAttendeeItem.AttendeeRecord>, ICalendarAttendeeItem
	{
        /// <summary>
        /// For add.
        /// </summary>
        public CalendarAttendeeItem(string name, string email)
        {
            // A new Random seeded from a fresh Guid's hash is made for each item, and Next() gives
            // an id from 0 up to, but not including, int.MaxValue.
            Record.AttendeeId = new System.Random(Guid.NewGuid().GetHashCode()).Next();
            Record.RecordName = name;
            Record.RecordEmail = email;
        }

		public CalendarAttendeeItem(CalendarAttendeeNode node)
		{
			Record.CopyFrom(node);
		}

        public CalendarAttendeeNode ToNode()
        {
            CalendarAttendeeNode node = new CalendarAttendeeNode();
            node.id = Id;
            // Added sends state Add with name and email, and Deleted sends state Remove with only
            // the id. Modified sends name and email but leaves state as the new node has it. Any
            // other state yields a node carrying just the id.
            switch (ItemState)
            {
                case DataItemState.Added:
                    node.state = DataUpdateState.Add;
                    node.name = Name;
                    node.email = Email;
                    break;
                case DataItemState.Modified:
                    node.name = Name;
                    node.email = Email;
                    break;
                case DataItemState.Deleted:
                    node.state = DataUpdateState.Remove;
                    break;
            }
            return node;
        }

		/// <summary>
		/// Read-only, so the id comes only from the random draw or from CopyFrom.
		/// </summary>
		public int Id
		{
			get
			{
				return Record.AttendeeId;
			}
		}

        public string Name
        {
            get
            {
                return Record.RecordName;
            }
            set
            {
                Record.RecordName = value;
            }
        }

        public string Email
        {
            get
            {
                return Record.RecordEmail;
            }
            set
            {
                Record.RecordEmail = value;
            }
        }

        public class AttendeeRecord : DataRecord
        {
            public int AttendeeId;

            public string RecordName;

            public string RecordEmail;

            public AttendeeRecord()
            {
            }

            public void CopyFrom(CalendarAttendeeNode node)
            {
                // The id is overwritten too, so an item built from a node takes the device's id.
                AttendeeId = node.id;
                RecordName = node.name;
                RecordEmail = node.email;
            }
        }
	}
}
