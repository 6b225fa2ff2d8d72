/*
 * Keeps a device's calendar events as a change-tracked list and syncs it with an Android device
 * through the session's IQ request and response messages. Load sends a get query with a page size,
 * and OnLoadResponse turns each response into items that are marked unchanged. Save queues one
 * sync task for each changed item into a single PagedSyncTask and starts it. Loading, saving and
 * Reset all write the shared syncState, so it shows the last operation that was started or
 * finished.
 */
namespace App.Sms
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using ZALRELIN;
    using ZALRELIN.Common;
    using ZALRELIN.Device;
    using ZALRELIN.Device.Android.Protocols.Packets;

    internal class CalendarEventList : DataItemList<CalendarEventItem, ICalendarEvent>, ICalendarEventList, IMobilePageReadSync, ICollection<ICalendarEvent>, IEnumerable<ICalendarEvent>, IEnumerable, IMobileListSync, IMobileSync, IMobileReadSync, IMobileWriteSync
    {
        /// <summary>
        /// Goes to Loading or Saving when an operation starts, then to Synchronized or Failed;
        /// Reset sets it back to None.
        /// </summary>
        private SyncState syncState;
        private AndroidCalendarSync calendarSync;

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
        /// The sync object supplies the session for every request and is passed to each item the
        /// list creates.
        /// </summary>
        internal CalendarEventList(AndroidCalendarSync calendarSync)
        {
            this.calendarSync = calendarSync;
        }

        /// <summary>
        /// Clears only the local items and state; nothing is sent to the device.
        /// </summary>
        internal void Reset()
        {
            this.syncState = SyncState.None;
            base.ListClear();
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            // Loads in pages of 100 with no per-page callback.
            return this.Load(100, null, completed, userState);
        }

        public IAsyncTask Load(int pageSize, SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState)
        {
            // Set before sending, so callers see Loading while the request is outstanding.
            this.syncState = SyncState.Loading;
            // The session gets OnLoadResponse as the response handler, along with the caller's
            // pageCompleted, completed and userState.
            return this.calendarSync.Session.SendAsync(new IQPacket(IQPacketType.get, new IQQuery(EmbeddedStrings.DecodeString(818), pageSize)), new IQResponseEventHandler(this.OnLoadResponse), pageCompleted, completed, userState);
        }

        internal void OnLoadResponse(object sender, IQResponseEventArgs e)
        {
            // Any state other than a response marks the list Failed and leaves the items it
            // already holds in place.
            if (e.State == IQResponseType.response)
            {
                // The first page of a load clears the list; later pages add their items to it.
                if (e.IsFirstPage)
                {
                    base.ListClear();
                }
                CalendarEventResponse response = e.GetResponse<CalendarEventResponse>();
                if (response.items != null)
                {
                    foreach (CalendarEventNode node in response.items)
                    {
                        // A node that fails to convert is logged and skipped, so one bad event
                        // does not stop the rest of the response.
                        try
                        {
                            CalendarEventItem item = new CalendarEventItem(this.calendarSync, node);
                            // AcceptChanges on the next line marks a freshly loaded event as
                            // unchanged, so it is not in the GetChanges result for the next Save.
                            base.ListAdd(item);
                            ((DataItem<CalendarEventItem.CalendarEventRecord>)item).AcceptChanges();
                        }
                        catch (Exception exception)
                        {
                            Loger.Write(EmbeddedStrings.DecodeString(863), exception);
                        }
                    }
                }
                this.syncState = SyncState.Synchronized;
            }
            else
            {
                this.syncState = SyncState.Failed;
            }
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            return this.Save(completed, null, userState);
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            this.syncState = SyncState.Saving;
            // OnSaveCompleted is registered next to the caller's allCompleted handler so that the
            // list can update its own state.
            PagedSyncTask task = new PagedSyncTask(this.calendarSync.Session, new SyncCompletedHandler(this.OnSaveCompleted), allCompleted, userState);
            // Only changed items are sent; if there are none, the task starts with no page tasks.
            foreach (CalendarEventItem changed in base.GetChanges())
            {
                task.AddPageTask(changed.Sync(itemCompleted, userState));
            }
            // Started only after every item's task has been queued.
            task.Start();
            return task;
        }

        private void OnSaveCompleted(object sender, SyncCompletedEventArgs e)
        {
            // For any other result the state stays at Saving.
            if (e.Result == SyncResult.Success)
            {
                this.syncState = SyncState.Synchronized;
            }
        }

        public ICalendarEvent Add()
        {
            // Unlike loaded items, the new item gets no AcceptChanges call.
            CalendarEventItem item = new CalendarEventItem(this.calendarSync);
            this.Add(item);
            return item;
        }

        ICalendarEvent ICalendarEventList.Find(int id)
        {
            return this.FindById(id);
        }

        /// <summary>
        /// Walks the list in order and returns the first item whose Id matches, or null if none
        /// matches; the cast expects every element to be a CalendarEventItem.
        /// </summary>
        public CalendarEventItem FindById(int id)
        {
            using (IEnumerator<ICalendarEvent> enumerator = ((IEnumerable<ICalendarEvent>)this).GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    CalendarEventItem changed = (CalendarEventItem)enumerator.Current;
                    if (changed.Id == id)
                    {
                        return changed;
                    }
                }
            }
            return null;
        }

        void ICalendarEventList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        ICalendarEvent ICalendarEventList.this[int index]
        {
            get
            {
                return base[index];
            }
        }

        /// <summary>
        /// Forwards the base list's version number for the read-sync interface.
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
