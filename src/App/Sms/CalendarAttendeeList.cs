/*
 * Holds the attendees of one calendar entry as a change-tracked list. The constructor fills it
 * from device nodes and accepts each item's changes as it goes, while Add creates new attendees.
 * GetNodes turns the items that GetSubChanges returns for a given state into nodes for sending.
 * The explicit interface members expose the same operations through ICalendarAttendeeList.
 */
namespace App.Sms {
    using System.Collections.Generic;
    using System.Linq;
    using ZALRELIN.Device;
    using ZALRELIN.Device.Android.Protocols.Packets;
	
	
	internal class CalendarAttendeeList : DataItemList<CalendarAttendeeItem, ICalendarAttendeeItem>, ICalendarAttendeeList
	{
		public CalendarAttendeeList(CalendarAttendeeNode[] nodes)
		{
			// A null array gives an empty list.
			if ((nodes != null))
			{
				foreach (CalendarAttendeeNode node in nodes)
				{
					CalendarAttendeeItem item = new CalendarAttendeeItem(node);
					// Loaded items go in through ListAdd and get AcceptChanges at once. Add below
					// uses Add and does not accept, so only attendees added after loading keep
					// their changes unaccepted.
					ListAdd(item);
                    item.AcceptChanges();
				}
			}
		}

        public CalendarAttendeeNode[] GetNodes(DataItemState state)
        {
            List<CalendarAttendeeNode> result = new List<CalendarAttendeeNode>();
            foreach (CalendarAttendeeItem item in GetSubChanges(state))
            {
                result.Add(item.ToNode());
            }
            return result.ToArray();
        }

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
        /// A linear scan that returns the first item with a matching id, or null when none matches.
        /// </summary>
        public CalendarAttendeeItem FindById(int id)
        {
            foreach (CalendarAttendeeItem item in this)
            {
                if ((item.Id == id))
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
            get
            {
                return this[index];
            }
        }
	}
}
