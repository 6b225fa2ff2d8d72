/*
 * Holds the contacts, groups, accounts and property labels read from a backup archive and tracks
 * their sync state as one unit. Load runs the four collection tasks inside one MultiAsyncTask and
 * sets the shared state from its overall result, while ClearAll empties all four in place and
 * marks them synced. PrepareSave reads that state to decide whether a change needs a load first.
 * SyncVersion sums the four collections' versions, so a change in any of them changes the total.
 */
using System;
using ZALRELIN.Device;

namespace MobileSync
{
    internal class ContactManager : IContactManager, IMobilePrepareSaveSync, IMobileReadSync
    {
        private BackupMobileDevice _Provider;
        private ContactCollection _Contacts;
        private ContactGroupCollection _ContactGroups;
        private ContactAccountCollection _ContactAccounts;
        private ContactPropertyLabelCollection _ContactLabels;

        /// <summary>
        /// Holds the default value of SyncState until Load completes or ClearAll runs; PrepareSave
        /// for Change reads it through the SyncState property.
        /// </summary>
        private SyncState _Syncstate;

        public ContactManager(BackupMobileDevice provider)
        {
            _Provider = provider;
            _Contacts = new ContactCollection(this);
            _ContactGroups = new ContactGroupCollection(this);
            _ContactAccounts = new ContactAccountCollection(this);
            _ContactLabels = new ContactPropertyLabelCollection(this);
        }

        #region IContactManager Members

        public IContactList Contacts
        {
            get { return _Contacts; }
        }

        public IContactGroupList Groups
        {
            get { return _ContactGroups; }
        }

        public IContactAccountList Accounts
        {
            get { return _ContactAccounts; }
        }

        public IContactPropertyLabelList Labels
        {
            get { return _ContactLabels; }
        }

        /// <summary>
        /// Reports All, unlike the call manager, which reports None.
        /// </summary>
        public ContactCapacitabilities Capacitabibities
        {
            get { return ContactCapacitabilities.All; }
        }

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // This delegate records Synced when the combined task succeeds and SyncFailed for any
            // other result; the caller's callback and state are passed to the task separately.
            MultiAsyncTask task = new MultiAsyncTask(delegate(object sender, SyncCompletedEventArgs e)
            {
                if (e.Result == SyncResult.Success)
                {
                    _Syncstate = SyncState.Synced;
                }
                else
                {
                    _Syncstate = SyncState.SyncFailed;
                }
            }, callback, null, userState);

            // The child tasks get no callbacks of their own, so their outcome reaches the caller
            // only through the combined task; they are added in the order accounts, groups,
            // labels, contacts.
            task.Add(_ContactAccounts.CreateTask(null, null));
            task.Add(_ContactGroups.CreateLoadTask(null, null));
            task.Add(_ContactLabels.CreateTask(null, null));
            task.Add(_Contacts.CreateLoadTask(null, null));
            task.Start();
            return task;
        }

        public IAsyncTask ClearAll(SyncCompletedHandler callback, object userState)
        {
            // 模拟时，先清掉所有可能的缓冲联系人
            _ContactAccounts.Clear();
            // Contacts and groups are emptied with ListClear, while accounts and labels use Clear.
            _Contacts.ListClear();
            this._ContactGroups.ListClear();
            this._ContactLabels.Clear();
            this._Syncstate = SyncState.Synced;

            // The clearing above is already finished, so the returned task only reports success to
            // the callback.
            return new DummyAsyncTask(true, callback, userState);
        }

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.Add:
                    return new DummyAsyncTask(true, completed, userState);
                case PurposeOfPrepareSave.Change:
                    // Unless the last Load or ClearAll left the state Synced, a full Load runs
                    // first and its result goes to the caller's callback.
                    if (this.SyncState == SyncState.Synced)
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }
                    else
                    {
                        return Load(completed, userState);
                    }

                case PurposeOfPrepareSave.Clear:
                    return ClearAll(completed, userState);
                default:
                    // Only Add, Change and Clear are handled; any other purpose throws.
                    throw new ArgumentOutOfRangeException(StringResources.LABEL_1);
            }
        }

        /// <summary>
        /// No check runs after saving; callers get null instead of a task.
        /// </summary>
        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public BackupMobileDevice Device
        {
            get { return _Provider; }
        }

        public SyncState SyncState
        {
            get
            {
                return _Syncstate;
            }
        }

        public int SyncVersion
        {
            get
            {
                // Sums the four versions, e.g. 3 + 1 + 0 + 5 = 9; a single increment in any
                // collection raises the total by one, so one number can stand for a change
                // anywhere.
                return this._ContactAccounts.SyncVersion + ((DataItemListInternal)this._ContactGroups).SyncVersion + this._ContactLabels.SyncVersion + ((DataItemListInternal)this._Contacts).SyncVersion;
            }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Save | MobileSyncSupports.Reload; }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            // Load and whole-list save are advertised as the supported methods.
            get { return MobileSyncMethods.Load | MobileSyncMethods.ListSave; }
        }



        #endregion
    }
}
