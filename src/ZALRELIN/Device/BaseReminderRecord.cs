/*
 * Fields for one reminder: owning event id, own id, minutes, sync id.
 */
namespace ZALRELIN.Device
{
    public class BaseReminderRecord : DataRecord
    {
        public int calendarEventId;
        // Fields
        public int id;
        public long minutes;
        public string SyncId;
    }
}
