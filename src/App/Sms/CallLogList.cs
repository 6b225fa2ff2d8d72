/*
 * Keeps the list of call log items read from the phone and writes local changes back, recording
 * progress in a SyncState. Load asks the device for pages of records through CallLogRequests, and
 * each page's response fills the list with items accepted as unchanged. Save gathers one sync task
 * per changed item into a PagedSyncTask on the manager's session, and a successful batch returns
 * the state to ReadComplete. The remaining members map this list onto the ICallItemList and sync
 * interfaces.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace App.Sms
{
    class CallLogList : DataItemList<CallLogItem, ICallItem>, ICallItemList
    {
        private CallManagerAdapter callManager;

        /// <summary>
        /// Current sync phase: Read or Write once a request is issued, ReadComplete after a
        /// successful page or batch, Error after a failed page.
        /// </summary>
        private SyncState state;

        public CallLogList(CallManagerAdapter callManager)
        {
            this.callManager = callManager;
        }

        /// <summary>
        /// Drops all items and returns the state to Idle.
        /// </summary>
        internal void Reset()
        {
            state = SyncState.Idle;
            this.ListClear();
        }

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // Loads 50 records per page with no per-page callback.
            return Load(50, null, callback, userState);
        }

        public IAsyncTask Load(int pageSize, SyncPageReadHandler pageCompleted,
            SyncCompletedHandler callback, object userState)
        {
            // The state is set before the request goes out, so it reads Read until the first
            // response.
            state = SyncState.Read;

            return CallLogRequests.GetCallLogPage(callManager.Session, pageSize, 
                OnLoadResponsePacketReceived, pageCompleted, 
                callback, userState);
        }

        void OnLoadResponsePacketReceived(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                // The first page of a load replaces the whole list and later pages add to it; every
                // item is marked unchanged so loaded records are not sent back on the next save.
                if (e.IsFirstPage)
                {
                    base.ListClear();
                }

                CallLogResponse response = e.GetResponse<CallLogResponse>();
                if (response.items != null)
                {
                    foreach (CallLogNode calllog in response.items)
                    {
                        CallLogItem calllogItem = new CallLogItem(callManager, calllog);
                        base.ListAdd(calllogItem);
                        calllogItem.AcceptChanges();
                    }
                }
                // ReadComplete is set after each page, so it does not show that later pages have
                // arrived.
                state = SyncState.ReadComplete;
            }
            else
            {
                // A non-response answer sets Error but keeps the items already loaded.
                state = SyncState.Error;
            }
        }

        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return Save(callback, null, userState);
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted,
            SyncItemCompletedHandler callback, object userState)
        {
            state = SyncState.Write;

            // OnSave_AllCompleted is passed along with the caller's handler so the list can update
            // its own state when the batch ends.
            PagedSyncTask syncTask = new PagedSyncTask(callManager.Session, new SyncCompletedHandler(OnSave_AllCompleted), allCompleted, userState);

            // Only items reported by GetChanges get a task, and CreateSyncTask may return null for
            // one, such as a deleted item with Id zero, which completes at once through the item
            // callback before the batch starts.
            foreach (CallLogItem item in this.GetChanges())
            {
                syncTask.AddPageTask(item.CreateSyncTask(callback, userState));
            }

            syncTask.Start();
            return syncTask;
        }

        void OnSave_AllCompleted(object sender, SyncCompletedEventArgs e)
        {
            // A failed batch leaves the state at Write.
            if (e.Result == SyncResult.Success)
            {
                state = SyncState.ReadComplete;
            }
        }

        #region IMobileListSync<ICallItem>
        public MobileSyncMethods SupportSyncMethods
        {
            get
            {
                return MobileSyncMethods.PageSync | MobileSyncMethods.AllSync;
            }
        }

        public SyncState SyncState
        {
            get
            {
                return state;
            }
            internal set
            {
                state = value;
            }
        }

        public MobileSyncSupports SyncSupports
        {
            get
            {
                return MobileSyncSupports.Write | MobileSyncSupports.Read;
            }
        }
        #endregion

        #region ICallItemList
        /// <summary>
        /// Creates an entry with a random local id and appends it through the base list's Add.
        /// </summary>
        public ICallItem Add(string number, DateTime time, TimeSpan duration,
            CallType calltype)
        {
            CallLogItem item = new CallLogItem(callManager,
                number, time, duration, calltype);
            Add(item);
            return item;
        }

        /// <summary>
        /// Linear scan returning the first item whose Id matches, or null when none does.
        /// </summary>
        public CallLogItem FindById(int id)
        {
            foreach (CallLogItem item in this)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }

            return null;
        }
        #endregion

        #region term
        ICallItem ICallItemList.Find(int id)
        {
            return this.FindById(id);
        }

        void ICallItemList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        ICallItem ICallItemList.this[int index]
        {
            get
            {
                return base[index];
            }
        }

        int IMobileReadSync.SyncVersion
        {
            get { return base.SyncVersion; }
        }
        #endregion
    }
}
