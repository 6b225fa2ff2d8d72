/*
 * Calendar reminder wrapper whose Minutes and Id properties read and write the minutes and id
 * fields of its typed record.
 */
namespace ZALRELIN.Device
{
    using System.Runtime.CompilerServices;

    public abstract class BaseReminder<T> : DataItem<T>, ICalendarReminderItem, IIntIdKeyDataItem, IDataItem where T: BaseReminderRecord, new()
    {
        protected BaseReminder()
        {
        }

        /// <summary>
        /// The long value is passed through unchanged; no range or sign check is made.
        /// </summary>
        public long Minutes
        {
            get
            {
                return Record.minutes;
            }
            set
            {
                Record.minutes = value;
            }
        }

        public int Id
        {
            get
            {
                return Record.id;
            }
            set
            {
                Record.id = value;
            }
        }

    }
}
