/*
 * Defines a video list that stores added files under its folder's path, and a chain of tasks that
 * send one packet over a device session. PageReadTask sends its packet either from Start or from
 * OnWork while the state is Waiting. Replies go to OnPacketResponse, progress to OnProgress and
 * completion to Complete. SyncItemTask keeps a set of completion handlers that run when the last
 * page of a reply arrives. DataItemSyncTask accepts or rejects the item's pending changes
 * according to the reply, and QueryPacketSyncTask builds its packet from the item on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.ComponentModel;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;


namespace App.Sms
{
    #region VideoList
    /// <summary>
    /// Holds VideoItem entries and exposes them as IVideo; the explicit IVideoList members only
    /// forward to the base list.
    /// </summary>
    class VideoList : DataItemList<VideoItem, IVideo>, IVideoList
    {
        VideoFolder m_videoSource;

        public VideoList(VideoFolder videoSource)
            : base()
        {
            m_videoSource = videoSource;
        }

        protected override void OnItemCommited(DataItemCommitEventArgs e)
        {
            // Base commit handling runs first, then the manager's folder list gets a new version,
            // so that list's version changes whenever an item of this folder is committed.
            base.OnItemCommited(e);
            ((DataItemListInternal)m_videoSource.Manager.FolderList).IncVersion();
        }

        public IVideo Add(string fileName)
        {
            return Add(fileName, MediaCategoryType.Movie);
        }

        public IVideo Add(string fileName, MediaCategoryType category)
        {
            // A rooted path with a drive, such as C:\clips\a.mp4 (root C:\), is cut down to a.mp4.
            // A relative name such as sub\a.mp4 has an empty root and is kept whole, so it lands
            // under that subpath of the folder.
            if (Path.GetPathRoot(fileName).Contains(":"))
                fileName = Path.GetFileName(fileName);

            String path = DataConverter.CombinePaths(m_videoSource.Path, (fileName));
            // The item gets 0 as its numeric argument, the name without extension (a for a.mp4)
            // and the combined path, with both dates set to the current local time.
            VideoItem item = new VideoItem(m_videoSource, 0, Path.GetFileNameWithoutExtension(fileName), path, DateTime.Now, DateTime.Now);
            // The instance added to the base list is the same one returned to the caller.
            base.Add(item);

            return item;
        }

        void IVideoList.Clear()
        {
            base.Clear();
        }

        bool IVideoList.Remove(IVideo item)
        {
            return base.Remove(item);
        }

        void IVideoList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        IVideo IVideoList.this[int index]
        {
            get { return this[index]; }
        }
    }
    #endregion

    #region PageReadTask

    class PageReadTask : AsyncTask
    {
        private DeviceSession m_AdbConnection;
        protected IQPacket packet;
        private IQResponseEventHandler m_responseHandler;
        /// <summary>
        /// Only the first constructor sets this; with any other constructor it stays null and
        /// SendAsync receives null as its read handler.
        /// </summary>
        private SyncPageReadHandler m_readHandler;

        /// <summary>
        /// Defaults to 100 unless the first constructor supplies a page size.
        /// </summary>
        internal int PageSize = 100;
        public PageReadTask(IQPacket packet, IQResponseEventHandler responseHandler, SyncPageReadHandler readHandler,
                                       SyncCompletedHandler finishedHandler, object userState, int pageSize)
            : base(finishedHandler, userState)
        {
            this.packet = packet;
            m_responseHandler = responseHandler;
            m_readHandler = readHandler;
            PageSize = pageSize;
        }

        public PageReadTask(IQPacket packet, IQResponseEventHandler responseHandler,
                           SyncCompletedHandler finishedHandler, object userState)
            : base(finishedHandler, userState)
        {
            this.packet = packet;
            m_responseHandler = responseHandler;
        }


        /// <summary>
        /// Unlike the other constructors, this one passes no completion handler to the base and
        /// sets userState directly.
        /// </summary>
        public PageReadTask(IQPacket packet, IQResponseEventHandler responseHandler, object userState)
        {
            m_responseHandler = responseHandler;
            this.packet = packet;
            this.userState = userState;
        }

        public PageReadTask(IQPacket packet, SyncCompletedHandler finishedHandler, object userState)
            : base(finishedHandler, userState)
        {
            this.packet = packet;
        }


        public IAsyncTask Start(DeviceSession adbConnection)
        {
            return Start(adbConnection, null);
        }

        /// <summary>
        /// A non-null handler replaces OnPacketResponse entirely. Overrides such as accept or
        /// reject on reply and completion raising then do not run. Start(session) passes null to keep them.
        /// </summary>
        public virtual IAsyncTask Start(DeviceSession adbConnection, IQResponseEventHandler handler)
        {
            // The state is set to Working before sending. While it is not Waiting, OnWork skips its
            // own send, so the packet is not sent twice.
            State = AsyncTaskState.Working;
            // Kept so that a later OnWork call sends on the same session.
            this.m_AdbConnection = adbConnection;
            IIQAsyncResult ar;
            if (handler != null)
            {
                ar = adbConnection.SendAsync(CurrentPacket, handler, m_readHandler,
                                                    new SyncCompletedHandler(AsyncWorkerCompleted), userState);
            }
            else
            {
                ar = adbConnection.SendAsync(CurrentPacket, new IQResponseEventHandler(OnPacketResponse),
                                                    m_readHandler, new SyncCompletedHandler(AsyncWorkerCompleted), userState);
            }

            // Progress is subscribed on the returned result, so reports raised before SendAsync
            // returns do not reach OnProgress.
            ar.ProgressChanged += new ProgressChangedEventHandler(HandleProgressChanged);
            return ar;
        }

        /// <summary>
        /// When it does send, the result is whatever WaitTaskDone reports for that send.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            if (m_AdbConnection != null)
            {
                if (State == AsyncTaskState.Waiting)
                {
                    IIQAsyncResult ar = m_AdbConnection.SendAsync(CurrentPacket, new IQResponseEventHandler(OnPacketResponse),
                                                    m_readHandler, new SyncCompletedHandler(AsyncWorkerCompleted), userState);

                    ar.ProgressChanged += new ProgressChangedEventHandler(HandleProgressChanged);

                    return WaitTaskDone(ar);
                }

            }

            // With no connection, or a task not Waiting, there is nothing to wait for and the work
            // counts as done.
            return true;
        }

        /// <summary>
        /// The default only forwards the reply to the response handler given at construction, if
        /// there is one.
        /// </summary>
        protected internal virtual void OnPacketResponse(object sender, IQResponseEventArgs e)
        {
            if (m_responseHandler != null)
            {
                m_responseHandler(sender, e);
            }
        }

        protected void HandleProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            OnProgress(e);
        }

        /// <summary>
        /// The session's completion is handed to Complete, which finishes the task.
        /// </summary>
        void AsyncWorkerCompleted(object sender, SyncCompletedEventArgs e)
        {
            Complete(e);
        }

        /// <summary>
        /// Read at send time by both Start and OnWork, so an override can build the packet just
        /// before the first send.
        /// </summary>
        public virtual IQPacket CurrentPacket
        {
            get { return packet; }
        }
    }

    /// <summary>
    /// Completion handlers are kept in a dictionary keyed by delegate, so adding the same delegate
    /// again is ignored. The user state stored with each handler is not passed back; every handler
    /// gets the same event arguments.
    /// </summary>
    class SyncItemTask : PageReadTask
    {
        SyncItemAction m_actionType;
        Dictionary<SyncItemCompletedHandler, object> m_delegateCache = new Dictionary<SyncItemCompletedHandler, object>();
        object m_lockObject = new object();
        public SyncItemTask(IQPacket packet, IQResponseEventHandler responseHandler, SyncItemCompletedHandler finishedHandler,
                                        object userState, object syncObj, SyncItemAction actionType)
            : base(packet, responseHandler, userState)
        {
            // A null finishedHandler is skipped by AddCompletedHandler, so the task may start with
            // no handlers.
            AddCompletedHandler(finishedHandler, userState);
            this.SyncObject = syncObj;
            m_actionType = actionType;
        }

        protected internal override void OnPacketResponse(object sender, IQResponseEventArgs e)
        {
            base.OnPacketResponse(sender, e);
            // Pages before the last reach only the response handler; completion handlers run only
            // for the page marked last.
            if (e.IsLastPage)
            {
                RaiseCompleted(e.ToSyncItemCompletedEventArgs(userState, SyncObject, m_actionType));
            }
        }

        public void AddCompletedHandler(SyncItemCompletedHandler finishedHandler, object userState)
        {
            if (finishedHandler != null)
            {
                lock (m_lockObject)
                {
                    if (!m_delegateCache.ContainsKey(finishedHandler))
                    {
                        m_delegateCache.Add(finishedHandler, userState);
                    }
                }

                // A handler added after completion is started at once on a separate call with the
                // current result, error code and text. This happens even if that delegate was
                // already registered.
                if (IsCompleted)
                {
                    finishedHandler.BeginInvoke(this, new SyncItemCompletedEventArgs(userState, this.SyncObject, this.SyncResult, ErrorCode,
                                                            ErrorText, m_actionType), null, null);
                }
            }
        }

        public void RemoveCompletedHandler(SyncItemCompletedHandler finishedHandler)
        {
            if (finishedHandler != null)
            {
                lock (m_lockObject)
                {
                    m_delegateCache.Remove(finishedHandler);
                }
            }
        }

        public void RaiseCompleted(SyncItemCompletedEventArgs e) 
        {
            Dictionary<SyncItemCompletedHandler, object> finishedDic;
            lock (m_lockObject)
            {
                // Handlers are copied under the lock and called outside it. A handler may then add
                // or remove handlers without changing the dictionary while it is being enumerated.
                finishedDic = new Dictionary<SyncItemCompletedHandler, object>(m_delegateCache);
            }
            foreach (KeyValuePair<SyncItemCompletedHandler, object> item in finishedDic)
            {
                if (item.Key != null)
                {
                    item.Key(this, e);
                }
            }
        }

        public SyncItemAction Action
        {
            get { return m_actionType; }
        }
    }

    #endregion

    /// <summary>
    /// The sync action comes from the item's state when the task is built: Added gives Add, and a
    /// state that changes later does not change it.
    /// </summary>
    class DataItemSyncTask : SyncItemTask
    {
        public DataItemSyncTask(IDataItem dataItem, IQPacket packet, SyncItemCompletedHandler finishedHandler,
                                        object userState)
            : base(packet, null, finishedHandler, userState, dataItem, GetActionType(dataItem.ItemState))
        {
        }

        public DataItemSyncTask(IDataItem dataItem, IQPacket packet, IQResponseEventHandler handler,
                                   SyncItemCompletedHandler finishedHandler, object userState)
            : base(packet, handler, finishedHandler, userState, dataItem,
                                        GetActionType(dataItem.ItemState))
        {
        }

        /// <summary>
        /// On a normal response, changes are accepted before the handlers run, so they see the
        /// committed item. For any other reply state, changes are rejected only after the handlers
        /// have run.
        /// </summary>
        protected internal override void OnPacketResponse(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                Item.AcceptChanges();
            }

            base.OnPacketResponse(sender, e);

            if (e.State != IQResponseType.response)
            {
                Item.RejectChanges();
            }
        }

        /// <summary>
        /// A cancelled task rolls back the item's pending changes; the null check covers a task
        /// whose sync object is not set.
        /// </summary>
        public override void Cancel()
        {
            base.Cancel();
            if (Item != null)
            {
                Item.RejectChanges();
            }
        }

        /// <summary>
        /// For example, Modified maps to Modify; any state other than Added, Modified or Deleted
        /// yields Unknown.
        /// </summary>
        static SyncItemAction GetActionType(DataItemState itemState)
        {
            switch (itemState)
            {
                case DataItemState.Added:
                    return SyncItemAction.Add;
                case DataItemState.Modified:
                    return SyncItemAction.Modify;
                case DataItemState.Deleted:
                    return SyncItemAction.Delete;
            }

            return SyncItemAction.Unknown;
        }

        public IDataItem Item
        {
            // The constructors pass dataItem as the sync object, so this cast returns that same
            // item.
            get { return (IDataItem)this.SyncObject; }
        }
    }

    class QueryPacketSyncTask : DataItemSyncTask
    {
        /// <summary>
        /// Builds the packet from the item; the constructor passes a null packet to the base, so
        /// this is the only packet source.
        /// </summary>
        GetIQQueryHandler m_packetHandler;

        public QueryPacketSyncTask(IDataItem dataItem, GetIQQueryHandler queryHandler,
                                IQResponseEventHandler handler,
                                SyncItemCompletedHandler finishedHandler, object userState)
            : base(dataItem, null, handler, finishedHandler, userState)
        {
            m_packetHandler = queryHandler;
        }

        public override IQPacket CurrentPacket
        {
            get
            {
                // The packet is built on the first read and reused afterwards. If the query
                // handler returns null, it is called again on the next read.
                if (packet == null && m_packetHandler != null)
                {
                    packet = m_packetHandler(Item);
                }

                return base.CurrentPacket;
            }
        }
    }
}
