/*
 * Manages the device's calendars and calendar events as two local lists that it loads from, clears
 * on and saves to the device through paged request tasks on the device session. Load and ClearAll
 * both queue calendar requests and event requests on one PagedSyncTask, and their completion
 * handlers record the result in a shared sync state that PrepareSave reads before a change. Save
 * collects the pending changes of both lists and sends them as page tasks. Reset returns both
 * lists and the state to their starting values.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device.Android;

namespace App.Sms
{
    internal class AndroidCalendarSync : ICalendarManager
    {
        /// <summary>
        /// The device whose session carries every request this class sends.
        /// </summary>
        private AndroidDevice _dev;
        private CalendarEventList _evt;
        private CalendarList _cal;
        /// <summary>
        /// Outcome of the last Load or ClearAll: Inprogress while a task runs, then completed or
        /// failed.
        /// </summary>
        private SyncState _state;

        public AndroidCalendarSync(AndroidDevice dev)
        {
            _dev = dev;
            // Both lists receive this manager, so their items can reach the session and the other
            // list.
            _cal = new CalendarList(this);
            _evt = new CalendarEventList(this);
        }

        internal void Reset()
        {
            _cal.Reset();
            _evt.Reset();
            // After a reset, PrepareSave for a change sees a state other than completed and loads
            // again.
            _state = SyncState.none;
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            // Uses a page size of 100 with no per-page handler.
            return this.Load(100, null, completed, userState);
        }

        public IAsyncTask Load(int pageSize, SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState)
        {
            // Set before the task starts, so a check made while it runs sees Inprogress and not an
            // earlier result.
            _state = SyncState.Inprogress;

            // OnLoadCalendarCompleted is passed next to the caller's handler, so the overall state
            // is updated when the task finishes.
            var task = new PagedSyncTask(_dev.Session, new SyncCompletedHandler(OnLoadCalendarCompleted), completed, userState);
            
            // Calendars are queued ahead of events; responses go to each list's own handler.
            task.AddPacketWithCount(new IQPacket(IQPacketType.get, new IQQuery(Strings.MEDIA_CALENDARS)), new IQResponseEventHandler(_cal.OnLoadResponse), userState, 3);
            task.AddPacketWithReadHandler(new IQPacket(IQPacketType.get, new IQQuery(Strings.MEDIA_EVENTS, pageSize)), new IQResponseEventHandler(_evt.OnLoadResponse), pageCompleted, userState, 9);

            task.Start();
            return task;
        }

        private void OnLoadCalendarCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success)
            {
                _state = SyncState.completed;
            }
            else
            {
                _state = SyncState.failed;
            }
        }

        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            // Adding to the caller's delegate makes both handlers run, the caller's first; if the
            // caller passed null, only OnClearAllCompleted runs.
            completed += new SyncCompletedHandler(OnClearAllCompleted);
            var task = new PagedSyncTask(_dev.Session, completed, userState);

            // Removes all events first and then all calendars, each as a set request with the
            // remove action.
            task.AddPacket(new IQPacket(IQPacketType.set, new MediaIQQuery(Strings.MEDIA_EVENTS, MediaAction.remove)), new IQResponseEventHandler(OnClearAllEventCompleted), userState);
            task.AddPacket(new IQPacket(IQPacketType.set, new MediaIQQuery(Strings.MEDIA_CALENDARS, MediaAction.remove)), new IQResponseEventHandler(OnClearAllCalendarCompleted), userState);

            task.Start();            
            return task;
        }

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose) 
	        {
                case PurposeOfPrepareSave.Add:
                    return new DummyAsyncTask(true, completed, userState);
                case PurposeOfPrepareSave.Change:
                    // A change needs current data: when the last load or clear completed, no
                    // request is sent, and otherwise a full load runs first.
                    return SyncState == SyncState.completed ? new DummyAsyncTask(true, completed, userState) : Load(completed, userState);
                case PurposeOfPrepareSave.Clear:
                    return ClearAll(completed, userState);
                default:
                    throw new ArgumentOutOfRangeException("purpose");
	        }
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        private void OnClearAllCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success)
            {
                _state = SyncState.completed;
            }
            else
            {
                _state = SyncState.failed;
            }
        }

        private void OnClearAllEventCompleted(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                // The local event list is emptied only when the device answers with a response;
                // otherwise it is kept and marked failed.
                _evt.ListClear();
                _evt.SyncState = SyncState.completed;
            }
            else
            {
                _evt.SyncState = SyncState.failed;
            }
        }

        private void OnClearAllCalendarCompleted(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                // Same rule as for events: the calendar list is emptied only on a response.
                _cal.ListClear();
                _cal.SyncState = SyncState.completed;
            }
            else
            {
                _cal.SyncState = SyncState.failed;
            }
        }

        public AndroidDevice Device
        {
            get { return _dev; }
        }

        public DeviceSession Session
        {
            get { return _dev.Session; }
        }

        public ICalendarEventList Events
        {
            get { return _evt; }
        }

        public ICalendarList Calendars
        {
            get { return _cal; }
        }

        public CalendarEventList EventStore
        {
            get { return _evt; }
        }

        public CalendarList CalendarStore
        {
            get { return _cal; }
        }

        public SyncState SyncState
        {
            get { return _state; }
        }

        public int SyncVersion
        {
            // Sum of both lists' versions, so a change in either list changes it; for example,
            // event version 4 and calendar version 2 give 6.
            get { return ((DataItemListInternal)_evt).SyncVersion + ((DataItemListInternal)_cal).SyncVersion; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Success | MobileSyncSupports.Failed; }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.FastAnchor | MobileSyncMethods.TwoWay; }
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {            
            // One task carries every pending change and reports to the caller's handler.
            var prepareSaveTask = new PagedSyncTask(_dev.Session, completed, userState);

            // Changed calendars are queued before changed events.
            foreach (CalendarItem itmC in CalendarStore.GetChanges())
            {
                var packet = itmC.BeginSync(null, null);

                prepareSaveTask.AddPageTask(packet);
            }

            foreach (CalendarEventItem itmE in EventStore.GetChanges())
            {
                // Events use Sync, while calendars use BeginSync.
                var packet = itmE.Sync(null, null);

                prepareSaveTask.AddPageTask(packet);
            }

            prepareSaveTask.Start();
            
            return prepareSaveTask;
        }
    }
}
