using System;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace App.Contacts
{
    /// <summary>
    /// The contacts, groups and accounts of a backup's address book, read by ContactSyncTask. A
    /// backup is read-only: nothing is added or saved.
    /// </summary>
    internal class ContactProvider : IContactManager
    {
        internal readonly BackupMobileDevice context;
        internal readonly ContactList m_contacts;
        internal readonly ContactGroupList m_groups;
        internal readonly ContactAccountList m_accounts;
        private ContactPropertyLabelCollection labels;
        private SyncState syncState;

        public ContactProvider(BackupMobileDevice device)
        {
            context = device;
            m_contacts = new ContactList(this);
            m_groups = new ContactGroupList(this);
            m_accounts = new ContactAccountList(this);
        }

        /// <summary>
        /// The preset labels and the backup's custom ones, made on first use.
        /// </summary>
        internal ContactPropertyLabelCollection phoneLabelRepository
        {
            get
            {
                if (labels == null)
                    labels = new ContactPropertyLabelCollection();
                return labels;
            }
        }

        public ContactList Contacts { get { return m_contacts; } }
        public ContactGroupList Groups { get { return m_groups; } }
        public ContactAccountList Accounts { get { return m_accounts; } }
        IContactList IContactManager.Contacts { get { return m_contacts; } }
        IContactGroupList IContactManager.Groups { get { return m_groups; } }
        IContactAccountList IContactManager.Accounts { get { return m_accounts; } }
        public IContactPropertyLabelList Labels { get { return phoneLabelRepository; } }

        public ContactCapacitabilities Capacitabibities
        {
            get { return ContactCapacitabilities.Groups | ContactCapacitabilities.CustomLabels | ContactCapacitabilities.MultiDates; }
        }

        /// <summary>
        /// Reads the accounts, groups and contacts again.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            syncState = SyncState.Loading;
            ContactSyncTask task = new ContactSyncTask(this);
            task.AddCompleteEvent((sender, e) => syncState = e.Result == SyncResult.Success ? SyncState.Loaded : SyncState.Error, null);
            if (completed != null)
                task.AddCompleteEvent(completed, userState);
            task.Start();
            return task;
        }

        public int SyncVersion { get { return m_contacts.SyncVersion; } }
        public SyncState SyncState { get { return syncState; } }
        public MobileSyncSupports SyncSupports { get { return MobileSyncSupports.Read; } }
        public MobileSyncMethods SupportSyncMethods { get { return MobileSyncMethods.Load; } }
    }

    /// <summary>
    /// Base of the provider's read-only lists: their state is set by the load.
    /// </summary>
    internal abstract class ContactProviderList<T, TI> : DataItemList<T, TI> where T : IDataItem, TI
    {
        protected readonly ContactProvider provider;
        private SyncState syncState;

        protected ContactProviderList(ContactProvider provider)
        {
            this.provider = provider;
        }

        public void SetItemState(SyncState state)
        {
            syncState = state;
        }

        public SyncState SyncState { get { return syncState; } }
        public MobileSyncSupports SyncSupports { get { return MobileSyncSupports.Read; } }
        public MobileSyncMethods SupportSyncMethods { get { return MobileSyncMethods.Load; } }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            return provider.Load(completed, userState);
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            throw new NotSupportedException();
        }
    }

    internal class ContactList : ContactProviderList<ContactItem, IContact>, IContactList
    {
        public ContactList(ContactProvider provider) : base(provider)
        {
        }

        public IContact Add()
        {
            throw new NotSupportedException();
        }

        public IContact Add(string givenName, string middleName, string familyName)
        {
            throw new NotSupportedException();
        }

        public IContact Find(int id)
        {
            return getContactById(id);
        }

        public ContactItem getContactById(int id)
        {
            foreach (ContactItem contact in this)
            {
                if (contact.Id == id)
                    return contact;
            }
            return null;
        }

        /// <summary>
        /// The contact with that number, its digits compared.
        /// </summary>
        public IContact FindByNumber(string number)
        {
            string digits = Digits(number);
            foreach (ContactItem contact in this)
            {
                foreach (ContactItem.LabeledValueItem phone in contact.Phones)
                {
                    if (Digits(phone.Value) == digits)
                        return contact;
                }
            }
            return null;
        }

        private static string Digits(string number)
        {
            return number == null ? string.Empty : new string(Array.FindAll(number.ToCharArray(), char.IsDigit));
        }
    }

    internal class ContactGroupList : ContactProviderList<ContactGroup, IContactGroup>, IContactGroupList
    {
        public ContactGroupList(ContactProvider provider) : base(provider)
        {
        }

        public IContactGroup Add()
        {
            throw new NotSupportedException();
        }

        public IContactGroup Add(string name)
        {
            throw new NotSupportedException();
        }

        public IContactGroup Find(int id)
        {
            foreach (ContactGroup group in this)
            {
                if (group.Id == id)
                    return group;
            }
            return null;
        }

        public IContactGroup Find(string name)
        {
            foreach (ContactGroup group in this)
            {
                if (group.Name == name)
                    return group;
            }
            return null;
        }
    }

    internal class ContactAccountList : List<IContactAccount>, IContactAccountList
    {
        private readonly ContactProvider provider;
        private SyncState syncState;

        /// <summary>
        /// The account that a new group takes; none in a backup.
        /// </summary>
        internal ContactAccount m_defaultAccount;

        public ContactAccountList(ContactProvider provider)
        {
            this.provider = provider;
        }

        public void SetItemState(SyncState state)
        {
            syncState = state;
        }

        public IContactAccount Find(string accountName)
        {
            return Find(account => account.Name == accountName);
        }

        public IContactAccount Add()
        {
            throw new NotSupportedException();
        }

        public IContactAccount Add(string name)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            return provider.Load(completed, userState);
        }

        public int SyncVersion { get { return provider.SyncVersion; } }
        public SyncState SyncState { get { return syncState; } }
        public MobileSyncSupports SyncSupports { get { return MobileSyncSupports.Read; } }
        public MobileSyncMethods SupportSyncMethods { get { return MobileSyncMethods.Load; } }
    }
}
