/*
 * Holds the reminders of one calendar entry as a change-tracked list, in the same shape as the
 * attendee list. It loads device nodes and accepts their changes, adds new reminders by minutes,
 * converts items of a given change state into nodes with GetNodes, and searches by id.
 */
namespace App.Sms {
    using System.Collections.Generic;
    using System.Linq;
    using ZALRELIN.Device;
    using ZALRELIN.Device.Android.Protocols.Packets;
	
	
	internal class CalendarReminderList : DataItemList<CalendarReminderItem, ICalendarReminderItem>, ICalendarReminderList
	{
		public CalendarReminderList(CalendarReminderNode[] nodes)
		{
			if ((nodes != null))
			{
				foreach (CalendarReminderNode node in nodes)
				{
					CalendarReminderItem item = new CalendarReminderItem(node);
					// Each loaded item goes in through ListAdd and then gets AcceptChanges, so
					// reminders read from the device start with their changes accepted. A null
					// array leaves the list empty.
					ListAdd(item);
                    item.AcceptChanges();
				}
			}
		}

        public CalendarReminderNode[] GetNodes(DataItemState state)
        {
            List<CalendarReminderNode> result = new List<CalendarReminderNode>();
            foreach (CalendarReminderItem item in GetSubChanges(state))
            {
                result.Add(item.ToNode());
            }
            return result.ToArray();
        }

        public ICalendarReminderItem Add(long minutes)
        {
            // The new item is added through the ICalendarReminderList view of this list rather
            // than a direct Add call, and its changes are not accepted.
            CalendarReminderItem item = new CalendarReminderItem(minutes);
            ((ICalendarReminderList)this).Add(item);
            return item;
        }

        ICalendarReminderItem ICalendarReminderList.Find(int id)
        {
            return FindById(id);
        }

        /// <summary>
        /// Returns the first reminder whose id matches, or null.
        /// </summary>
        public CalendarReminderItem FindById(int id)
        {
            foreach (CalendarReminderItem item in this)
            {
                if ((item.Id == id))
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
            get
            {
                return this[index];
            }
        }
	}
}
