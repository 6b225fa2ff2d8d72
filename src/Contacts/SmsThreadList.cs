/*
 * Builds the list of SMS conversation threads on a background task. It reads messages, groups them
 * by phone number, fills each thread's totals, unread count, time and snippet, and then sorts the
 * threads newest first. Load must run to populate the list, and SyncState reports Busy until the
 * task ends in Success or Failure. The list only supports reading: Save throws and
 * SupportSyncMethods is None. Lookup by id or by number set scans the threads in order and returns
 * the first match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRELIN.Device;
using System.Collections;

namespace Contacts
{
    class SmsThreadList : DataItemList<SmsThread, ISmsThread>, ISmsThreadList
    {
        private SmsManager _provider;
        /// <summary>
        /// Set to Busy by Load and to Success or Failure by DoLoadThreadList; before the first Load
        /// it holds the enum's default value.
        /// </summary>
        private SyncState _state;

        internal SmsThreadList(SmsManager provider)
        {
            _provider = provider;
        }

        public ISmsThread Add(int id, string[] numbers, DateTime lastTime)
        {
            SmsThread joke = new SmsThread(_provider, id, numbers, lastTime);
            Add(joke);
            return joke;
        }

        public SmsThread AddThread(int id, string mainNumber)
        {
            SmsThread joke = new SmsThread(_provider, id, mainNumber);
            Add(joke);
            return joke;
        }

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // Marked Busy before the task starts, so a caller reading SyncState right after Load
            // does not see the previous result.
            _state = SyncState.Busy;

            AsyncTask task = new AsyncTask(DoLoadThreadList, null, callback, userState);
            task.Start();

            return task;
        }

        private bool DoLoadThreadList(AsyncTask asyncTask, object param)
        {
            // Existing threads are dropped first, so each load rebuilds the list rather than
            // merging into it.
            ListClear();
            {
                SmsReader folder = new SmsReader(_provider, SmsType.All);
                try
                {
                    folder.Progress = new ProgressChangedHandler(asyncTask.OnProgress);
                    List<SmsItem> smsGroup = folder.ReadMessages(0, 50);
                    // Reading messages covers the first half of the progress range; the grouping
                    // below moves it from 50 to 100.
                    asyncTask.OnProgress(50);

                    int count = 1;
                    int total = smsGroup.Count;
                    Dictionary<string, SmsThread> jokeHash = new Dictionary<string, SmsThread>();
                    int oldProgress = 0;

                    foreach (SmsItem item in smsGroup)
                    {
                        SmsThread thread;
                        // Messages with no number all go to a single thread with id 0, which is
                        // created the first time it is needed.
                        if (string.IsNullOrEmpty(item.Number))
                        {
                            thread = FindById(0);
                            if (thread == null)
                            {
                                thread = AddThread(0, string.Empty);
                                thread.AcceptChanges();
                            }
                        }
                        else if (!jokeHash.TryGetValue(item.Number, out thread))
                        {
                            // A new number's thread takes the 1-based position of its first
                            // message as its id, so ids are unique but not consecutive. If
                            // messages 1 and 2 share a number and message 3 has another, the ids
                            // are 1 and 3.
                            thread = new SmsThread(_provider, count, item.Number);
                            ListAdd(thread);
                            thread.AcceptChanges();
                            jokeHash.Add(item.Number, thread);
                        }
                        SmsItem handledSmsItem = thread.ItemList.SetSmsItem(item);
                        // progress
                        int progress = 50 + (count * 50 / total);
                        // With total 10, message 1 gives 50 + 1*50/10 = 55 and message 10 gives
                        // 100. Integer division can repeat a value, which this check skips. An
                        // empty read never enters the loop, so total is never zero here.
                        if (progress != oldProgress)
                        {
                            asyncTask.OnProgress(progress);
                            oldProgress = progress;
                        }
                        count++;
                    }

                    // Runs only after every message is placed, so totals, unread counts and the
                    // last message reflect the whole read.
                    foreach (SmsThread joke in this)
                    {
                        joke.ItemList.SyncLast();
                        joke.Record.MessageTotal = joke.ItemList.Count;

                        joke.BeginEdit();
                        int unread = 0;
                        foreach (SmsItem item in joke.ItemList)
                        {
                            if (item.Read == false)
                            {
                                unread++;
                            }
                        }
                        joke.Record.UnreadTotal = unread;

                        if (joke.ItemList.Count > 0)
                        {
                            // The item at the end of ItemList supplies the thread's Time and
                            // Snippet; a thread with no items keeps the values it was created
                            // with.
                            SmsItem lastSms = (SmsItem)joke.ItemList[joke.ItemList.Count - 1];
                            joke.Time = lastSms.Time;
                            joke.Snippet = lastSms.Body;
                        }
                        joke.ItemList.SyncState = SyncState.Success;
                        joke.EndEdit();
                        joke.AcceptChanges();
                    }
                    // sort
                    SortThreadList();
                    _state = SyncState.Success;
                }
                catch
                {
                    // Any exception from reading, grouping or sorting is swallowed here and
                    // reported only as Failure, through SyncState and the false return.
                    _state = SyncState.Failure;
                }
                finally
                {
                    folder.Dispose();
                }
            }
            return _state == SyncState.Success;
        }

        private void SortThreadList()
        {
            ListSort(new ThreadTimeComparer());
        }

        #region Helper

        public class ThreadTimeComparer : IComparer<SmsThread>
        {
            public ThreadTimeComparer()
            {

            }
            public int Compare(SmsThread a, SmsThread b)
            {
                // 时间降序
                DateTime t1 = b.Time;
                // Comparing b with a reverses the order, so a thread with a later Time sorts
                // before an earlier one; equal times compare as 0.
                return t1.CompareTo(a.Time);
            }
        }
        #endregion

        #region IMobileSync Members
        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            throw new NotSupportedException();
        }
        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region ISmsThreadList Members

        ISmsThread ISmsThreadList.Find(int id)
        {
            return FindById(id);
        }
        ISmsThread ISmsThreadList.Add(int id)
        {
            return AddThread(id, string.Empty);
        }

        public SmsThread FindById(int id)
        {
            foreach (SmsThread item in this)
            {
                // Returns the first thread with this id, or null if there is none; the
                // empty-number thread is found with id 0.
                if (item.Id == id)
                {
                    return item;
                }
            }
            return null;
        }
        ISmsThread ISmsThreadList.Find(string[] numbers)
        {
            return FindByNumbers(numbers);
        }
        public SmsThread FindByNumbers(string[] numbers)
        {
            foreach (SmsThread item in this)
            {
                // Returns the first thread whose number array passes
                // StringUtils.StringArrayEquals, or null when none does.
                if (StringUtils.StringArrayEquals(item.Numbers, numbers))
                {
                    return item;
                }
            }
            return null;
        }
        #endregion

        #region IMobileSync Members

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.None; }
        }
        public SyncState SyncState
        {
            get { return _state; }
        }
        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Read; }
        }

        #endregion

        #region ISmsThreadList Members
        void ISmsThreadList.Clear()
        {
            base.Clear();
        }
        bool ISmsThreadList.Remove(ISmsThread item)
        {
            return base.Remove(item);
        }
        void ISmsThreadList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }
        ISmsThread ISmsThreadList.this[int index]
        {
            get { return base[index]; }
        }

        #endregion

        #region IMobileReadSync Members
        int IMobileReadSync.SyncVersion
        {
            get { return base.SyncVersion; }
        }

        #endregion
    }
}
