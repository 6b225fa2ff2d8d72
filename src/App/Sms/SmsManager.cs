/*
 * Manages SMS data for an Android device session. It keeps a list of conversation threads and one
 * aggregate thread that collects messages created by SendSms and messages pushed by the phone, and
 * it talks to the phone through IQ packets on the device session. Incoming messages reach a packet
 * handler registered in the constructor. Each one is added to its own thread, which is created on
 * first sight, and to the aggregate thread, and then the SmsNotification event is raised. Work
 * queued while a transaction is open is bundled into one SmsUpdateTask when the transaction
 * commits, and the default-SMS-app members read or switch which app the phone uses, remembering
 * the previous one.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols;
using System.Xml;
using ZALRELIN.Device.Android.Protocols.Packets;
using System.Threading;
using ZALRELIN.Device.Android;
using ZALRELIN.Conversion;

namespace App.Sms
{
    /// <summary>
    /// Android dependent SMS manager class.
    /// </summary>
    internal class SmsManager : ZALRELIN.Device.ISmsManager, ZALRELIN.Device.Android.IDefaultSMSAppManager, ZALRELIN.Device.IMediaCapacitability, ZALRELIN.Device.IMobileTransaction, ZALRELIN.Device.IMobilePrepareSaveSync
    {
        /// <summary>
        /// Source of the session used for every packet, and of the device info that decides
        /// default-app support and image encoding.
        /// </summary>
        AndroidDevice device;
        /// <summary>
        /// Constant flags returned by Capacitabilities: sending, deleting and backing up messages.
        /// </summary>
        private const SmsCapacitabilities SmsCapabilities = SmsCapacitabilities.SendMsg | SmsCapacitabilities.CanDeleteSms | SmsCapacitabilities.CanBackupSms;
        private SmsThreadList threadList;
        private const string SmsBodyXPath = "/msg/body[@ns='sms']";
        /// <summary>
        /// Aggregate thread with id 0 and empty strings. Its Messages list is what AllSms and
        /// AllSmsItems expose, and SMSCount trusts its count once that list has synced
        /// successfully.
        /// </summary>
        private SmsThreadItem allSmsThread;
        /// <summary>
        /// Name of the SMS app the phone reported when it was not this app; it stays null until
        /// such an answer arrives, and it is the name used when switching back.
        /// </summary>
        internal string originalSmsApp;
        /// <summary>
        /// Holds PageReadTask work while a transaction is open; its Commiting event runs
        /// OnCommitting so the held work is sent at commit time.
        /// </summary>
        private ZALRELIN.Device.Transaction transaction;
        /// <summary>
        /// The last id given to a message made here; kept above every id the phone reported.
        /// </summary>
        internal int NextMessageId;
        /// <summary>
        /// Kept above every thread id the phone reported.
        /// </summary>
        internal int CurrentSmsThreadId;
        internal int requestCount;

        /// <summary>
        /// Constructor.
        /// </summary>
        public SmsManager(AndroidDevice device)
        {
            this.device = device;

            transaction = new ZALRELIN.Device.Transaction();
            // The Commiting handler is wired here, before any Begin or Commit call, so queued SMS
            // tasks are flushed whenever a commit happens.
            transaction.Commiting += this.OnCommitting; 

            threadList = new SmsThreadList(this);

            allSmsThread = new SmsThreadItem(this, 0, string.Empty, 0, string.Empty, string.Empty,
                                                                                            DateTime.Now, true);
            // The handler is registered last, after threadList and allSmsThread exist, because
            // OnSmsReceived uses both as soon as a packet with this name arrives.
            device.Session.PacketDispatcher.AddHandler(EmbeddedStrings.DecodeString(7761), 
                this.OnSmsReceived);
        }

        /// <summary>
        /// Returned as-is by SupportFileExtensions; the array is shared, so a caller that writes
        /// into it changes what every later caller sees.
        /// </summary>
        private static string[] supportedExtensions = 
        {
            ".vmsg", ".vcs", ".vcf"
        };

        /// <summary>
        /// Clears the thread list and all cached messages.
        /// </summary>
        internal void Reset()
        {
            // Only local caches are cleared here; unlike ClearAll, nothing is sent to the phone.
            threadList.ResetThreads();
            allSmsThread.Messages.ListClear();
        }

        /// <summary>
        /// Send a new sms message to recipients
        /// </summary>
        /// <param name="toNumber">The target number to send</param>
        /// <param name="content">The content to send</param>
        /// <param name="completed">Packet event when send completed</param>
        /// <returns>The new created sms message just sent</returns>
        public ZALRELIN.Device.ISmsItem SendSms(string toNumber, string content, ZALRELIN.Device.SmsType smsType, ZALRELIN.Device.SyncCompletedHandler completed, out ZALRELIN.Device.IAsyncTask task)
        {
            // Both the number and the content must be non-empty; otherwise nothing is created or
            // sent, and both the returned message and the task are null.
            if (!string.IsNullOrEmpty(toNumber) && !string.IsNullOrEmpty(content))
            {
                // The new message is created in the aggregate list only, not in a per-thread list;
                // sending starts on the next line.
                var newSms = allSmsThread.Messages.CreateItem(smsType, toNumber, content);
                task = newSms.SendSms(device.Session, completed);
                return newSms;
            }

            task = null;
            return null; 
        }

        /// <summary>
        /// Parses a pushed packet as a MsgResponsePacket with a ReceiveSmsMsgBody. It then finds or
        /// creates the thread by the reported thread id, adds one SmsMessage to that thread and a
        /// separate one to the aggregate thread, updates the count, snippet, time and unread state
        /// of both, and raises SmsNotification.
        /// </summary>
        private void OnSmsReceived(object sender, XmlElement element)
        {
            if (element != null)
            {
                MsgResponsePacket msgResponsePacket = new MsgResponsePacket(element, typeof(ReceiveSmsMsgBody));
                var body = msgResponsePacket.Body as ReceiveSmsMsgBody;

                // Packets without an sms body, and packets whose id starts with a fixed embedded
                // prefix, produce no message and no notification.
                if (body != null && body.sms != null && !msgResponsePacket.Id.StartsWith(EmbeddedStrings.DecodeString(7756)))
                {
                    // The direction is set to Inbox here, so the unread updates below run for each
                    // accepted packet.
                    ZALRELIN.Device.SmsDirection direction = ZALRELIN.Device.SmsDirection.Inbox;

                    SmsMessage smsItem = null;

                    int threadId = body.sms.threadid;
                    int contactId = body.sms.contactid;

                    string name = body.sms.name;
                    SmsThreadItem threadItem = this.threadList.FindById(threadId);
                    if (threadItem == null)
                    {
                        // An unknown thread id creates a thread seeded from the packet. Its time
                        // arrives as Unix milliseconds and is converted by DataConverter.
                        threadItem = threadList.CreateThread(threadId, body.sms.number, 
                                                  contactId, name, body.sms.content, DataConverter.FromUnixMilliseconds(body.sms.time));
                    }
                    if (threadItem != null)
                    {
                        smsItem = new SmsMessage(threadItem, body.sms);
                        threadItem.Messages.Add(smsItem);
                        // MessageCount is taken from the list size rather than incremented, so it
                        // matches the list even if it was stale before.
                        threadItem.MessageCount = threadItem.Messages.Count;
                        threadItem.Snippet = smsItem.Body;
                        threadItem.Time = smsItem.Time;
                        if (direction == ZALRELIN.Device.SmsDirection.Inbox)
                        {
                            // Example: a thread with UnReadCount 2 goes to 3, and AllRead becomes
                            // false.
                            threadItem.UnReadCount += 1;
                            threadItem.AllRead = false;
                        }
                        smsItem.AcceptChanges();
                        threadItem.AcceptChanges();
                    }
                    // When the packet carries no name, the notification falls back to the thread's
                    // display name.
                    if (string.IsNullOrEmpty(name))
                    {
                        name = threadItem.DisplayName;
                    }

                    // A second SmsMessage is built from the same packet data, so the per-thread
                    // list and the aggregate list hold distinct objects for one SMS.
                    SmsMessage globalSmsItem = new SmsMessage(allSmsThread, body.sms);
                    allSmsThread.Messages.Add(globalSmsItem);
                    allSmsThread.MessageCount = allSmsThread.Messages.Count;
                    allSmsThread.Snippet = globalSmsItem.Body;
                    allSmsThread.Time = globalSmsItem.Time;
                    if (direction == ZALRELIN.Device.SmsDirection.Inbox)
                    {
                        allSmsThread.UnReadCount += 1;
                        allSmsThread.AllRead = false; 
                    }
                    // The notification carries the per-thread message, not the aggregate copy.
                    this.RaiseSmsNotification(new ZALRELIN.Device.SmsNotificationEventArgs(threadItem, smsItem, body.sms.number, name, body.sms.content, direction));
                }
            }
        }        

        /// <summary>
        /// Handlers run synchronously on the caller's thread, and only after the thread-list
        /// statistics have been marked dirty.
        /// </summary>
        internal void RaiseSmsNotification(ZALRELIN.Device.SmsNotificationEventArgs e)
        {
            threadList.MarkStatDirty();

            // Copying the field to a local makes the null check and the call use the same
            // delegate, even if another thread unsubscribes in between.
            ZALRELIN.Device.SmsNotificationEventHandler smsNotification = this.smsNotification;
            if (smsNotification != null)
            {
                smsNotification(this, e);
            }            
        }

        private ZALRELIN.Device.SmsNotificationEventHandler smsNotification;

        /// <summary>
        /// Raised when an sms arrives.
        /// </summary>
        public event ZALRELIN.Device.SmsNotificationEventHandler SmsNotification
        {
            // Subscribes without a lock: it builds a combined delegate and swaps it in with
            // CompareExchange. If another thread changed the field in the meantime, the loop
            // retries with the new value, so a concurrent add or remove is not lost.
            add
            {
                ZALRELIN.Device.SmsNotificationEventHandler previousHandler;
                ZALRELIN.Device.SmsNotificationEventHandler currentHandler = this.smsNotification;
                do
                {
                    previousHandler = currentHandler;
                    ZALRELIN.Device.SmsNotificationEventHandler newHandler = (ZALRELIN.Device.SmsNotificationEventHandler)Delegate.Combine(previousHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref this.smsNotification, newHandler, previousHandler);
                } while (currentHandler != previousHandler);
            }
            // Uses the same retry loop with Delegate.Remove; removing a handler that is not
            // subscribed leaves the invocation list unchanged.
            remove
            {
                ZALRELIN.Device.SmsNotificationEventHandler previousHandler;
                ZALRELIN.Device.SmsNotificationEventHandler currentHandler = this.smsNotification;
                do
                {
                    previousHandler = currentHandler;
                    ZALRELIN.Device.SmsNotificationEventHandler newHandler = (ZALRELIN.Device.SmsNotificationEventHandler)Delegate.Remove(previousHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref this.smsNotification, newHandler, previousHandler);
                } while (currentHandler != previousHandler);
            }
        }

        /// <summary>
        /// Clear all messages.
        /// </summary>
        /// <param name="completed">Packet event when operation completed.</param>
        /// <returns>The async task of the operation.</returns>
        public ZALRELIN.Device.IAsyncTask ClearAll(ZALRELIN.Device.SyncCompletedHandler completed, object userState)
        {
            // Sends an IQ set with an "sms" media query and the remove action. Local data changes
            // only in OnClearAllResponse, after the phone answers.
            return this.Session.SendAsync(new ZALRELIN.Device.Android.Protocols.Packets.IQPacket(ZALRELIN.Device.Android.Protocols.Packets.IQPacketType.set, new ZALRELIN.Device.Android.Protocols.Packets.MediaIQQuery("sms", ZALRELIN.Device.Android.Protocols.Packets.MediaAction.remove)),
                                               this.OnClearAllResponse, completed, userState);
        }

        /// <summary>
        /// On a response state it clears the thread list and the aggregate messages, marks the
        /// statistics dirty and sets SyncState to Success. Any other state sets Faulted and keeps
        /// the cached data.
        /// </summary>
        private void OnClearAllResponse(object sender, ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventArgs e)
        {
            if (e.State == ZALRELIN.Device.Android.Protocols.Packets.IQResponseType.response)
            {
                this.threadList.ListClear();
                this.allSmsThread.Messages.ListClear();
                this.threadList.MarkStatDirty();
                this.threadList.SyncState = ZALRELIN.Device.SyncState.Success;
            }
            else
            {
                this.threadList.SyncState = ZALRELIN.Device.SyncState.Faulted;
            }
        }

        #region IMobilePrepareSaveSync Members

        /// <summary>
        /// Prepare for saving
        /// </summary>
        /// <param name="completed">Packet event when operation completed.</param>
        public ZALRELIN.Device.IAsyncTask PrepareSave(ZALRELIN.Device.PurposeOfPrepareSave purpose, ZALRELIN.Device.SyncCompletedHandler completed, object userState)
        {
            // For Add nothing needs loading. For Change, threads are loaded only if the last load
            // did not succeed. For Clear, every message is cleared. Any other purpose throws.
            switch (purpose)
            {
                case ZALRELIN.Device.PurposeOfPrepareSave.Add:
                    // No request is sent; a DummyAsyncTask built with true carries completed and
                    // userState instead.
                    return new ZALRELIN.Device.DummyAsyncTask(true, completed, userState);

                case ZALRELIN.Device.PurposeOfPrepareSave.Change:
                    if (threadList.SyncState == ZALRELIN.Device.SyncState.Success)
                    {
                        return new ZALRELIN.Device.DummyAsyncTask(true, completed, userState);
                    }
                    // Any state other than Success, including Faulted left by a failed ClearAll,
                    // triggers a fresh thread load.
                    return threadList.Load(completed, userState);

                case ZALRELIN.Device.PurposeOfPrepareSave.Clear:
                    return ClearAll(completed, userState);                    
            }
            // PurposeOfPrepareSave values not handled above, such as RestoreSave, reach this
            // throw.
            throw new ArgumentOutOfRangeException(EmbeddedStrings.DecodeString(34));
        }

        #endregion

        #region IMobileCheckSave Members

        /// <summary>
        /// Check save before saving.
        /// </summary>
        public ZALRELIN.Device.IAsyncTask CheckSave(ZALRELIN.Device.PurposeOfPrepareSave purpose, ZALRELIN.Device.SyncCompletedHandler completed, object userState)
        {
            ZALRELIN.Device.AsyncTask task = null;
            // RestoreSave starts a DefaultSmsAppTask with the remembered originalSmsApp. Every
            // other purpose passes ConnectorConfig.DataDirectory, the same value that
            // IsDefaultSmsApp compares against.
            if (purpose == ZALRELIN.Device.PurposeOfPrepareSave.RestoreSave)
            {
                task = new DefaultSmsAppTask(this, originalSmsApp, null, null);
            }
            else
            {
                task = new DefaultSmsAppTask(this, ConnectorConfig.DataDirectory, null, null);
            }
            if (task != null)
            {
                // The task is started before it is returned, so the caller only has to wait on it.
                task.Start(); 
            }
            return task;
        }

        #endregion

        #region IDefaultSMSAppManager Members
        /// <summary>
        /// Whether support default sms app mechanism.
        /// </summary>
        public bool SupportDefaultSmsApp
        {
            get
            {
                // The default-app mechanism is used only when the device's Android version code is
                // KitKat (9) or later. Below that, the getter returns the fallback and the setter does
                // nothing.
                return device.DeviceInfo.AndroidVersionCode >= AndroidVersionCode.KitKat;
            }
        }

        /// <summary>
        /// Whether this app is default app of sms. Only meaningful when SupportDefaultSmsApp is true.
        /// </summary>
        public bool IsDefaultSmsApp
        {
            get
            {
                // Compares case-insensitively with the invariant culture. Reading this property
                // runs the DefaultSmsApp getter, which can block for up to 20 seconds.
                return string.Equals(this.DefaultSmsApp, ConnectorConfig.DataDirectory, StringComparison.InvariantCultureIgnoreCase);
            }
            set
            {
                string newValue;
                // true requests this app, named by ConnectorConfig.DataDirectory; false requests
                // the remembered originalSmsApp. The request goes out through the DefaultSmsApp
                // setter without waiting.
                if (value)
                {
                    newValue = ConnectorConfig.DataDirectory;
                }
                else
                {
                    newValue = this.originalSmsApp;
                }
                this.DefaultSmsApp = newValue;
            }
        }

        /// <summary>
        /// Default application for SMS. The getter waits for the device's answer; the setter does not wait.
        /// </summary>
        public string DefaultSmsApp
        {
            get
            {
                // A new state object per call receives the answer from the response handler. Its
                // appName starts as the fallback that is returned when support is missing or no
                // answer arrives in time.
                var state = new DefaultSmsAppState();
                state.owner = this;
                state.appName = this.originalSmsApp;
                // Example: before any answer, originalSmsApp is null, so the fallback is
                // ConnectorConfig.DataDirectory, and on a device below the support threshold
                // IsDefaultSmsApp then reads true.
                if (string.IsNullOrEmpty(state.appName))
                {
                    state.appName = ConnectorConfig.DataDirectory;
                }
                if (this.SupportDefaultSmsApp)
                {
                    var results = this.Session.SendAsync(new ZALRELIN.Device.Android.Protocols.Packets.IQPacket(ZALRELIN.Device.Android.Protocols.Packets.IQPacketType.get, new ZALRELIN.Device.Android.Protocols.Packets.MediaIQQuery("sms", ZALRELIN.Device.Android.Protocols.Packets.MediaAction.smsapp)),
                        state.OnInstallAppResponse, this);
                    if (results != null)
                    {
                        // Blocks the caller for up to 20000 ms. On timeout the request is
                        // cancelled and the fallback name is returned.
                        if (!results.WaitDone(20000))
                        {
                            results.Cancel();
                        }
                    }
                }
                return state.appName;
            }
            set
            {
                if (this.SupportDefaultSmsApp)
                {
                    // Sends an AppInfoQuery with the new package name and no response handler, so
                    // success or failure is not observed here and originalSmsApp is not updated.
                    this.Session.SendAsync(new ZALRELIN.Device.Android.Protocols.Packets.IQPacket(
                        ZALRELIN.Device.Android.Protocols.Packets.IQPacketType.set, new ZALRELIN.Device.Android.Protocols.Packets.AppInfoQuery(ZALRELIN.Device.Android.Protocols.Packets.MediaAction.smsapp, value)),
                        (ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventHandler)null, null);
                }
            }
        }
        #endregion

        #region IMobileSMS Members

        public int SMSCount
        {
            get
            {
                // Uses the best source available: the aggregate list once it has synced, then the
                // statistics count, then a sum over the loaded threads. For example, threads
                // holding 3 and 5 messages give 8.
                if (allSmsThread.Messages.SyncState == ZALRELIN.Device.SyncState.Success)
                {
                    return allSmsThread.Messages.Count;
                }

                if (threadList.StatSyncState == ZALRELIN.Device.SyncState.Success)
                {
                    return threadList.StatItem.Count;
                }
                int count = 0;
                foreach (SmsThreadItem thread in threadList)
                {
                    count += thread.Messages.Count;
                }
                return count;
            }
        }

        #endregion
        #region IPlatformDependency Members

        /// <summary>
        /// Android session
        /// </summary>
        public DeviceSession Session
        {
            get { return device.Session; }
        }
        #endregion

        public AndroidDevice Device
        {
            get { return this.device; }
        }
        #region ISmsManager Members
        /// <summary>
        /// Thread list.
        /// </summary>
        ZALRELIN.Device.ISmsThreadList ZALRELIN.Device.ISmsManager.Threads
        {
            get { return threadList; }
        }

        /// <summary>
        /// Sms thread list.
        /// </summary>
        public SmsThreadList ThreadList
        {
            get { return threadList; }
        }

        /// <summary>
        /// All sms items.
        /// </summary>
        ZALRELIN.Device.ISmsItemList ZALRELIN.Device.ISmsManager.AllSms
        {
            get { return allSmsThread.Messages; }
        }

        public SmsItemList AllSmsItems
        {
            get { return allSmsThread.Messages; }
        }

        #endregion
        #region IDataCapacitability Members

        /// <summary>
        /// Get the sms capacity.
        /// </summary>
        public ZALRELIN.Device.SmsCapacitabilities Capacitabilities
        {
            get
            {
                return SmsManager.SmsCapabilities;
            }
        }
        #endregion

        #region IMediaMapping Members

        /// <summary>
        /// Get the file extension supported.
        /// </summary>
        public string[] SupportFileExtensions
        {
            get { return SmsManager.supportedExtensions; }
        }

        #endregion

        #region IMediaCapacitability Members

        /// <summary>
        /// Encoding parameters for images.
        /// </summary>
        public ZALRELIN.Device.IEncodeParams EncodeParams
        {
            get
            {
                // Built anew on each read from the device's screen size, for images on the Android
                // platform.
                return ZALRELIN.Conversion.EPEncodeParams.Build(device.DeviceInfo.ScreenSize,ZALRELIN.Device.MediaType.Image,App.Embedded.PlatformKind.Android);
            }
        }

        ZALRELIN.Device.MediaCapacitability ZALRELIN.Device.IMediaCapacitability.Capacitabilities
        {
            // Reports that SMS media can be saved, added and deleted.
            get { return ZALRELIN.Device.MediaCapacitability.Save | ZALRELIN.Device.MediaCapacitability.Add | ZALRELIN.Device.MediaCapacitability.Delete; }
        }

        #endregion
        #region IMobileTransaction Members

#pragma warning disable 67
        /// <summary>
        /// Whether in transaction.
        /// </summary>
        public bool InTransaction
        {
            get
            {
                return transaction.InTransaction;
            }
        }

        public int BatchCount
        {
            // Fixed batch size of 10, reported to callers of IMobileTransaction.
            get { return 10; }
        }

        /// <summary>
        /// Start the transaction.
        /// </summary>
        /// <returns>True if started successfully.</returns>
        public bool BeginTransaction()
        {
            // Returns true whenever Begin returns without throwing; the prior transaction state is
            // not checked here.
            transaction.Begin();
            return true;
        }

        /// <summary>
        /// Discard all changes.
        /// </summary>
        public void Rollback()
        {
            transaction.Rollback();
        }

        /// <summary>
        /// Commit all changes.
        /// </summary>
        /// <returns>The commit task.</returns>
        public ZALRELIN.Device.IAsyncTask Commit(ZALRELIN.Device.SyncCompletedHandler callback, object userState)
        {
            return transaction.Commit(callback, userState);
        }

        /// <summary>
        /// Inside a transaction the page task is held until Commit. Outside one it starts at once
        /// on the device session.
        /// </summary>
        internal void EnqueueTask(PageReadTask task)
        {
            if (transaction.InTransaction)
            {
                transaction.AddTaskDelayCommit(task);
            }
            else
            {
                task.Start(device.Session);
            }
        }

        /// <summary>
        /// With no queued tasks this returns true at once. Otherwise the result of CommitSmsTasks
        /// is passed back to the transaction, so false from there becomes false here.
        /// </summary>
        private bool OnCommitting(ZALRELIN.Device.AsyncTask task, object userState)
        {
            if (this.transaction.CommitingTaskCount > 0)
            {
                if (!this.CommitSmsTasks(task, null))
                {
                    return false;
                }
            }
            return true;
        }

        private bool CommitSmsTasks(ZALRELIN.Device.AsyncTask task, object userState)
        {
            bool result = true;
            // Collects the queued PageReadTask items and runs them together as one SmsUpdateTask
            // inside the committing task. The statistics are marked dirty after that run, whatever
            // its result.
            var tasks = this.transaction.GetCommitingTasks<PageReadTask>();
            if (tasks.Length > 0)
            {
                result = task.ExecuteTask(new SmsUpdateTask(this, tasks, null, null));
                this.threadList.MarkStatDirty();
            }
            return result;
        }

        #endregion

        /// <summary>
        /// Carries the result of one DefaultSmsApp getter call from the asynchronous response
        /// handler back to the waiting getter.
        /// </summary>
        private sealed class DefaultSmsAppState
        {
            internal string appName;
            internal SmsManager owner;

            internal void OnInstallAppResponse(object sender, ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventArgs e)
            {
                // Only a response state changes appName; any other state leaves the fallback
                // chosen by the getter.
                if (e.State == ZALRELIN.Device.Android.Protocols.Packets.IQResponseType.response)
                {
                    var response = e.GetResponse<ZALRELIN.Device.Android.Protocols.Packets.InstallAppResponse>();
                    // The answer is written to the returned value, and to originalSmsApp unless it
                    // names this app itself. The
                    // IsDefaultSmsApp setter and a RestoreSave CheckSave later switch back to this
                    // cached name.
                    appName = response.item.packagename;
                    if (!string.Equals(appName, ConnectorConfig.DataDirectory, StringComparison.InvariantCultureIgnoreCase))
                    {
                        owner.originalSmsApp = appName;
                    }
                }
            }
        }
    }
}
