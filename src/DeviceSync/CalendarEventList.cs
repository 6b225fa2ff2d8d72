using ZALRELIN.Device;

namespace DeviceSync
{
    /// <summary>
    /// Provides blackberry 10 calendar event list access.
    /// </summary>
    internal class CalendarEventList : DataItemList<CalendarEventItem, ICalendarEvent>, ICalendarEventList
    {
        internal CalendarEventList(CalendarSyncManager manager)
        {
            this.manager = manager;
        }

        /// <summary>
        /// Same as the calendar list: marks the data temporary and empties the list.
        /// </summary>
        internal void ResetSync()
        {
            syncState = SyncState.TemporaryData; ListClear();
        }

        #region IListMobileSync Members

        public MobileSyncMethods SupportSyncMethods
        {
            get { return (MobileSyncMethods)(MobileSyncMethods.File); }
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
        /// Add an event into the mobile calendar event list.
        /// </summary>
        /// <returns>The event which was added.</returns>
        public ICalendarEvent Add()
        {
            var calendarEvent = new CalendarEventItem(manager);
            Add(calendarEvent);
            return calendarEvent;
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

        #endregion

        private CalendarSyncManager manager;

        /// <summary>
        /// 根据指定的 BlackBerry 日程 ID 查找移动日程中对应的日程。
        /// </summary>
        /// <param name="id">日程 ID。</param>
        /// <returns>返回 null，表示未找到日程 ID 对应的日程。</returns>
        ICalendarEvent ZALRELIN.Device.ICalendarEventList.Find(int id)
        {
            return FindById(id);
        }

        /// <summary>
        /// Linear search by id; returns the first match, or null when no event has that id.
        /// </summary>
        public CalendarEventItem FindById(int id)
        {
            foreach (var from in this)
            {
                if (from.Id == id)
                {
                    return from as CalendarEventItem;
                }
            }

            return null;
        }

        #region ICalendarEventList Members

        void ICalendarEventList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        ICalendarEvent ICalendarEventList.this[int index]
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
