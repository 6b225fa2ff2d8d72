/*
 * Keeps an in-memory list of contacts read from a device's contact store and moves them between
 * memory and that store through asynchronous tasks. A load clears the list, reads every item
 * through the manager's transaction reader, and adds each one with its changes accepted, reporting
 * progress in two halves. A save turns each changed item into its own sync task, all run under one
 * combined task whose completion sets the list's state. A full sync begins a transaction, loads,
 * marks every item deleted, saves and waits, clears the list, then commits. The syncState field is
 * shared by these paths: Loading or Saving while work runs, then Loaded or Failed.
 */
using System;
using System.Diagnostics;
using ZALRELIN.Device;

namespace Contacts
{
    internal class MobileContactList : ZALRELIN.Device.DataItemList<ContactItem, IContact>, IContactList
    {
        /// <summary>
        /// Owner passed to new items; it also supplies the transaction reader and the commit.
        /// </summary>
        private ContactManager manager;
        private MobileDevice device;

        private ZALRELIN.Device.SyncState syncState;
        /// <summary>
        /// Counts finished loads and saves; it goes up after both successful and failed saves.
        /// </summary>
        private int syncCounter;

        internal MobileContactList(ContactManager manager, MobileDevice device)
        {
            this.manager = manager;
            this.device = device;
        }

        /// <summary>
        /// Builds an item bound to the manager, gives it a random Id, and appends it before
        /// returning it.
        /// </summary>
        public IContact Add()
        {
            ContactItem c = new ContactItem(manager);

            // Use unique number as Id
            Random random = new Random(Guid.NewGuid().GetHashCode());
            // Each call seeds a fresh Random from a new Guid's hash; Next() yields 0 to
            // Int32.MaxValue - 1, and the static lastId keeps that value.
            lastId = random.Next();
            c.Id = lastId;

            Add(c);
            return c;
        }

        /// <summary>
        /// The names are set after the item is already in the list.
        /// </summary>
        public IContact Add(string givenName, string middleName, string familyName)
        {
            IContact c = Add();
            c.GivenName = givenName;
            c.MiddleName = middleName;
            c.FamilyName = familyName;
            return c;
        }

        /// <summary>
        /// Returns the first contact in list order with a phone number that matches, ignoring case,
        /// or null if none matches.
        /// </summary>
        public IContact FindByNumber(string number)
        {
            foreach (ContactItem c in this)
                foreach (IContactNormalProperty cp in c.PhoneNumbers)
                    if (0 == string.Compare(cp.Value, number, true))
                        return c;
            return null;
        }

        #region IContactList Members
        IContact IContactList.Find(int id)
        {
            return FindById(id);
        }

        /// <summary>
        /// Linear scan that returns the first item with the Id, or null.
        /// </summary>
        public ContactItem FindById(int id)
        {
            foreach (ContactItem c in this)
                if (c.Id == id)
                    return c;
            return null;
        }
        #endregion

        #region IMobileListSync Members
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // Set before the task starts, so callers see Loading for as long as the task runs.
            syncState = SyncState.Loading;

            AsyncTask t = CreateLoadTask(callback, userState);
            t.Start();

            return t;
        }

        internal AsyncTask CreateLoadTask(SyncCompletedHandler callback, object userState)
        {
            return new AsyncTask(RunLoad, null, callback, userState);
        }

        internal AsyncTask CreateFullSyncTask(SyncCompletedHandler callback, object userState)
        {
            return new AsyncTask(RunFullSync, null, callback, userState);
        }

        /// <summary>
        /// Unlike RunLoad, this opens a transaction first and ends by committing it.
        /// </summary>
        private bool RunFullSync(AsyncTask task, object userState)
        {
            ListClear();
            try
            {
                manager.BeginTransaction();
                PimItemReader database = manager.Transaction;
                database.Progress = new ProgressChangedHandler(task.OnProgress);
                // The reader reports its own progress through task.OnProgress; the item loop below
                // then continues from 50.
                System.Collections.Generic.List<ContactItem> items = database.ReadItems(0, 50);

                task.OnProgress(50);

                int count = 0;
                int percent = 50;
                foreach (ContactItem c in items)
                {
                    count++;
                    ListAdd(c);
                    c.AcceptChanges();
                    // Maps loading onto the upper half of the range after ReadItems has reported
                    // up to 50, e.g. 3 of 4 items gives 50 + 150 / 4 = 87. The loop body only runs
                    // when items.Count is at least 1, so the division never sees zero.
                    int p = 50 + count * 50 / items.Count;
                    if (p != percent)
                    {
                        task.OnProgress(p);
                        percent = p;
                    }
                }

                syncCounter++;
                syncState = SyncState.Loaded;

                // Save back (sync id)
                foreach (IContact i in this)
                    i.Delete();
                // Every loaded item has just been marked deleted, so they form the changes Save
                // sends; WaitDone blocks until that finishes, and only then is the list cleared
                // and the commit issued.
                ZALRELIN.Device.IAsyncTask t = Save(null, null);
                t.WaitDone();
                t = null;
                ListClear();

                // COMMIT
                t = manager.Commit(null, null);
            }
            catch (Exception e)
            {
                syncState = SyncState.Failed;
                // Any failure leaves the state Failed and is rethrown as an ArgumentException that
                // keeps only the message.
                throw new ArgumentException(e.Message);
            }
            return syncState == SyncState.Loaded;
        }

        /// <summary>
        /// Reads through the manager's current Transaction without beginning one; errors are traced
        /// and swallowed, so the result is false.
        /// </summary>
        internal bool RunLoad(AsyncTask task, object userState)
        {
            ListClear();
            try
            {
                PimItemReader database = manager.Transaction;
                database.Progress = new ProgressChangedHandler(task.OnProgress);
                System.Collections.Generic.List<ContactItem> items = database.ReadItems(0, 50);

                task.OnProgress(50);

                int count = 0;
                int percent = 50;
                foreach (ContactItem c in items)
                {
                    count++;
                    ListAdd(c);
                    c.AcceptChanges();
                    // Same progress mapping as the full sync.
                    int p = 50 + count * 50 / items.Count;
                    if (p != percent)
                    {
                        task.OnProgress(p);
                        percent = p;
                    }
                }

                syncCounter++;
                syncState = SyncState.Loaded;
            }
            catch (Exception e)
            {
                syncState = SyncState.Failed;
                Trace.WriteLine("Load Error: " + e.Message);
            }
            return syncState == SyncState.Loaded;
        }

        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return Save(callback, null, userState);
        }

        /// <summary>
        /// Only items returned by GetChanges get a task; itemCompleted goes both to the combined
        /// task and to each item's task.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            syncState = SyncState.Saving;
            MultiAsyncTask t = new MultiAsyncTask(OnSaveCompleted, allCompleted, itemCompleted, userState);
            foreach (ContactItem pim in GetChanges())
            {
                t.Add(pim.CreateSyncTask(itemCompleted, null));
            }
            t.Start();

            return t;
        }

        private void OnSaveCompleted(object sender, SyncCompletedEventArgs e)
        {
            SyncResult result = e.Result;
            // Any result other than Success leaves the list Failed.
            if (result == SyncResult.Success)
                syncState = SyncState.Loaded;
            else
                syncState = SyncState.Failed;
            syncCounter++;
        }

        public MobileSyncMethods SupportSyncMethods
        { get { return MobileSyncMethods.Replace; } }

        public SyncState SyncState
        {
            get { return syncState; }
            internal set { syncState = value; }
        }

        public MobileSyncSupports SyncSupports
        { get { return MobileSyncSupports.All; } }
        #endregion

        /// <summary>
        /// Explicit interface members forward to the base list.
        /// </summary>
        void IContactList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        IContact IContactList.this[int index]
        {
            get
            {
                return base[index];
            }
        }

        #region IMobileReadSync Members
        int IMobileReadSync.SyncVersion
        {
            get
            {
                return base.SyncVersion;
            }
        }
        #endregion
        /// <summary>
        /// Static, so all lists share it; it holds the last Id given out by Add.
        /// </summary>
        private static int lastId;
    }
}
