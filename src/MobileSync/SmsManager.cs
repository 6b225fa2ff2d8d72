/*
 * Exposes the device context's SMS data as one SmsThreadList, through which loading, clearing and
 * saving go. PrepareSave decides what must happen before a save: nothing for an add, a load for a
 * change unless the list is already loaded, and a full clear for a clear. Sending is not
 * supported. The message count comes from loaded statistics when they exist, and otherwise from
 * the threads held in memory.
 */
using System;
using ZALRELIN.Device;

namespace MobileSync
{ 

    /// <summary>
    /// Device Sms Manager
    /// </summary>
    class SmsManager : ISmsManager, IMobilePrepareSaveSync
    {
        private BackupMobileDevice deviceContext;
        private SmsThreadList mobileSms;

        public SmsManager(BackupMobileDevice deviceContext)
        {
            this.deviceContext = deviceContext;
            mobileSms = new SmsThreadList(this);
        }

        internal void Refresh()
        {
            mobileSms.ResetItems();
        }
                
        #region ISmsManager 成员

        public ISmsItem SendSms(string toNumber, string content, SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task)
        {
            throw new NotSupportedException();
        }
        internal void RaiseSmsNotification(SmsNotificationEventArgs e)
        {
            // The null check covers the case with no subscribers.
            if (SmsNotification != null)
            {
                SmsNotification(this, e);
            }
        }
        #endregion

        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            // The clear happens at once, so the returned placeholder task is already finished with
            // true.
            mobileSms.ListClear();

            return new DummyAsyncTask(true, completed, userState);
        }
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                // Adding needs no preparation, so success is returned at once.
                case PurposeOfPrepareSave.Add:
                    return new DummyAsyncTask(true, completed, userState);
                case PurposeOfPrepareSave.Change:
                    // A loaded list needs nothing more; otherwise the list's own Load task runs,
                    // and its completion goes to the caller's handler.
                    if (mobileSms.SyncState == SyncState.Loaded)
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }
                    return mobileSms.Load(completed, userState);
                case PurposeOfPrepareSave.Clear:
                    return this.ClearAll(completed, userState);
                default:
                    throw new ArgumentOutOfRangeException(StringTable.GetString(1));
            }
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            // No check task is made; callers receive null, not a finished task.
            return null;
        }

        public int SMSCount
        {
            get
            {
                int count = 0;
                // Once LoadStat has finished, the count recorded from stored data is used;
                // otherwise the messages now held in each thread are summed, so threads of 2 and 3
                // messages give 5.
                if (mobileSms.SyncState2 == SyncState.Loaded)
                {
                    count = mobileSms.StatItem.Count;
                }
                else
                {
                    foreach (SmsThread item in mobileSms)
                    {
                        count += item.ItemList.Count;
                    }
                }
                return count;
            }
        }
        public BackupMobileDevice DataStore
        {
            get
            {
                return deviceContext;
            }
        }

        #region ISmsManager 成员

        ISmsThreadList ISmsManager.Threads
        {
            get
            {
                return mobileSms;
            } 
        }

        public SmsThreadList Threads
        {
            get
            {
                return mobileSms;
            }
        }

        #endregion

        #region ISmsManager 成员


        ISmsItemList ISmsManager.AllSms
        {
            get
            {
                // No flat list of all messages is offered; this always returns null.
                return null;
            }
        }

        #endregion

        public event SmsNotificationEventHandler SmsNotification;

        #region ISmsManager 成员


        public SmsCapacitabilities Capacitabilities
        {
            get
            {
                // Only list reads and writes are claimed, matching SendSms throwing
                // NotSupportedException.
                return SmsCapacitabilities.ListRead | SmsCapacitabilities.ListWrite;
            }
        }

        #endregion
    }

}
