/*
 * Plain fields for one calendar: account name and type, id, sync id, title.
 */
namespace ZALRELIN.Device
{
    public class BaseCalendarRecord : DataRecord
    {
        // Fields
        public string accountName;
        public string accountType;
        public int id;
        public string syncId;
        public string title;
    }
}
