/*
 * Coordinates a device's contact data. It owns the account, group, contact and label lists and
 * keeps its own sync state and version. Load and ClearAll start tasks built by the contact list;
 * when those tasks complete, the state becomes Synchronized and the version goes up by one. Writes
 * go through a PimItemReader created on demand. BeginTransaction opens the reader, Commit
 * completes its session and marks both the manager and the contact list Modified, Rollback ends
 * the session, and Dispose releases the reader. Every member that touches the reader locks the
 * manager instance.
 */
using System;
using System.Text;
using ZALRELIN.Device;

namespace Contacts
{
    class ContactManager : IContactManager, IMobileTransaction, IDisposable
    {
        #region Private fields

        private MobileDevice device;

        private AccountCollection accounts;
        private ContactGroupList groups;
        private MobileContactList contacts;
        private ContactPropertyLabelList labels;

        private SyncState state;
        private int version;

        private PimItemReader transaction;

        #endregion

        public ContactManager(MobileDevice device)
        {
            this.device = device;
            this.accounts = new AccountCollection(device);
            // The group and contact lists are given this manager, while the account list gets only
            // the device.
            this.groups = new ContactGroupList(this);
            this.contacts = new MobileContactList(this, device);
            this.labels = new ContactPropertyLabelList();
        }

        ~ContactManager()
        {
            // Dispose(bool) does not branch on disposing, so the finalizer runs the same reader
            // cleanup as an explicit Dispose.
            Dispose(false);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (this.transaction != null)
            {
                PimItemReader trans = this.transaction;
                // Clearing the field before disposing means a second Dispose, or the finalizer
                // after one, finds null and does nothing.
                this.transaction = null;
                trans.Dispose();
            }
        }

        #endregion

        #region IContactManager Members

        public IAsyncTask ClearAll(SyncCompletedHandler callback, object userState)
        {
            // The state changes before the task starts. Start's result is ignored, and the caller
            // gets the task whatever it reports.
            this.state = SyncState.Synchronizing;
            AsyncTask task = this.contacts.CreateFullSyncTask(callback, userState);
            task.Completed += new SyncCompletedHandler(ClearAll_Completed);
            bool ret = task.Start();
            return task;
        }

        void ClearAll_Completed(object sender, SyncCompletedEventArgs e)
        {
            // A clear finishes the same way as a load: the state becomes Synchronized and the
            // version goes up by one.
            this.Load_Completed(sender, e);
        }

        /// <summary>
        /// Change always succeeds straight away. Add skips the load when the data is already
        /// synchronized. Clear clears everything. Any other value throws.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.Change:
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }
                case PurposeOfPrepareSave.Add:
                    {
                        // Load the information
                        if (this.SyncState == SyncState.Synchronized)
                        {
                            // Example: in the Synchronized state Add gets an already finished
                            // task. In the Modified or Synchronizing state it starts a full Load.
                            return new DummyAsyncTask(true, completed, userState);
                        }

                        return Load(completed, userState);
                    }
                case PurposeOfPrepareSave.Clear:
                    {
                        return ClearAll(completed, userState);
                    }
                default:
                    {
                        throw new ArgumentOutOfRangeException(StringTable.GetString(2367));
                    }
            }
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            this.state = SyncState.Synchronizing;
            AsyncTask task = this.contacts.CreateLoadTask(callback, userState);
            task.Completed += new SyncCompletedHandler(Load_Completed);
            bool ret = task.Start();
            return task;
        }

        /// <summary>
        /// Runs on every completion without checking e, so the state becomes Synchronized even
        /// after a failed load. Callers can spot a new load by comparing SyncVersion: a version of
        /// 3 before Load is 4 afterwards.
        /// </summary>
        void Load_Completed(object sender, SyncCompletedEventArgs e)
        {
            this.state = SyncState.Synchronized;
            this.version++;
        }

        /// <summary>
        /// Commit calls this before CompleteSession. The state therefore becomes Modified and the
        /// version goes up even when CompleteSession returns false.
        /// </summary>
        internal void CompleteSync()
        {
            this.state = SyncState.Modified;
            this.contacts.SyncState = SyncState.Modified;
            this.version++;
        }

        #endregion

        #region IMobileReadSync Members

        public SyncState SyncState
        {
            get
            {
                return this.state;
            }
        }

        public int SyncVersion
        {
            get
            {
                return this.version;
            }
        }

        public MobileSyncSupports SyncSupports
        {
            get
            {
                return MobileSyncSupports.Load | MobileSyncSupports.CheckSave;
            }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Load; }
        }
        #endregion

        #region IDataTransaction Members

        public int BatchCount
        {
            get
            {
                return 50;
            }
        }

        public bool BeginTransaction()
        {
            lock (this)
            {
                // The first call creates the reader. Later calls commit the pending work first,
                // discard that task and reopen the same reader.
                if (this.transaction == null)
                {
                    this.transaction = new PimItemReader(this);
                }
                else
                {
                    // Commit takes the same lock. Monitor locks can be taken again on the same
                    // thread, so this nested call does not block.
                    IAsyncTask task = this.Commit(null, null);
                }

                // The result of BeginTransaction is whatever EnsureOpen reports.
                return this.transaction.EnsureOpen();
            }
        }

        /// <summary>
        /// Rollback ends the session but keeps the reader for the next BeginTransaction. The
        /// manager's state and version stay as they were.
        /// </summary>
        public void Rollback()
        {
            lock (this)
            {
                PimItemReader trans = this.transaction;

                if (trans != null)
                {
                    trans.EndSession();
                }
            }
        }

        public IAsyncTask CommitPending()
        {
            return Commit(null, null);
        }

        public IAsyncTask Commit(SyncCompletedHandler callback, object userState)
        {
            lock (this)
            {
                // With no reader, Commit returns a finished task reporting success. Otherwise the
                // result follows CompleteSession, and the reader stays assigned.
                bool ret = true;

                PimItemReader trans = this.transaction;

                if (trans != null)
                {
                    // The Transaction is the last operation
                    this.CompleteSync();
                    ret = trans.CompleteSession();
                }

                return new DummyAsyncTask(ret, callback, userState);
            }
        }

        internal PimItemReader Transaction
        {
            get
            {
                // The reader is created under the same lock as in BeginTransaction, so callers
                // reaching it at the same time share one reader. Unlike BeginTransaction, this
                // does not open it.
                lock (this)
                {
                    if (this.transaction == null)
                    {
                        this.transaction = new PimItemReader(this);
                    }

                    return this.transaction;
                }
            }
        }
        #endregion

        #region IContactManager Members

        public IContactAccountList Accounts
        {
            get
            {
                return this.accounts;
            }
        }

        public MobileContactList Contacts
        {
            get
            {
                return this.contacts;
            }
        }

        /// <summary>
        /// Returns the same object as the public Contacts property, which exposes the concrete
        /// MobileContactList type.
        /// </summary>
        IContactList IContactManager.Contacts
        {
            get
            {
                return this.contacts;
            }
        }

        public IContactGroupList Groups
        {
            get
            {
                return this.groups;
            }
        }

        public IContactPropertyLabelList Labels
        {
            get
            {
                return this.labels;
            }
        }

        public ContactCapacitabilities Capacitabibities
        {
            get
            {
                return ContactCapacitabilities.MultiOrganizations |
                       ContactCapacitabilities.Groups |
                       ContactCapacitabilities.CustomLabels |
                       ContactCapacitabilities.MultiNickNames;
            }
        }

        #endregion

        internal MobileDevice Session
        {
            get
            {
                return this.device;
            }
        }
    }
}
