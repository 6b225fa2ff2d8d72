/*
 * Declares the generic reminder collection: Add takes a minute count and Find looks up a reminder
 * by its int id.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    public interface ICalendarReminderList : ICollection<ICalendarReminderItem>
    {
        ICalendarReminderItem Add(long minutes);

        void RemoveAt(int index);

        ICalendarReminderItem Find(int id);

        ICalendarReminderItem this[int index] { get; }
    }
}
