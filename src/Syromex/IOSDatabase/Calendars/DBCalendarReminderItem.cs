/*
 * Adds an ID, trigger date and interval, owner id and disabled flag to BaseReminderRecord as
 * public fields.
 */
using ZALRELIN.Device;

namespace Syromex.IOSDatabase.Calendars
{
    class DBCalendarReminderItem : BaseReminderRecord 
    {
        public int ID;
        public double Trigger_Date;
        public int Trigger_interval;
        public int Owner_Id;
        public int Disabled;
    }
}
