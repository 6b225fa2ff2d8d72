/*
 * Represents one calendar, filled from a device calendar's account name, account type, id and
 * title. It also carries local and reminder flags that are only set from outside. Assign copies
 * the id and title from any ICalendar, and Save returns null.
 */
using System.Diagnostics;
using ZALRELIN.Device;
using ZALRELIN.Device.BlackBerry;

namespace DeviceSync
{
    /// <summary>
    /// 表示一个日历
    /// </summary>
    internal class CalendarItem : BaseCalendar<BaseCalendarRecord>, ICalendar, IMobileAssignable
    {
        private CalendarSyncManager manager;

        #region 构造函数

        public CalendarItem(CalendarSyncManager manager)
        {
            this.manager = manager;
        }

        /// <summary>
        /// Chains to the manager constructor so the manager is stored before the device fields are
        /// copied.
        /// </summary>
        internal CalendarItem(CalendarSyncManager manager, BB10CalendarItem item)
            : this(manager)
        {
            LoadFrom(item);
        }

        private void LoadFrom(BB10CalendarItem item)
        {
            Record.accountName = item.AccountName;
            Record.accountType = item.AccountType;
            Record.id = item.Id;
            Record.title = item.Title;
        }

#endregion

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isLocal;
        public bool IsLocal
        {
            get { return isLocal; }
            set { isLocal = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isReminder;
        public bool IsReminder
        {
            get { return isReminder; }
            set { isReminder = value; }
        }

        /// <summary>
        /// A backup is read only: nothing is saved.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            return null;
        }

        public void Assign(object src)
        {
            // A source that is not an ICalendar, including null, leaves this calendar unchanged.
            // Only the id and title are copied, not the account fields or the flags.
            if (src is ICalendar)
            {
                ICalendar iCalendar = src as ICalendar;
                Id = iCalendar.Id;
                Title = iCalendar.Title;
            }
        }
    }
}
