/*
 * Declares an event reminder keyed by int id, holding an editable minute count stored as a long.
 */
namespace ZALRELIN.Device
{
    public interface ICalendarReminderItem : IDataItem, IIntIdKeyDataItem
    {
        long Minutes { get; set; }
    }
}
