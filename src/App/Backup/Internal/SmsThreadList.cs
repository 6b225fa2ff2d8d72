/*
 * Thread collection for the backup SMS manager. Its task body rebuilds the whole list from
 * MsgThreadRecord data read through the manager's store, wrapping each record in an SmsThread and
 * each of its items in an SmsItem. Lookups scan the list linearly. Threads created through the Add
 * methods take their ids from a private counter.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;
using ZALRELIN.Device.BlackBerry.Serialization;
namespace App.Backup.Internal {
	internal class SmsThreadList: ReadOnlyDataItemList<SmsThread, ISmsThread>
		, ISmsThreadList
		, IMobileListSync {
		private SmsManager _smsManager;
		/// <summary>
		/// Last id handed out by Add or CreateThread. It is pre-incremented, so the first created
		/// thread gets 1. Reloading the list from records does not change it.
		/// </summary>
		private int _id;
        internal SmsThreadList(SmsManager smsManager) { 
			this._smsManager = smsManager;
		}
        #region ReadOnlyDataItemList<SmsThread,ISmsThread> Members
        protected override bool ExecuteTask(AsyncTask task, object userState) {
            // Clearing first makes each run replace the list rather than append to it.
            this.ListClear();
            MsgThreadRecord[] threads = _smsManager.Store.FileManager.ReadRecords<MsgThreadRecord>();
            // If the store returns no array, the list stays empty and the task still reports
            // success.
            if (threads != null) {
                foreach (MsgThreadRecord t in threads) {
                    SmsThread thread = new SmsThread(_smsManager, t);
                    this.ListAdd(thread);
                    thread.AcceptChanges();
                    // Items is enumerated without a null check, so every stored thread record must
                    // carry an Items array, which is empty when the thread has no messages.
                    foreach (MsgItemRecord r in t.Items) {
                        SmsItem item = new SmsItem(thread, r);
                        thread.ItemList.ListAdd(item);
                        item.AcceptChanges();
                    }
                }
            }
            return true;
        }
        #endregion
        #region ISmsThreadList Members
        ISmsThread ISmsThreadList.Find(int threadId) {
            return this.FindById(threadId);
        }
        /// <summary>
        /// Returns the first thread whose Id matches, or null. A miss compares against every thread
        /// in the list.
        /// </summary>
        public SmsThread FindById(int threadId) {
            foreach (SmsThread thread in this) {
                if (thread.Id == threadId)
                    return thread;
            }
            return null;
        }
        ISmsThread ISmsThreadList.Find(string[] numbers) {
            return this.FindByNumbers(numbers);
        }
        /// <summary>
        /// Returns the first thread for which StringUtils.StringArrayEquals reports its Numbers
        /// equal to numbers, or null when none does.
        /// </summary>
        public SmsThread FindByNumbers(string[] numbers) {
            foreach (SmsThread thread in this) {
                if (StringUtils.StringArrayEquals(thread.Numbers, numbers))
                    return thread;
            }
            return null;
        }
        void ISmsThreadList.Clear() {
            base.Clear();
        }
        ISmsThread ISmsThreadList.Add(int threadId, string[] numbers, DateTime time) {
            SmsThread thread = new SmsThread(_smsManager, threadId, numbers, time);
            // threadId only reaches the constructor. Id is then set from the counter, so with _id
            // at 4 the new thread gets Id 5 whatever threadId was.
            thread.Id = ++_id;
            this.Add(thread);
            return thread;
        }
         ISmsThread ISmsThreadList.Add(int threadId) {
            // Delegates to CreateThread with empty strings for numbers, snippet and display name,
            // a message count of 0 and the current local time.
            return this.CreateThread(threadId, string.Empty, 0, string.Empty, string.Empty, DateTime.Now);
        }
        public SmsThread CreateThread(int threadId, string numbers, int messageCount, string snippet, string displayName, DateTime time) {
            SmsThread thread = new SmsThread(_smsManager, threadId, numbers, messageCount, snippet, displayName, time);
            // Shares _id with the array-based Add, so ids assigned from the counter stay distinct
            // across both paths.
            thread.Id = ++_id;
            this.Add(thread); 
            return thread;
        }
        bool ISmsThreadList.Remove(ISmsThread thread) {
            return base.Remove(thread);
        }
        void ISmsThreadList.RemoveAt(int index) {
            base.RemoveAt(index);
        }
        ISmsThread ISmsThreadList.this[int index] {
            get { return this[index]; }
        }
        #endregion
        #region IMobileListSync Members
        public MobileSyncMethods SupportSyncMethods {
            get { return MobileSyncMethods.None; }
        }
        #endregion
    }
}
