/*
 * Keeps the device's calendars as a change-tracked list and syncs it with an Android device
 * through the session's IQ messages. Load sends one query and rebuilds the whole list from the
 * response. Save queues the sync request of each changed calendar into a PagedSyncTask. syncState
 * moves to Loading or Saving, then to Synchronized on success or to Failed on a failed load
 * response.
 */
namespace App.Sms
{
    using System.Collections;
    using System.Collections.Generic;
    using ZALRELIN.Common;
    using ZALRELIN.Device;
    using ZALRELIN.Device.Android.Protocols.Packets;

    internal class CalendarList : DataItemList<CalendarItem, ICalendar>, ICalendarList, ICollection<ICalendar>, IEnumerable<ICalendar>, IEnumerable, IMobileListSync, IMobileSync, IMobileReadSync, IMobileWriteSync
    {
        private AndroidCalendarSync calendarSync;
        private SyncState syncState;

        public MobileSyncMethods SupportSyncMethods
        {
            get
            {
                return MobileSyncMethods.Read | MobileSyncMethods.Write;
            }
        }

        public SyncState SyncState
        {
            get
            {
                return this.syncState;
            }
            internal set
            {
                this.syncState = value;
            }
        }

        public MobileSyncSupports SyncSupports
        {
            get
            {
                return MobileSyncSupports.Read | MobileSyncSupports.Write;
            }
        }

        /// <summary>
        /// Each CalendarItem the list creates shares this sync object and its session.
        /// </summary>
        internal CalendarList(AndroidCalendarSync calendarSync)
        {
            this.calendarSync = calendarSync;
        }

        /// <summary>
        /// Local reset only: the items and the state are cleared, and nothing is sent to the
        /// device.
        /// </summary>
        internal void Reset()
        {
            this.syncState = SyncState.None;
            base.ListClear();
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            this.syncState = SyncState.Loading;
            // Unlike event loading, no page size and no per-page handler are passed, so one
            // response is handled as the complete set.
            return this.calendarSync.Session.SendAsync(new IQPacket(IQPacketType.get, new IQQuery(EmbeddedStrings.DecodeString(801))), new IQResponseEventHandler(this.OnLoadResponse), completed, userState);
        }

        internal void OnLoadResponse(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                // Each successful response replaces all current items.
                base.ListClear();
                CalendarResponse response = e.GetResponse<CalendarResponse>();
                if (response.items != null)
                {
                    foreach (CalendarNode node in response.items)
                    {
                        CalendarItem item = new CalendarItem(this.calendarSync, node);
                        // AcceptChanges after adding marks each loaded calendar unchanged, so the
                        // next Save does not send it back.
                        base.ListAdd(item);
                        ((DataItem<CalendarItem.CalendarRecord>)item).AcceptChanges();
                    }
                }
                this.syncState = SyncState.Synchronized;
            }
            else
            {
                // Items already in the list are kept when the response fails.
                this.syncState = SyncState.Failed;
            }
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            this.syncState = SyncState.Saving;
            // PagedSyncTask calls OnSaveCompleted as well as the caller's allCompleted handler.
            PagedSyncTask task = new PagedSyncTask(this.calendarSync.Session, new SyncCompletedHandler(this.OnSaveCompleted), allCompleted, userState);
            foreach (CalendarItem item in base.GetChanges())
            {
                // Each changed calendar adds the task that BeginSync returns; the whole batch runs
                // only when Start is called below.
                task.AddPageTask(item.BeginSync(itemCompleted, userState));
            }
            task.Start();
            return task;
        }

        private void OnSaveCompleted(object sender, SyncCompletedEventArgs e)
        {
            // Any result other than Success leaves the state at Saving.
            if (e.Result == SyncResult.Success)
            {
                this.syncState = SyncState.Synchronized;
            }
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, object userState)
        {
            // Overload that passes no per-item callback.
            return this.Save(allCompleted, null, userState);
        }

        public ICalendar Add()
        {
            // The new calendar is not accepted here, unlike loaded ones.
            CalendarItem item = new CalendarItem(this.calendarSync);
            this.Add(item);
            return item;
        }

        /// <summary>
        /// Linear search that returns the first calendar with a matching Id, or null; it casts
        /// every element to CalendarItem.
        /// </summary>
        public ICalendar Find(int id)
        {
            using (IEnumerator<ICalendar> enumerator = ((IEnumerable<ICalendar>)this).GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    CalendarItem item = (CalendarItem)enumerator.Current;
                    if (item.Id == id)
                    {
                        return item;
                    }
                }
            }
            return null;
        }

        void ICalendarList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        ICalendar ICalendarList.this[int index]
        {
            get
            {
                return base[index];
            }
        }

        /// <summary>
        /// Forwards the base list's version to the read-sync interface.
        /// </summary>
        int IMobileReadSync.SyncVersion
        {
            get
            {
                return base.SyncVersion;
            }
        }
    }
}
