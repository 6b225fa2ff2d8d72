/*
 * Wraps one calendar reminder as a change-tracked DataItem backed by a nested ReminderRecord: an
 * id plus a lead time in minutes, held as a long. It is built either for an add, with a random id,
 * or from a CalendarReminderNode from the device. ToNode converts it back, with content chosen by
 * ItemState.
 */
namespace App.Sms {
    using System;
    using ZALRELIN.Device;
    using ZALRELIN.Device.Android.Protocols.Packets;
	
	
	internal class CalendarReminderItem : DataItem<CalendarReminderItem.ReminderRecord>, ICalendarReminderItem
	{
        /// <summary>
        /// For add.
        /// </summary>
        public CalendarReminderItem(long minutes)
        {
            // Uses the same id scheme as attendees: a per-item Random seeded from a new Guid's
            // hash, giving a value from 0 to int.MaxValue - 1.
            Record.ReminderId = new System.Random(Guid.NewGuid().GetHashCode()).Next();
            Record.ReminderMinutes = minutes;
        }

        public CalendarReminderItem(CalendarReminderNode node)
		{
			Record.CopyFrom(node);
		}

        public CalendarReminderNode ToNode()
        {
            CalendarReminderNode node = new CalendarReminderNode();
            node.id = Id;
            // Added sends Add with minutes, and Deleted sends Remove with only the id. Modified
            // sends minutes without setting state, and other states give an id-only node.
            switch (ItemState)
            {
                case DataItemState.Added:
                    node.state = DataUpdateState.Add;
                    node.minutes = Minutes;
                    break;
                case DataItemState.Modified:
                    node.minutes = Minutes;
                    break;
                case DataItemState.Deleted:
                    node.state = DataUpdateState.Remove;
                    break;
            }
            return node;
        }

		public int Id
		{
			get
			{
				return Record.ReminderId;
			}
		}

        public long Minutes
        {
            get
            {
                return Record.ReminderMinutes;
            }
            set
            {
                Record.ReminderMinutes = value;
            }
        }

        public class ReminderRecord : DataRecord
        {
            public int ReminderId;

            public long ReminderMinutes;

            public ReminderRecord()
            {
            }

            public void CopyFrom(CalendarReminderNode node)
            {
                ReminderId = node.id;
                // Copies the device's id as well as the minutes.
                ReminderMinutes = node.minutes;
            }
        }
	}
}
