/*
 * Account name and type pair, implemented by BaseCalendarEvent through its record.
 */
namespace ZALRELIN.Device
{
    public interface IAccount
    {
        string AccountName { get; set; }

        string AccountType { get; set; }
    }
}
