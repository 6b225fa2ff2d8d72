/*
 * Generic calendar wrapper that keeps no fields of its own. Each property reads or writes the
 * matching field of the typed Record held by the DataItem base.
 */
namespace ZALRELIN.Device
{
    using System.Runtime.CompilerServices;

    /// <summary>
    /// T must be a BaseCalendarRecord with a parameterless constructor. Id maps onto the record's
    /// id field, which IIntIdKeyDataItem needs.
    /// </summary>
    public abstract class BaseCalendar<T> : DataItem<T>, ICalendarData, IIntIdKeyDataItem, IDataItem where T: BaseCalendarRecord, new()
    {
        protected BaseCalendar()
        {
        }

        public string AccountName
        {
            get
            {
                return this.Record.accountName;
            }
            set
            {
                this.Record.accountName = value;
            }
        }

        public string AccountType
        {
            get
            {
                return this.Record.accountType;
            }
            set
            {
                this.Record.accountType = value;
            }
        }

        public string Title
        {
            get
            {
                return this.Record.title;
            }
            set
            {
                this.Record.title = value;
            }
        }

        /// <summary>
        /// Reads and writes record.id directly; no check is made for zero or duplicate ids.
        /// </summary>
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
