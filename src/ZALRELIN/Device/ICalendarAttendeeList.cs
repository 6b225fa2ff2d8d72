/*
 * Declares the generic attendee collection, where Add builds an attendee from a name and email and
 * Find looks up by int id.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    public interface ICalendarAttendeeList : ICollection<ICalendarAttendeeItem>
    {
        ICalendarAttendeeItem Add(string name, string email);

        void RemoveAt(int index);

        ICalendarAttendeeItem Find(int id);

        ICalendarAttendeeItem this[int index] { get; }
    }
}
