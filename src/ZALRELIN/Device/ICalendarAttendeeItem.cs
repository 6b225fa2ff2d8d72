/*
 * Declares a calendar event attendee keyed by int id, with an editable name and email.
 */
namespace ZALRELIN.Device
{
    public interface ICalendarAttendeeItem : IDataItem, IIntIdKeyDataItem
    {
        string Name { get; set; }
        string Email { get; set; }
    }
}
