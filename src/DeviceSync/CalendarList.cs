using ZALRELIN.Device;

namespace DeviceSync
{
    /// <summary>
    /// Provides mobile calendar list access.
    /// </summary>
    internal class CalendarList : DataItemList<CalendarItem, ICalendar>, ZALRELIN.Device.ICalendarList
    {
        private CalendarSyncManager manager;

        internal CalendarList(CalendarSyncManager manager)
        {
            this.manager = manager;
        }

        /// <summary>
        /// Marks the list as holding temporary data and empties it without a device round trip.
        /// </summary>
        internal void ResetSync()
        {
            syncState = SyncState.TemporaryData;
            ListClear();
        }

        #region IListMobileSync

        public ZALRELIN.Device.MobileSyncMethods SupportSyncMethods
        {
            get { return (ZALRELIN.Device.MobileSyncMethods)(ZALRELIN.Device.MobileSyncMethods.File); }
        }

        private ZALRELIN.Device.SyncState syncState;

        public ZALRELIN.Device.SyncState SyncState
        {
            get { return syncState; }
        }

        public ZALRELIN.Device.MobileSyncSupports SyncSupports
        {
            get { return ZALRELIN.Device.MobileSyncSupports.Add | ZALRELIN.Device.MobileSyncSupports.Remove; }
        }

        /// <summary>
        /// Loading the list loads the manager's calendars and events together.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            return manager.Load(completed, userState);
        }

        /// <summary>
        /// A backup is read only: nothing is saved.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public IAsyncTask Save(SyncCompletedHandler completed, SyncItemCompletedHandler itemCompleted, object userState)
        {
            return null;
        }

        /// <summary>
        /// Add an item into the mobile calendar list.
        /// </summary>
        /// <returns>The new calendar.</returns>
        public ICalendar Add()
        {
            var calendar = new CalendarItem(manager);
            Add(calendar);
            return calendar;
        }

        /// <summary>
        /// 根据指定的 Mobile 日历 ID 查找移动日历中对应的日历。
        /// </summary>
        /// <param name="id">日历 ID。</param>
        /// <returns>返回 null，表示未找到日历 ID 对应的日历。</returns>
        public ICalendar Find(int id)
        {
            foreach (CalendarItem from in this)
            {
                if (from.Id == id)
                {
                    return from;
                }
            }
            return null;
        }

        #endregion

        #region ICalendarList Members

        void ZALRELIN.Device.ICalendarList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        /// <summary>
        /// Read-only through the interface; the indexer gives no setter.
        /// </summary>
        ZALRELIN.Device.ICalendar ZALRELIN.Device.ICalendarList.this[int index]
        {
            get { return base[index]; }
        }

        #endregion

        int ZALRELIN.Device.IMobileReadSync.SyncVersion
        {
            get { return base.SyncVersion; }
        }
    }
}
