/*
 * Declares a calendar keyed by int id, with an account name, account type and title.
 */
namespace ZALRELIN.Device
{
    public interface ICalendarData : IDataItem, IIntIdKeyDataItem
    {
        string AccountName { get; set; }
        string AccountType { get; set; }
        string Title { get; set; }
    }
}
